/*
 * Drives the service windows against the shared simulated board: the main form's data grid, the
 * buttons that set controller states, the fan and debug buttons, the power-on self test, the front
 * door sequence, and the watcher that resumes or rebuilds the controller after a disconnect. It
 * also covers the control option rules, external modules, tare statistics, and reciprocation with
 * the outputs. Helpers find controls by name, run actions on the form's UI thread, click buttons
 * through the protected OnClick, and read grid values by their Item column. The board, Program's
 * controller and form, and the extension service are all shared, so tests set what they need and
 * several undo it in finally.
 */
using System.Data;
using System.Reflection;
using IXVOTRA.BLL;
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.Controller.Enums;
using IXVOTRA.BLL.Controller.Gas;
using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.BLL.ExtInterface;
using IXVOTRA.BLL.Test;
using IXVOTRA.Common;
using IXVOTRA.Common.Enum;
using Xmas12.Business.Pressure;
using Xmas12.Business.ProcessFunctions;
using Xmas12.Business.Simulators;
using Xmas12.Core;
using static IXVOTRA.Tests.TestHost;

namespace IXVOTRA.Tests
{
    public class ServiceWindowTests
    {
        /// <summary>
        /// One simulated board for every test; properties written here stay set until a test resets
        /// them.
        /// </summary>
        private static readonly SimulatedBoard Board = SimulatedBoard.Instance;
        /// <summary>
        /// Static because xUnit creates a new instance per test, so the connection watcher is
        /// started at most once per run.
        /// </summary>
        private static bool s_WatcherStarted;

        /// <summary>
        /// Invoke and InvokeRequired need a window handle, so the test waits until the form has
        /// created one.
        /// </summary>
        private static Form ShownMainForm()
        {
            var form = Program.MainForm;
            Assert.True(WaitFor(() => form.IsHandleCreated));
            return form;
        }

        /// <summary>
        /// Searches child controls recursively and takes the first match; an unknown name throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        /// <summary>
        /// Marshals to the form's thread when called from another thread, and runs inline
        /// otherwise.
        /// </summary>
        private static void Ui(Form form, Action action) { if (form.InvokeRequired) form.Invoke(action); else action(); }

        /// <summary>
        /// Calls the button's protected OnClick through reflection on the UI thread, which raises
        /// its Click handlers as a user click would.
        /// </summary>
        private static void Click(Form form, string button) =>
            Ui(form, () => typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Find<Button>(form, button), new object[] { EventArgs.Empty }));

        /// <summary>
        /// Selects rows whose Item column equals the name and returns the first row's Value. A null
        /// value reads as "", and a name with no row throws.
        /// </summary>
        private static string Row(DataTable table, string item) => (table.Select($"Item='{item}'")[0]["Value"] as string) ?? "";

        /// <summary>
        /// Absolute tolerance, 0.5 by default: 9.6 is near 10, 9.4 is not.
        /// </summary>
        private static bool Near(double value, double expected, double tolerance = 0.5) => Math.Abs(value - expected) <= tolerance;

        /// <summary>
        /// The liquid main form shows 19 grid rows and the gas form 23.
        /// </summary>
        [Theory]
        [InlineData(true, 19)]
        [InlineData(false, 23)]
        public void UpdateDataFillsTheGridUntilUnticked(bool liquid, int rows)
        {
            var controller = Controller(liquid);
            var form = ShownMainForm();
            var table = (DataTable)Find<DataGridView>(form, "dgvData").DataSource;
            Assert.Equal(rows, table.Rows.Count);
            var update = Find<CheckBox>(form, "chbUpdate");
            Ui(form, () => update.Checked = true);
            // Liquid controls in gauge pressure, gas in positive pressure.
            controller.SetControl(liquid ? PressureType.Gauge : PressureType.Positive, 50, PressureUnit.kPa);
            Assert.True(WaitFor(() => Row(table, "Target") == "50" && Row(table, "ControlStatus") == "Control"));
            Ui(form, () => update.Checked = false);
            // After unticking, 500 ms lets any update already running finish; one second after
            // venting, the grid still says Control, so updates have stopped.
            Thread.Sleep(500);
            controller.SetVent();
            Thread.Sleep(1000);
            Assert.Equal("Control", Row(table, "ControlStatus"));
        }

        [Fact]
        public void MainFormGridFollowsTheLiquidBoard()
        {
            var controller = Controller(true);
            controller.SetControl(PressureType.Gauge, 30, PressureUnit.kPa);
            DataTable table;
            // The table is taken before the using block disposes the form, so it can still be read
            // afterwards.
            using (var form = new MainForm())
            {
                table = (DataTable)Find<DataGridView>(form, "dgvData").DataSource;
                Assert.True(WaitFor(() => Row(table, "Target") == "30"));
            }
            // The closed form's timer stops with it.
            controller.SetControl(PressureType.Gauge, 40, PressureUnit.kPa);
            Thread.Sleep(1500);
            // After 1.5 s the table still holds the old target of 30.
            Assert.Equal("30", Row(table, "Target"));
        }

        [Fact]
        public void ATickAfterTheLiquidFormIsDisposedIsIgnored()
        {
            var form = new IXVOTRA.BLL.Liquid.LiquidControllerMainForm((LiquidController)Controller(true));
            form.Dispose();
            // The private tick runs on a disposed form with a null state; Invoke wraps any
            // exception it throws, so the test passes only if the tick returns quietly.
            typeof(IXVOTRA.BLL.Liquid.LiquidControllerMainForm).GetMethod("UpdatingTask", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ButtonsPutControllerAndBoardInTheirState(bool liquid)
        {
            var controller = Controller(liquid);
            var form = ShownMainForm();
            // Entering 10 and clicking sets the target, Running status, and a board pressure near
            // 10 kPa.
            Ui(form, () => Find<TextBox>(form, "txtTarget").Text = "10");
            Click(form, "btnTarget");
            Assert.Equal("Target: 10", Find<Button>(form, "btnTarget").Text);
            Assert.Equal(ControllerRunningStatus.Running, controller.Status);
            Assert.True(WaitFor(() => Near(Board.Read().Pressure_kPa, 10)));
            // Text that is not a number leaves both the button label and the board target at 10.
            Ui(form, () => Find<TextBox>(form, "txtTarget").Text = "ten");
            Click(form, "btnTarget");
            Assert.Equal("Target: 10", Find<Button>(form, "btnTarget").Text);
            Assert.Equal(10, Board.Read().Target_kPa);

            Click(form, "btnVent");
            Assert.Equal(ControllerRunningStatus.Venting, controller.Status);
            // Venting must bring the pressure near 0 and the board into its Vent status.
            Assert.True(WaitFor(() => Near(Board.Read().Pressure_kPa, 0) && controller.Board.Status == IXVOTRA.BLL.Controller.Board.ControlBoard.ControlBoardStatus.Vent));
            // Control resumes with the kept target of 10 kPa.
            Click(form, "btnControl");
            Assert.Equal(ControllerRunningStatus.Running, controller.Status);
            Assert.True(WaitFor(() => Near(Board.Read().Pressure_kPa, 10)));
            Click(form, "btnMeasure");
            Assert.Equal(ControllerRunningStatus.Measure, controller.Status);
        }

        [Fact]
        public void LiquidFanShowsTheSuctionProgressToTheEnd()
        {
            Controller(true);
            var form = ShownMainForm();
            Click(form, "btnFan");
            // The suction progress box must reach 100.
            Assert.True(WaitFor(() => Find<TextBox>(form, "txtFanRatio").Text == "100"));
        }

        [Fact]
        public void GasFanAndDebugReadTheBoard()
        {
            var controller = (GasController)Controller(false);
            var form = ShownMainForm();
            Click(form, "btnFan");
            Click(form, "btnDebug");
            // The simulated board answers with 25 °C and loader firmware V1.0.4.
            Assert.True(controller.Board.ControllingModule.PMCommands.ReadTemperature(out float t));
            Assert.Equal(25f, t);
            Assert.True(controller.GasBoard.ControlCommands.GetLoaderFirmwareVersion(out XVersion loader));
            Assert.Equal("V1.0.4", loader.ToString());
        }

        [Fact]
        public void PowerOnSelfTestChecksTheAccumulatorAndReportsProgress()
        {
            var controller = (LiquidController)Controller(true);
            // The stored accumulator reading and its time are reset, and the simulator's
            // accumulator starts at 2000 kPa.
            controller.LiquidBoard.UpdateAccumulatorInfo(0, DateTime.MinValue);
            Board.Write(s => s.Accumulator_kPa = 2000);
            // Start runs on a task so the test thread can watch the SelfTesting status and rising
            // progress, then waits up to 20 s for it to end.
            var run = Task.Run(() => PowerOnSelfTest.Start(controller));
            Assert.True(WaitFor(() => XEnvironment.SystemStatus == SystemStatus.SelfTesting && Program.GetSystemInfo().PowerOnSeflTestProgress > 0));
            Assert.True(run.Wait(20000));
            Assert.Equal(SystemStatus.Ok, XEnvironment.SystemStatus);
            Assert.Equal(100, Program.GetSystemInfo().PowerOnSeflTestProgress);
            // Afterwards the stored accumulator pressure must lie between 3400 and 4000 kPa.
            Assert.InRange(controller.LiquidBoard.AccumulatorPressure_kPa, 3400, 4000);

            // A check that outlasts the timeout still ends at 100.
            controller.LiquidBoard.UpdateAccumulatorInfo(0, DateTime.MinValue);
            int last = 0;
            // The callback keeps the last reported progress. The test expects 100, while the
            // accumulator reading stays 0.
            controller.StartPowerOnDiagnosis(p => last = p, 0, 100, 200);
            Assert.Equal(100, last);
            Assert.Equal(0, controller.LiquidBoard.AccumulatorPressure_kPa);
        }

        [Fact]
        public void OpeningTheFrontDoorVentsAndChecksTheAccumulator()
        {
            var controller = Controller(true);
            var door = FrontDoorManager.Instance;
            // The front door form is opened through the main form's named click handler.
            var form = OpenFromMainForm<FrontDoorForm>("btnFrontDoorInfo_Click");
            try
            {
                // Pressure above 100 kPa is built first, so the door sequence has pressure to
                // vent.
                controller.SetControl(PressureType.Gauge, 200, PressureUnit.kPa);
                Assert.True(WaitFor(() => Board.Read().Pressure_kPa > 100));
                Board.Write(s => s.IsDoorOpen = true);
                Assert.True(WaitFor(() => door.ExecuteStage == FrontDoorExecuteStage.OpenedWaiting));
                Assert.True(WaitFor(() => Find<TextBox>(form, "txtIsOpen").Text == "True"));
                // Breaking the wait lets the sequence run to Finished within 30 s, with progress
                // 100, Venting status and pressure near 0.
                door.BreakOpenedWaiting();
                Assert.True(WaitFor(() => door.ExecuteStage == FrontDoorExecuteStage.Finished, 30000));
                Assert.Equal(100, door.Progress);
                Assert.Equal(ControllerRunningStatus.Venting, controller.Status);
                Assert.True(Near(Board.Read().Pressure_kPa, 0));
                Assert.True(WaitFor(() => Find<TextBox>(form, "txtStage").Text == "Finished"));

                // Closing the door while it waits interrupts the sequence.
                Board.Write(s => s.IsDoorOpen = false);
                // The door must read closed before it is reopened, so the next opening starts a
                // new sequence.
                Assert.True(WaitFor(() => !door.IsFrontDoorOpened));
                Board.Write(s => s.IsDoorOpen = true);
                Assert.True(WaitFor(() => door.ExecuteStage == FrontDoorExecuteStage.OpenedWaiting));
                Board.Write(s => s.IsDoorOpen = false);
                Assert.True(WaitFor(() => door.ExecuteStage == FrontDoorExecuteStage.Interrupted));
            }
            finally
            {
                // The door is closed and the form closed on its own thread even if an assert
                // fails.
                Board.Write(s => s.IsDoorOpen = false);
                Ui(form, form.Close);
            }
        }

        [Fact]
        public void ConnectionWatcherResumesTheSameBoardAndRebuildsForAnother()
        {
            var controller = Controller(true);
            if (!s_WatcherStarted) { s_WatcherStarted = true; ControllerManager.StartConnectionStatusWatcher(); }
            // Going offline and back with the same serial number keeps the very same controller
            // object.
            Board.IsOnline = false;
            Assert.True(WaitFor(() => controller.Board.ConnectionStatus == BoardConnectionStatus.DisconnectedWithError));
            Board.IsOnline = true;
            Assert.True(WaitFor(() => controller.Board.ConnectionStatus == BoardConnectionStatus.Connected));
            Assert.Same(controller, Program.Controller);

            var form = Program.MainForm;
            Board.IsOnline = false;
            Assert.True(WaitFor(() => controller.Board.ConnectionStatus == BoardConnectionStatus.DisconnectedWithError));
            // A different serial number after a disconnect yields a new controller and a new main
            // form, still liquid and with system status Ok.
            Board.SerialNumber = "SIM-0002";
            Board.IsOnline = true;
            Assert.True(WaitFor(() => Program.Controller != controller && Program.MainForm != form));
            Assert.IsType<LiquidController>(Program.Controller);
            Assert.Equal("SIM-0002", Program.Controller.Board.SerialNumber);
            Assert.Equal(SystemStatus.Ok, XEnvironment.SystemStatus);
        }

        /// <summary>
        /// A new option object with the listed fields, so edits don't change
        /// controller.ControlOption in place; StabilityOption is shared by reference.
        /// </summary>
        private static ControlOption Copy(ControlOption o) => new ControlOption
        {
            PressureType = o.PressureType, ControlSlewRateOption = o.ControlSlewRateOption, AutoVentPressurekPa = o.AutoVentPressurekPa,
            VolumeType = o.VolumeType, VolumeML_Fixed = o.VolumeML_Fixed, StabilityOption = o.StabilityOption, IsAutoZero = o.IsAutoZero,
            RangeSelectionMode = o.RangeSelectionMode,
        };

        [Fact]
        public void SetControlOptionAppliesItsRules()
        {
            var controller = (LiquidController)Controller(true);
            var board = controller.LiquidBoard;
            var parameters = board.ControlSettingParameters;
            var option = Copy(controller.ControlOption);
            option.IsAutoZero = true;
            option.RangeSelectionMode = RangeSelectionMode.Auto;
            option.StabilityOption = new StabilityOption { PercentOfSpan = 0.1 };
            Assert.True(controller.SetControlOption(option));
            // Keeping the pressure type keeps the same parameters object.
            Assert.Same(parameters, board.ControlSettingParameters);
            Assert.True(board.IsAutoZeroEnabled);
            Assert.True(board.IPMH.Channel.IsAutoRangeEnabled);
            Assert.Equal(RangeSelectionMode.Auto, board.RangeSelectionMode);
            // 0.1 percent of span is span × 0.001; a 1000 kPa span gives 1 kPa. That value must
            // reach the board and every item's filter MaxDelta to 6 decimals.
            double stability = controller.SelectedControllingFuncItem.Range.Span * 0.001;
            Assert.Equal(stability, board.Stability_kPa, 6);
            Assert.All(board.IPMH.Channel.FunctionalItems, i => Assert.Equal(stability, i.FuncMgr.configHelper.GetFilterConfig().MaxDelta, 6));

            controller.SetControl(PressureType.Gauge, 200, PressureUnit.kPa, false);
            PressureType? raised = null;
            controller.PressureTypeChanged += t => raised = t;
            option = Copy(option);
            option.PressureType = PressureType.Absolute;
            // Switching to Absolute replaces the parameters object and raises PressureTypeChanged.
            // The test expects the controller and board targets at 100 kPa.
            Assert.True(controller.SetControlOption(option));
            Assert.NotSame(parameters, board.ControlSettingParameters);
            Assert.Equal(PressureType.Absolute, raised);
            Assert.Equal(100, controller.TargetPressure, 6);
            Assert.Equal(100, Board.Read().Target_kPa, 6);
            option = Copy(option);
            option.PressureType = PressureType.Gauge;
            option.RangeSelectionMode = RangeSelectionMode.Manual;
            controller.SetControlOption(option);
            // Switching back to Gauge brings the target back to 200.
            Assert.Equal(200, controller.TargetPressure, 6);
        }

        [Fact]
        public void ModulesAndStatisticsFollowTheBoard()
        {
            var controller = (LiquidController)Controller(true);
            var board = controller.LiquidBoard;
            // The internal module's items other than auto-range carry logical IDs 21 and 22.
            Assert.Equal(new[] { 21, 22 }, board.IPMH.Channel.FunctionalItems.Where(i => !(i is PressureFunctionalItem_AutoRange)).Select(i => i.LogicalId));
            Board.Write(s => s.IsExternalModuleAttached = true);
            try
            {
                Assert.True(WaitFor(() => board.IsExternalModuleOnline));
                // The attached external module's first item has ID 41 and is selected. Detaching
                // the module in finally must move the selection back to the first internal
                // pressure item.
                var external = board.ExternalModules[0].Channel.FunctionalItems[0];
                Assert.Equal(41, external.LogicalId);
                controller.SetSelectedPressureFunctionItem(external);
            }
            finally { Board.Write(s => s.IsExternalModuleAttached = false); }
            Assert.True(WaitFor(() => controller.SelectedControllingFuncItem == board.IPMH.Channel.PressureFunctionalItems[0]));

            var tare = controller.SelectedControllingFuncItem.FuncMgr.GetProcessFunction<Tare>();
            // With a 100 kPa tare and a 300 kPa target, the statistics settle within 0.05 of 300 −
            // 100 = 200.
            tare.Value_kPa = 100;
            tare.Enable = true;
            try
            {
                controller.SetControl(PressureType.Gauge, 300, PressureUnit.kPa);
                Assert.True(WaitFor(() => Near(controller.Statistics.Last, 200, 0.05)));
            }
            finally { tare.Enable = false; }
        }

        [Fact]
        public void ReciprocationRunsWithTheOutputsInReciprocationMode()
        {
            var controller = (LiquidController)Controller(true);
            var drv1 = ExtendInterfaceService.Instance.DRV1;
            string logs = Path.Combine(ConfigDefine.CurrentPath, "../../../logs");
            // Log files are counted before, so at least two new ones can be required after the two
            // runs.
            int before = Directory.Exists(logs) ? Directory.GetFiles(logs).Length : 0;
            var seen = new List<SystemStatus>();
            var modes = IXVOTRA.ConfigCenter.UserConfigManager.GetExtInterfaceConfig();
            // The shared config object is changed in place, and the service is restarted so DRV1
            // runs in reciprocation mode.
            modes.DRV1Mode = ExtendInterfaceRunningMode.PressureReciprocationControl;
            ExtendInterfaceService.Instance.Start(controller);
            try
            {
                controller.SetControl(PressureType.Gauge, 50000, PressureUnit.kPa);
                // Every poll records the system status, until reciprocation has been seen
                // executing and the status is back to Ok, for up to 20 s.
                Assert.True(WaitFor(() => { seen.Add(XEnvironment.SystemStatus); return seen.Contains(SystemStatus.ReciprocationControlExecuting) && XEnvironment.SystemStatus == SystemStatus.Ok; }, 20000));
                Assert.True(drv1.IsOn);
                // Venting triggers a second reciprocation run with the same wait.
                controller.SetVent();
                seen.Clear();
                Assert.True(WaitFor(() => { seen.Add(XEnvironment.SystemStatus); return seen.Contains(SystemStatus.ReciprocationControlExecuting) && XEnvironment.SystemStatus == SystemStatus.Ok; }, 20000));
                Assert.True(Directory.GetFiles(logs).Length >= before + 2);
            }
            finally
            {
                // The mode is put back, the service restarted, DRV1 switched off and measuring
                // resumed, so later tests start from normal state.
                modes.DRV1Mode = ExtendInterfaceRunningMode.None;
                ExtendInterfaceService.Instance.Start(controller);
                drv1.Switch(false);
                controller.SetMeasure();
            }
        }
    }
}
