/*
 * Abstract base for a board link that reads everything from the one shared simulated device.
 * Initialize rebuilds the module list through the subclass's CreateModules and fills the live data
 * once. A background daemon then calls UpdateLivedata about every 100 ms, holding _ModulesLock.
 * SetConnectionStatus raises the static event only on a real change. The status, pressure and
 * progress properties read a fresh device state on each access instead of the cached live data.
 * Diagnostics start a named device task whose step function advances progress, and each result is
 * kept per test type.
 */
using IXVOTRA.BLL.Controller.Enums;
using IXVOTRA.Common.Enum;
using Xmas12.Business.Pressure;
using Xmas12.Business.PressureModule;
using Xmas12.Business.Simulators;
using Xmas12.Core;
using Xmas12.Log;

namespace IXVOTRA.BLL.Controller.Board
{
    /// <summary>
    /// The link to the control board: versions, connection, daemon, live data, commands and
    /// pressure modules. The board here is the simulated one.
    /// </summary>
    public abstract class ControlBoard
    {
        /// <summary>What the board is doing.</summary>
        public enum ControlBoardStatus { Measure, Vent, Control, Exhaust, AccumulatorCheck_Executing, LiquidSuctionCtrl_Executing, Reciprocation_Executing, ProcessDiagnostic_Executing }

        /// <summary>
        /// Every board and both static helpers go through this one device instance, so mode, target
        /// and running task are shared across subclasses.
        /// </summary>
        protected static SimulatedBoard Device => SimulatedBoard.Instance;

        /// <summary>
        /// Created on the first StartDaemon and never replaced, so at most one reading thread
        /// exists per board.
        /// </summary>
        private Thread _Daemon;
        /// <summary>Keeps the daemon's reading apart from a reload of the modules.</summary>
        protected readonly object _ModulesLock = new object();
        /// <summary>
        /// Starts unsignalled, so the daemon thread blocks until StartDaemon or ResumeDaemon sets
        /// it. Resetting it pauses reading without ending the thread.
        /// </summary>
        private readonly ManualResetEvent _DaemonRunning = new ManualResetEvent(false);
        /// <summary>
        /// Filled when a diagnostic finishes and cleared when the same test restarts, so a test in
        /// progress reads as an empty message.
        /// </summary>
        private readonly Dictionary<ControllerProcessTestType, string> _DiagnosticMessages = new Dictionary<ControllerProcessTestType, string>();

        /// <summary>
        /// Static, so one subscription hears every board; only SetConnectionStatus raises it.
        /// </summary>
        public static event Action<ControlBoard, BoardConnectionStatus> OnControlBoardConnectionStatusChanged;

        public BoardConnectionStatus ConnectionStatus { get; private set; } = BoardConnectionStatus.Disconnected;
        public string SerialNumber { get; private set; }
        public Action<PressureModule, ControlBoard> PressureModuleConfigLoadingHandle { get; set; }
        public event Action<ControlBoard, TelveriaPressureModule, bool> OnControllableModulesChanged;
        public event Action<ControlBoard, PressureFunctionalItem> OnControllingFunctionItemChanged;
        /// <summary>Called after each live-data update of the daemon.</summary>
        public Action<ControlBoard> OnLivedataUpdating { get; set; }
        public PressureFunctionalItem ControllingFunctionItem { get; private set; }
        /// <summary>
        /// Null while nothing is selected; otherwise it follows the item's channel back to its
        /// module.
        /// </summary>
        public PressureModule ControllingModule => ControllingFunctionItem?.Channel.Module;
        public ControlCommands ControlCommands { get; }
        public SwitchAction SwitchAction { get; } = new SwitchAction();
        public RangeSelectionMode RangeSelectionMode { get; set; }
        public bool IsAutoZeroEnabled { get; private set; }
        public double Stability_kPa { get; private set; }
        public double StabilityTimeSeconds { get; private set; }
        /// <summary>All modules of the board.</summary>
        public IList<PressureModule> Modules { get; } = new List<PressureModule>();

        protected ControlBoard() { ControlCommands = new ControlCommands(this); }

        #region Static link
        /// <summary>False when no board answers.</summary>
        public static bool GetVersions(out XVersion boardVersion, out XVersion fwVersion, out string boardFirmwareVersion, out string sensorBundleVersion)
        {
            // Defaults are set first, so a silent device leaves Default versions and empty strings
            // in every output.
            boardVersion = fwVersion = XVersion.Default;
            boardFirmwareVersion = sensorBundleVersion = string.Empty;
            if (!Device.Answers) return false;
            boardVersion = XVersion.Parse(Device.BoardVersion);
            fwVersion = XVersion.Parse(Device.FirmwareVersion);
            boardFirmwareVersion = Device.BoardFirmwareVersion;
            sensorBundleVersion = Device.SensorBundleVersion;
            return true;
        }

        /// <summary>Asks whichever board is attached for its version and serial.</summary>
        public static bool CheckConnection(out XVersion deviceVersion, out string serialNumber)
        {
            // Same pattern as GetVersions: defaults first, filled only when the device answers.
            deviceVersion = XVersion.Default;
            serialNumber = string.Empty;
            if (!Device.Answers) return false;
            deviceVersion = XVersion.Parse(Device.BoardVersion);
            serialNumber = Device.SerialNumber;
            return true;
        }
        #endregion

        /// <summary>The feature of the controller that runs this board.</summary>
        public ControlBoardFeature Feature { get; internal set; }

        /// <summary>
        /// Subclasses override this to return a richer feature type, as the liquid board does.
        /// </summary>
        public virtual ControlBoardFeature CreateFeature(XVersion firmwareVersion, XVersion hardwareVersion) => new ControlBoardFeature(firmwareVersion, hardwareVersion);

        /// <summary>Creates this board's modules, online or not.</summary>
        protected abstract void CreateModules();

        /// <summary>Copies the device state into the live data and the modules.</summary>
        protected abstract void UpdateLivedata(SimulatedState state);

        /// <summary>Connects, loads the modules and selects the first controllable item.</summary>
        public bool Initialize()
        {
            // A silent device marks the link DisconnectedWithError and leaves the existing modules
            // untouched.
            if (!Device.Answers) { SetConnectionStatus(BoardConnectionStatus.DisconnectedWithError); return false; }
            SerialNumber = Device.SerialNumber;
            // The lock keeps a running daemon from reading the module list while it is being
            // rebuilt.
            lock (_ModulesLock)
            {
                Modules.Clear();
                // Cleared so the selection at the end fires its event even when the same item is
                // chosen again, since SelectControllingFunctionItem ignores the current item.
                ControllingFunctionItem = null;
                CreateModules();
                // Only modules created online get their config loaded and, if controllable,
                // announced; a subclass handles modules that come online later.
                foreach (var pm in Modules.Where(o => o.IsOnline))
                {
                    PressureModuleConfigLoadingHandle?.Invoke(pm, this);
                    if (pm is TelveriaPressureModule tpm && IsControllable(tpm)) RaiseControllableModulesChanged(tpm, true);
                }
                // Fills the live data once, so values exist before the daemon runs.
                UpdateLivedata(Device.Read());
            }
            SetConnectionStatus(BoardConnectionStatus.Connected);
            // Takes the selected item of the first online controllable Telveria module in list
            // order. With none, FirstOrDefault gives null and the selection stays empty.
            SelectControllingFunctionItem(Modules.Where(o => o.IsOnline && o is TelveriaPressureModule tpm && IsControllable(tpm)).Select(o => o.Channel.SelectedPressureFunctionalItem).FirstOrDefault());
            return true;
        }

        protected virtual bool IsControllable(TelveriaPressureModule pm) => pm.IsInnerModule;

        protected void RaiseControllableModulesChanged(TelveriaPressureModule pm, bool isAdd) => OnControllableModulesChanged?.Invoke(this, pm, isAdd);

        /// <summary>Stops the daemon and leaves the board idle.</summary>
        public bool UnInitialize()
        {
            // Only pauses the daemon: the thread stays blocked in WaitOne, so a later StartDaemon
            // or ResumeDaemon sets the event again.
            _DaemonRunning.Reset();
            SetConnectionStatus(BoardConnectionStatus.Disconnected);
            return true;
        }

        public void SelectControllingFunctionItem(PressureFunctionalItem item)
        {
            // Null and the current item are ignored, so the change event fires only for a real
            // change.
            if (item == null || item == ControllingFunctionItem) return;
            ControllingFunctionItem = item;
            // Also makes the item its channel's selection, which is what Initialize reads through
            // SelectedPressureFunctionalItem.
            item.Channel.SelectedPressureFunctionalItem = item;
            OnControllingFunctionItemChanged?.Invoke(this, item);
        }

        /// <summary>Starts reading the board every 100 ms.</summary>
        public void StartDaemon()
        {
            // The event is set before the null check, so a call after UnInitialize resumes the
            // existing thread instead of starting a second one.
            _DaemonRunning.Set();
            if (_Daemon != null) return;
            _Daemon = new Thread(DaemonProc) { IsBackground = true, Name = GetType().Name };
            _Daemon.Start();
        }

        /// <summary>Reading goes on after the link came back.</summary>
        public void ResumeDaemon()
        {
            // Sets Connected before reading restarts, because the daemon itself only ever sets
            // DisconnectedWithError.
            SetConnectionStatus(BoardConnectionStatus.Connected);
            _DaemonRunning.Set();
        }

        private void DaemonProc()
        {
            while (true)
            {
                // Blocks while paused. The event stays set while running, so each pass goes
                // straight through.
                _DaemonRunning.WaitOne();
                try
                {
                    if (!Device.Answers)
                    {
                        // Reading stops until the connection watcher resumes it.
                        _DaemonRunning.Reset();
                        // The event is reset before the status change, so the next pass blocks at
                        // WaitOne. Continue skips the sleep.
                        SetConnectionStatus(BoardConnectionStatus.DisconnectedWithError);
                        continue;
                    }
                    // The lock is held across the callback, so OnLivedataUpdating handlers see a
                    // stable module list as well.
                    lock (_ModulesLock)
                    {
                        UpdateLivedata(Device.Read());
                        OnLivedataUpdating?.Invoke(this);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop carries on, so one failed update does not end
                    // the thread.
                    LogHelper.Error(ex);
                }
                Thread.Sleep(100);
            }
        }

        private void SetConnectionStatus(BoardConnectionStatus status)
        {
            // Repeated statuses are dropped, so a device that stays silent raises the event once.
            if (ConnectionStatus == status) return;
            ConnectionStatus = status;
            OnControlBoardConnectionStatusChanged?.Invoke(this, status);
        }

        /// <summary>Sets a module's present value.</summary>
        protected static void SetPV(PressureModule pm, double value_kPa)
        {
            if (pm == null) return;
            // Every functional item of the module gets the same value; an offline module's items
            // get null instead of a reading.
            foreach (var item in pm.Channel.FunctionalItems) item.VarMgr.Ref.PV = pm.IsOnline ? new TPressureVar(value_kPa) : null;
        }

        #region State and commands
        public ControlBoardStatus Status => StatusOf(Device.Read());

        /// <summary>
        /// A known task name wins over the mode: Control mode with task "Reciprocation" reports
        /// Reciprocation_Executing. Any other task name falls through to the mode, and a mode other
        /// than Vent, Control or Exhaust reads as Measure.
        /// </summary>
        protected static ControlBoardStatus StatusOf(SimulatedState s)
        {
            switch (s.TaskName)
            {
                case "AccumulatorCheck": return ControlBoardStatus.AccumulatorCheck_Executing;
                case "LiquidSuction": return ControlBoardStatus.LiquidSuctionCtrl_Executing;
                case "Reciprocation": return ControlBoardStatus.Reciprocation_Executing;
                case "ProcessDiagnostic": return ControlBoardStatus.ProcessDiagnostic_Executing;
            }
            return s.Mode == SimulatedMode.Vent ? ControlBoardStatus.Vent : s.Mode == SimulatedMode.Control ? ControlBoardStatus.Control
                : s.Mode == SimulatedMode.Exhaust ? ControlBoardStatus.Exhaust : ControlBoardStatus.Measure;
        }

        public ControllerRunningStatus RunningStatus
        {
            get
            {
                // A fresh state on each get. Of the task names, only ProcessDiagnostic is
                // reported; other tasks show through the mode.
                var s = Device.Read();
                if (s.TaskName == "ProcessDiagnostic") return ControllerRunningStatus.ProcessDiagnostic;
                return s.Mode == SimulatedMode.Control ? ControllerRunningStatus.Running : s.Mode == SimulatedMode.Vent ? ControllerRunningStatus.Venting
                    : s.Mode == SimulatedMode.Exhaust ? ControllerRunningStatus.Exhausting : ControllerRunningStatus.Measure;
            }
        }

        /// <summary>100 done, above 100 failed.</summary>
        public int ControlExecutingProgress => Device.Read().Progress;

        /// <summary>
        /// Reads the device directly rather than the last live-data snapshot.
        /// </summary>
        public double Pressure_kPa => Device.Read().Pressure_kPa;

        public void SetVent() => Device.SetMode(SimulatedMode.Vent);

        public void SetMeasure() => Device.SetMode(SimulatedMode.Measure);

        public void SetExhaust() => Device.SetMode(SimulatedMode.Exhaust);

        public void SetTarget(double target_kPa, bool control) => Device.SetTarget(target_kPa, control);

        public void StopCurrentControlTask() => Device.StopTask();

        /// <summary>
        /// The values are only stored on the board.
        /// </summary>
        public void SetControlStabilityConfig(double stability_kPa, double stabilityTimeSeconds)
        {
            Stability_kPa = stability_kPa;
            StabilityTimeSeconds = stabilityTimeSeconds;
        }

        public void SetAutoZeroEnable(bool enable) => IsAutoZeroEnabled = enable;

        /// <summary>
        /// Runs a process diagnostic to 100, or above 100 when the board's state fails it; the
        /// message tells the outcome. False when the board does not answer.
        /// </summary>
        public bool StartProcessDiagnostic(ControllerProcessTestType item)
        {
            if (!Device.Answers) return false;
            // The old message is dropped first, so GetProcessDiagnosticMessage returns empty until
            // this run ends.
            _DiagnosticMessages.Remove(item);
            Device.StartTask("ProcessDiagnostic", s =>
            {
                // The step function gets the current state and returns the next progress, 5 at a
                // time. From 0 it runs 5, 10 … 95, and the step after 95 evaluates the result.
                if (s.Progress + 5 < 100) return s.Progress + 5;
                string fault = ProcessDiagnosticFault(item, s);
                _DiagnosticMessages[item] = fault ?? $"{item}: passed";
                // 101 marks failure, following the above-100 rule of ControlExecutingProgress.
                return fault == null ? 100 : 101;
            });
            return true;
        }

        /// <summary>Why the board's state fails the diagnostic, or null.</summary>
        protected virtual string ProcessDiagnosticFault(ControllerProcessTestType item, SimulatedState s)
        {
            // The door is checked first, so an open door fails every test type. The zero check
            // applies only to SensorZeroDetection: 0.7 kPa fails and -0.4 kPa passes.
            if (s.IsDoorOpen) return $"{item}: the front door is open";
            if (item == ControllerProcessTestType.SensorZeroDetection && Math.Abs(s.Pressure_kPa) > 0.5) return $"{item}: zero offset {s.Pressure_kPa:0.###} kPa";
            return null;
        }

        /// <summary>
        /// Empty for a test that was never run or is still running.
        /// </summary>
        public string GetProcessDiagnosticMessage(ControllerProcessTestType item) =>
            _DiagnosticMessages.TryGetValue(item, out string message) ? message : string.Empty;

        /// <summary>The front door as the board reports it.</summary>
        public bool IsFrontDoorOpened => Device.Read().IsDoorOpen;
        #endregion
    }

    /// <summary>The feature set of a board firmware/hardware pair.</summary>
    public class ControlBoardFeature
    {
        public ControlBoardFeature(XVersion firmwareVersion, XVersion hardwareVersion)
        {
            FirmwareVersion = firmwareVersion;
            HardwareVersion = hardwareVersion;
        }

        public XVersion FirmwareVersion { get; }
        public XVersion HardwareVersion { get; }
        public string BoardFirmwareVersion { get; private set; } = string.Empty;
        public string SensorBundleVersion { get; private set; } = string.Empty;

        /// <summary>
        /// Null becomes empty, so both strings are never null.
        /// </summary>
        public static void SetFirmwareMoreInfo(ControlBoardFeature feature, string boardFirmwareVersion, string sensorBundleVersion)
        {
            feature.BoardFirmwareVersion = boardFirmwareVersion ?? string.Empty;
            feature.SensorBundleVersion = sensorBundleVersion ?? string.Empty;
        }
    }

    /// <summary>Low-level commands of the board.</summary>
    public class ControlCommands
    {
        private readonly ControlBoard _Board;

        /// <summary>
        /// Internal, so outside this assembly only the board's own constructor makes one.
        /// </summary>
        internal ControlCommands(ControlBoard board) { _Board = board; }

        /// <summary>Controls to target (kPa) with the given slew rate, 0 for the board's own.</summary>
        public bool SetToControl(float target, float slewRate)
        {
            // The target is sent with control on before the device is asked whether it answers;
            // the return value only reports that answer.
            SimulatedBoard.Instance.SetTarget(target, true);
            return SimulatedBoard.Instance.Answers;
        }

        public bool GetLoaderFirmwareVersion(out XVersion version) =>
            XVersion.TryParse(SimulatedBoard.Instance.Answers ? SimulatedBoard.Instance.LoaderFirmwareVersion : null, out version);
    }

    /// <summary>The pressure switch of the board and its last action.</summary>
    public class SwitchAction
    {
        /// <summary>
        /// Copied into each live-data snapshot as SwitchActionValue; Reset puts it back to 0.
        /// </summary>
        public int Value { get; private set; }

        public void Reset() => Value = 0;
    }
}
