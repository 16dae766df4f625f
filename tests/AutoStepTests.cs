/*
 * Tests the shared AutoStepManager against the simulated board that TestHost.Controller(true)
 * brings up. They check its events, timing and commands, a test form's buttons, loading the stored
 * plan, and the conversion of a stored config into an option. The manager and
 * SimulatedBoard.Instance are singletons shared by every test, so each test restores the saved
 * option and sets the controller back to measure in its finally block.
 */
using IXVOTRA.BLL.App.Steps.Auto;
using IXVOTRA.BLL.Controller.Calculator;
using IXVOTRA.BLL.NngService.ConfigHelper;
using IXVOTRA.BLL.Test;
using IXVOTRA.Common.Enum;
using IXVOTRA.ConfigCenter.Config;
using Xmas12.Business.Simulators;
using Xmas12.Core;

namespace IXVOTRA.Tests
{
    public class AutoStepTests
    {
        /// <summary>
        /// Every test goes through this one instance, which is why each keeps the earlier Option
        /// and puts it back.
        /// </summary>
        private static AutoStepManager M => AutoStepManager.Instance;

        /// <summary>
        /// With these arguments the sequence, as the assertion on infos expects, is 0, 100, 200 kPa
        /// going up and 100, 0 going down.
        /// </summary>
        private static AutoStepOption Plan(double dwell, int cycles, double interval) =>
            new AutoStepOption(StepMode.PointCount, TravelMode.Linear, dwell, cycles, interval, 0, 200, PressureUnit.kPa, PressureType.Gauge, 3);

        [Fact]
        public void ManagerStepsUpThenDownForTheCyclesAndObeysItsCommands()
        {
            var controller = TestHost.Controller(true);
            var saved = M.Option;
            var infos = new List<AutoStepRunningInfo>();
            var times = new List<DateTime>();
            var states = new List<AutoStepRunningState>();
            // A time is recorded with each info so the gaps between points can be checked later;
            // the lists are locked while they are written.
            Action<AutoStepManager, AutoStepRunningInfo> onInfo = (m, i) => { lock (infos) { infos.Add(i); times.Add(DateTime.Now); } };
            Action<AutoStepManager, AutoStepRunningState> onState = (m, s) => { lock (states) states.Add(s); };
            M.OnRunningInfoChanged += onInfo;
            M.OnAutoStepRunningStateChanged += onState;
            try
            {
                // Two cycles of 0-100-200 kPa, paused at the first point.
                M.SetOption(Plan(0.3, 2, 0.3)).SetOutput(controller).Start();
                // Pausing right after Start freezes the run at 0 kPa: 800 ms later still only the
                // first info has come, although the dwell is 0.3 s.
                M.Pause();
                Thread.Sleep(800);
                Assert.Single(infos);
                M.Continue();
                Assert.True(TestHost.WaitFor(() => M.RunningState == AutoStepRunningState.Stopped, 20000));
                // Each point is held for the dwell; the paused one longer, the next cycle's first one after the interval
                // (with 10 ms for timers that fire early).
                var held = times.Skip(1).Select((t, k) => (t - times[k]).TotalSeconds).ToList();
                // held[0] is about 0.8 s paused plus 0.3 s dwell. held[5] runs from the first
                // cycle's last point (0 D) to the second cycle's first point, 0.3 s dwell plus 0.3
                // s interval, with 10 ms allowed for early timers.
                Assert.True(held[0] >= 1.0 && held[5] >= 0.59 && held.All(h => h >= 0.29), string.Join(" ", held));
                Assert.Equal("Running Paused Running Stopped", string.Join(" ", states));
                // The point index counts from 0 within each leg: the up leg has 3 points and the
                // down leg 2. The cycle index also counts from 0.
                var cycle = new[] { "0 U 0/3", "100 U 1/3", "200 U 2/3", "100 D 0/2", "0 D 1/2" };
                Assert.Equal(cycle.Select(s => s + " 0/2").Concat(cycle.Select(s => s + " 1/2")),
                    infos.Select(i => $"{i.Current.Value} {(i.Current.IsUpProcess ? "U" : "D")} {i.Current.ProcessPointIndex}/{i.Current.ProcessPointsCount} {i.CycleIndex}/{i.Cycles}"));
                // The last point of the last cycle is 0, so the board's target ends at 0.
                Assert.Equal(0, SimulatedBoard.Instance.Read().Target_kPa);

                // Next and Prev move along the sequence; a change of pressure type stops the run.
                infos.Clear();
                // A 30 s dwell keeps the timer from moving on, so only the commands change the
                // point: 0→100→200→100 going down, then Prev returns to 200.
                M.SetOption(Plan(30, 1, 0)).Start();
                M.MoveToTheNextPoint(); M.MoveToTheNextPoint(); M.MoveToTheNextPoint(); M.MoveToThePrevPoint();
                Assert.Equal(new double[] { 0, 100, 200, 100, 200 }, infos.Select(i => i.Current.Value));
                Assert.Equal(200, SimulatedBoard.Instance.Read().Target_kPa);
                M.PressureTypeChanged(PressureType.Gauge);
                Assert.Equal(AutoStepRunningState.Running, M.RunningState);
                M.PressureTypeChanged(PressureType.Absolute);
                Assert.Equal(AutoStepRunningState.Stopped, M.RunningState);
                // The manager is running again here, yet starting with a null option leaves it
                // Stopped.
                M.Start();
                M.SetOption(null).Start();
                Assert.Equal(AutoStepRunningState.Stopped, M.RunningState);
            }
            finally
            {
                M.OnRunningInfoChanged -= onInfo;
                M.OnAutoStepRunningStateChanged -= onState;
                M.SetOption(saved);
                controller.SetMeasure();
            }
        }

        [Fact]
        public void TestFormDrivesTheBoardThroughThePointsWithItsButtons()
        {
            var controller = TestHost.Controller(true);
            var saved = M.Option;
            var form = TestHost.OpenFromMainForm<AutoStepTestForm>("btnAutoStepTest_Click");
            Assert.True(TestHost.WaitFor(() => form.Visible));
            // Reads the controls on the form's own thread. The result is start text, pause text or
            // "-" when that button is hidden, and the info label, joined by "|".
            string Show() => (string)form.Invoke(new Func<string>(() =>
                $"{form.Controls["btnStart"].Text}|{(form.Controls["btnPause"].Visible ? form.Controls["btnPause"].Text : "-")}|{form.Controls["lblInfo"].Text}"));
            void Click(string name) => form.Invoke(new Action(() => ((Button)form.Controls[name]).PerformClick()));
            try
            {
                Click("btnStart");
                // The form shows the index and cycle counting from 1.
                Assert.Equal("Stop|Pause|Point=0; Process = UP; index =1/5, Circle=1/1", Show());
                // Four clicks pass the rest of the 5-point up leg and two more reach the second
                // point of the 4-point down leg, 4000; Prev goes back to 6000.
                for (int i = 0; i < 6; i++) Click("btnNextPoint");
                Assert.Equal("Stop|Pause|Point=4000; Process = DOWN; index =2/4, Circle=1/1", Show());
                Click("btnPrevPoint");
                Click("btnPause");
                Assert.Equal("Stop|Continue|Point=6000; Process = DOWN; index =1/4, Circle=1/1", Show());
                // While paused, the board keeps the current point as its target, and the pressure
                // settles on it.
                Assert.Equal(6000, SimulatedBoard.Instance.Read().Target_kPa);
                Assert.True(TestHost.WaitFor(() => Math.Abs(controller.CurrentPressure_kPa - 6000) < 1));
                Click("btnPause");
                Assert.StartsWith("Stop|Pause|", Show());
                // While running, the Start button stops the run and the pause button is hidden.
                Click("btnStart");
                Assert.Equal(AutoStepRunningState.Stopped, M.RunningState);
                Assert.StartsWith("Start|-|", Show());
            }
            finally
            {
                form.Invoke(new Action(form.Close));
                TestHost.WaitFor(() => form.IsDisposed, 5000);
                M.SetOption(saved);
                controller.SetMeasure();
            }
        }

        [Fact]
        public void StartLoadsTheStoredPlanIntoTheManager()
        {
            M.SetOption(null);
            TestHost.Controller(false);
            var controller = TestHost.Controller(true);
            // After the controller comes back up, the manager's option is the stored plan.
            var o = M.Option;
            // The stored 0-1000 kPa gauge plan is shifted by 100 kPa; five points, 30 s each.
            Assert.Equal("PointCount 100 1100 5 30 1 kPa Gauge", $"{o.StepMode} {o.Lrv} {o.Urv} {o.StepValue} {o.DwellTimeSeconds} {o.Cycles} {o.Unit} {o.PressureType}");
            // Five points from 100 to 1100 are 250 kPa apart: (1100 − 100) / 4.
            Assert.Equal(new double[] { 100, 350, 600, 850, 1100 }, o.GetPoints());
            try
            {
                M.Start();
                Assert.Equal(100, SimulatedBoard.Instance.Read().Target_kPa);
            }
            finally { M.Stop(); controller.SetMeasure(); }
        }

        [Fact]
        public void ConversionShiftsRoundsClampsAndFiltersThePoints()
        {
            TestHost.Controller(true);
            var range = new SetpointRangeCalculator.SetpointRangeInfo { LrvWithoutSetpointLimit = 0, Lrv = 20, UrvWithoutSetpointLimit = 1000, Urv = 900 };
            var config = new AutoStepConfig { StepMode = StepMode.Custom, RangeLower_kPa = -100, RangeUpper_kPa = 1000, CustomPoints_kPa = new List<double> { 2000, -90, 0, 50.12345, 400 } };
            var o = AutoStepConfigHelper.ConvertAutoStepOption(config, range);
            Assert.IsType<CustomAutoStepOption>(o);
            Assert.Equal(new double[] { 20, 900 }, new[] { o.Lrv, o.Urv });
            // Each point is shifted by 100 and rounded to 3 decimals, then kept only inside
            // 20–900. 2000→2100 and −90→10 are dropped; 0→100, 50.12345→150.123 and 400→500 stay.
            // The ends −100→0 and 1000→1100 are clamped to 20 and 900.
            Assert.Equal(new double[] { 100, 150.123, 500 }, o.GetPoints());

            // Inside the unlimited range the ends stay; the step is rounded to the decimals.
            config = new AutoStepConfig { StepMode = StepMode.StepValueKPa, RangeLower_kPa = 0, RangeUpper_kPa = 500, StepValue_kPa = 99.99999 };
            o = AutoStepConfigHelper.ConvertAutoStepOption(config, range);
            // The step of 99.99999 is rounded to 3 decimals, giving 100.
            Assert.Equal(new double[] { 100, 600, 100 }, new[] { o.Lrv, o.Urv, o.StepValue });
            // UpAndDown mode yields no option.
            Assert.Null(AutoStepConfigHelper.ConvertAutoStepOption(new AutoStepConfig { StepMode = StepMode.UpAndDown }, range));
        }
    }
}
