/*
 * Gas controller and its board, both bound to the shared simulated device. GasController passes
 * the caller's config-loading callback to the singleton GasControlBoard, initializes it and starts
 * its reading daemon. The board creates five modules, four of them marked online. On each daemon
 * pass it copies the device state into module present values and temperatures and builds a new
 * GasBoardLiveData snapshot.
 */
using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.BLL.Controller.Gas.Board;
using Xmas12.Business.PressureModule;
using Xmas12.Core;
using Xmas12.Log;

namespace IXVOTRA.BLL.Controller.Gas
{
    /// <summary>The controller of the gas machines; also the one that runs when no board answers.</summary>
    public class GasController : BaseController
    {
        public GasController(XVersion firmwareVersion, XVersion hardwareVersion) : base(firmwareVersion, hardwareVersion)
        {
            ControlOption.PressureType = PressureType.Positive;
        }

        public GasControlBoard GasBoard => GasControlBoard.Instance;

        /// <summary>
        /// Base-class code that reaches Board gets the gas singleton.
        /// </summary>
        public override ControlBoard Board => GasBoard;

        public override bool Initialize(Action<PressureModule, ControlBoard> pressureModuleConfigLoadingHandle)
        {
            // Set before Initialize, because Initialize calls it for each online module.
            Board.PressureModuleConfigLoadingHandle = pressureModuleConfigLoadingHandle;
            if (!Board.Initialize())
            {
                LogHelper.Error("Gas Board intialized failed!!!");
                return false;
            }
            // The daemon starts only after a successful initialize. On failure no reading thread
            // runs.
            GasBoard.StartDaemon();
            return true;
        }

        /// <summary>
        /// Pauses the daemon and marks the board Disconnected; the thread itself stays.
        /// </summary>
        public override bool UnInitialize() => Board.UnInitialize();
    }
}

namespace IXVOTRA.BLL.Controller.Gas.Board
{
    using Xmas12.Business.Simulators;

    /// <summary>The gas board: inner high and low modules, external and barometric modules, supplies.</summary>
    public class GasControlBoard : ControlBoard
    {
        /// <summary>
        /// Singleton with a private constructor, so every caller shares one board and its module
        /// list.
        /// </summary>
        public static GasControlBoard Instance { get; } = new GasControlBoard();

        private GasControlBoard() { }

        public GasBoardLiveData Livedata { get; private set; } = new GasBoardLiveData();
        public TelveriaPressureModule IPMH { get; private set; }
        public TelveriaPressureModule IPML { get; private set; }
        public TelveriaPressureModule EPM { get; private set; }
        public TelveriaPressureModule BPM { get; private set; }
        public TelveriaPressureModule PositiveSupplyPM { get; private set; }

        protected override void CreateModules()
        {
            // List order matters: module i sets bit i of ModulesStatus, so IPMH is bit 0 and
            // PSupply is bit 4.
            Modules.Add(IPMH = new TelveriaPressureModule(1, "IPMH", true, PressureType.Gauge, (-100, 2000)) { IsOnline = true });
            Modules.Add(IPML = new TelveriaPressureModule(2, "IPML", true, PressureType.Gauge, (-100, 200)) { IsOnline = true });
            Modules.Add(EPM = new TelveriaPressureModule(3, "EPM", false, PressureType.Gauge, (-100, 2000)));
            Modules.Add(BPM = new TelveriaPressureModule(4, "BPM", true, PressureType.Absolute, (80, 120)) { IsOnline = true });
            Modules.Add(PositiveSupplyPM = new TelveriaPressureModule(5, "PSupply", true, PressureType.Gauge, (0, 3000)) { IsOnline = true });
        }

        protected override void UpdateLivedata(SimulatedState s)
        {
            // IPMH and IPML both get the device pressure; EPM and BPM get no present value here.
            SetPV(IPMH, s.Pressure_kPa);
            SetPV(IPML, s.Pressure_kPa);
            SetPV(PositiveSupplyPM, s.PSupply_kPa);
            foreach (var pm in Modules) pm.PMCommands.Temperature = (float)s.Temperature;
            // Any module other than these three, including none, gives 0, the Auto code of
            // CurrentCtrlModuleIndex.
            int ctrl = ControllingModule == IPMH ? 1 : ControllingModule == IPML ? 2 : ControllingModule == EPM ? 3 : 0;
            // Each pass replaces the snapshot object rather than editing it, so a reader holding
            // the old one never sees it change. ModulesStatus sets bit i for each online module
            // plus bit 5 always; with EPM offline that is 1+2+8+16+32 = 59. VIn is 1 only in
            // Control mode below target. VOut is 1 in any non-Measure mode above target, e.g. Vent
            // at 50 kPa with target 0.
            Livedata = new GasBoardLiveData
            {
                CtrlStatus = StatusOf(s),
                CtrlExecutingProgress = s.Progress,
                CurrentCtrlModuleIndex = ctrl,
                ModulesStatus = Modules.Select((m, i) => m.IsOnline ? 1 << i : 0).Sum() | (1 << 5),
                Target = (float)s.Target_kPa,
                Pressure = (float)s.Pressure_kPa,
                HighPMPressure_kPa = (float)s.Pressure_kPa,
                LowPMPressure_kPa = (float)Math.Min(200, s.Pressure_kPa),
                PSupply_kPa = (float)s.PSupply_kPa,
                VSupply_kPa = (float)s.VSupply_kPa,
                BPMPressure_kPa_Abs = 101.325f,
                VIn = s.Mode == SimulatedMode.Control && s.Target_kPa > s.Pressure_kPa ? 1 : 0,
                VOut = s.Mode != SimulatedMode.Measure && s.Target_kPa < s.Pressure_kPa ? 1 : 0,
                DO1 = s.DigitalOutputs & 1,
                DO2 = (s.DigitalOutputs >> 1) & 1,
                IsFrontDoorOpened = s.IsDoorOpen,
                SwitchStatusByte = s.Valves,
                SwitchActionValue = SwitchAction.Value,
                ExternalVentValveOpenedRatio = s.Mode == SimulatedMode.Vent ? 1 : 0,
            };
        }
    }

    /// <summary>A snapshot of the gas board's live data (pressures in kPa).</summary>
    public class GasBoardLiveData
    {
        public ControlBoard.ControlBoardStatus CtrlStatus;
        public int CtrlExecutingProgress;
        /// <summary>0 Auto, 1 IPMH, 2 IPML, 3 EPM.</summary>
        public int CurrentCtrlModuleIndex;
        /// <summary>Bits IPMH, IPML, EPM, BPM, PSupply, VSupply.</summary>
        public int ModulesStatus;
        /// <summary>
        /// Positive unless changed; UpdateLivedata leaves it at this default.
        /// </summary>
        public PressureType CtrllingPressureType = PressureType.Positive;
        public float Target, Pressure, HighPMPressure_kPa, LowPMPressure_kPa, PSupply_kPa, VSupply_kPa, ExtPMPressure_kPa, BPMPressure_kPa_Abs;
        /// <summary>Valve and pump drive, 0–1.</summary>
        public float VIn, VOut, PumpPWM;
        public int DO1, DO2, DI;
        public bool IsFrontDoorOpened;
        public int SwitchStatusByte, SwitchActionValue;
        public float ExternalVentValveOpenedRatio;
    }
}
