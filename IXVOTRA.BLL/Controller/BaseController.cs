using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.BLL.Controller.Calculator;
using IXVOTRA.BLL.Controller.Main;
using IXVOTRA.Common.Enum;
using Xmas12.Business.Output;
using Xmas12.Business.Pressure;
using Xmas12.Business.PressureModule;
using Xmas12.Core;

namespace IXVOTRA.BLL.Controller
{
    /// <summary>
    /// The controller of one machine type. It owns the board, the control option, the selected
    /// function item and the run status, and offers the vent/measure/control/exhaust commands.
    /// </summary>
    public abstract class BaseController : IPressureOutput
    {
        private bool _IsInProcessDiagnostic;

        protected BaseController(XVersion firmwareVersion, XVersion hardwareVersion)
        {
            FirmwareVersion = firmwareVersion;
            HardwareVersion = hardwareVersion;
            Feature = Board.Feature = Board.CreateFeature(firmwareVersion, hardwareVersion);
        }

        public abstract ControlBoard Board { get; }
        public XVersion FirmwareVersion { get; }
        public XVersion HardwareVersion { get; }
        public ControlBoardFeature Feature { get; }
        public PressureUnit PressureUnit { get; protected set; } = PressureUnit.kPa;
        public PressureType PressureType => ControlOption.PressureType;
        /// <summary>Significant digits shown for a reading.</summary>
        public int Digits { get; protected set; } = 6;
        /// <summary>Decimals of a value in PressureUnit.</summary>
        public int Decimals { get; protected set; } = 3;
        public ControlOption ControlOption { get; protected set; } = new ControlOption();
        public PressureFunctionalItem SelectedControllingFuncItem => Board.ControllingFunctionItem;
        public PressureFunctionalItem ATMRefFuncItem { get; protected set; }
        protected ICollection<PressureFunctionalItem> _ControllableFuncItems = new List<PressureFunctionalItem>();
        public Statistics Statistics { get; } = new Statistics();
        /// <summary>The last target, in PressureUnit.</summary>
        public double TargetPressure { get; protected set; }

        public ControllerRunningStatus Status => _IsInProcessDiagnostic ? ControllerRunningStatus.ProcessDiagnostic : Board.RunningStatus;

        /// <summary>100 done, above 100 failed.</summary>
        public int ControlExecutingProgress => Board.ControlExecutingProgress;

        public double CurrentPressure_kPa => Board.Pressure_kPa;

        public event Action<PressureType> PressureTypeChanged;

        public abstract bool Initialize(Action<PressureModule, ControlBoard> pressureModuleConfigLoadingHandle);

        public abstract bool UnInitialize();

        /// <summary>Stores the option.</summary>
        public virtual bool SetControlOption(ControlOption option)
        {
            ControlOption = option;
            return true;
        }

        /// <summary>Without a procedure of its own the diagnosis is done at once.</summary>
        public virtual void StartPowerOnDiagnosis(Func<int, int> setProgress, int min, int max, int timeoutMilliseconds)
        {
            setProgress(max);
        }

        public void SetSelectedPressureFunctionItem(PressureFunctionalItem item) => Board.SelectControllingFunctionItem(item);

        /// <summary>Controls to the last target.</summary>
        public void SetControl() => Board.SetTarget(PressureUnit.ConverttoKPa(TargetPressure, PressureUnit), true);

        /// <summary>
        /// Takes the target in the given unit; it is kept in the controller's unit. Without
        /// keepRunning the target is only stored on the board.
        /// </summary>
        public void SetControl(PressureType pressureType, double target, PressureUnit unit, bool keepRunning = true)
        {
            double target_kPa = PressureUnit.ConverttoKPa(target, unit);
            TargetPressure = PressureUnit.ConvertFromKPa(target_kPa, PressureUnit);
            Board.SetTarget(target_kPa, keepRunning);
        }

        public void SetVent() { _IsInProcessDiagnostic = false; Board.SetVent(); }

        public void SetMeasure() { _IsInProcessDiagnostic = false; Board.SetMeasure(); }

        public void SetExhaust() { _IsInProcessDiagnostic = false; Board.SetExhaust(); }

        protected void OnPressureTypeChanged(PressureType pressureType) => PressureTypeChanged?.Invoke(pressureType);

        public SetpointRangeCalculator.SetpointRangeInfo CalculateSetpointRangeForFunctionItem(PressureFunctionalItem item) =>
            SetpointRangeCalculator.Calculate(item, ControlOption, PressureUnit);

        #region Process diagnostic
        /// <summary>Holds the board in measure while the process diagnostics are open.</summary>
        public void EntryProcessDiagnostic()
        {
            Board.SetMeasure();
            _IsInProcessDiagnostic = true;
        }

        /// <summary>Runs one process diagnostic on the board; false when not entered or the board refuses.</summary>
        public bool StartProcessDiagnostic(byte item) => _IsInProcessDiagnostic && Board.StartProcessDiagnostic((ControllerProcessTestType)item);

        public void ExitProcessDiagnostic() => SetMeasure();

        public string GetProcessDiagnosticMessage(byte item) => Board.GetProcessDiagnosticMessage((ControllerProcessTestType)item);
        #endregion
    }

    /// <summary>The control settings.</summary>
    public class ControlOption
    {
        public PressureType PressureType { get; set; } = PressureType.Gauge;
        public ControlSlewRate ControlSlewRateOption { get; set; } = ControlSlewRate.Normal;
        public double AutoVentPressurekPa { get; set; }
        public VolumeType VolumeType { get; set; } = VolumeType.Auto;
        public double VolumeML_Fixed { get; set; }
        public StabilityOption StabilityOption { get; set; } = new StabilityOption();
        public bool IsAutoZero { get; set; }
        public RangeSelectionMode RangeSelectionMode { get; set; } = RangeSelectionMode.Manual;
        /// <summary>User limits of the setpoint in kPa; null for none.</summary>
        public double? SetpointLowerLimit_kPa { get; set; }
        public double? SetpointUpperLimit_kPa { get; set; }
    }

    public enum ControlSlewRate { Normal, Slow, Fast }

    public enum VolumeType { Auto, Fixed }

    /// <summary>When a controlled pressure counts as stable.</summary>
    public class StabilityOption
    {
        /// <summary>Band on either side of the target, in percent of the span.</summary>
        public double PercentOfSpan { get; set; } = 0.01;
        public double StabilityTimeSeconds { get; set; } = 3;

        public double GetStabilityValuekPaInSingleSide(double span_kPa) => Math.Abs(span_kPa) * PercentOfSpan / 100;
    }
}

namespace IXVOTRA.BLL.Controller.Calculator
{
    /// <summary>Works out the setpoint range of a function item.</summary>
    public class SetpointRangeCalculator
    {
        /// <summary>Setpoint limits, with and without the user setpoint limit, in the controller unit.</summary>
        public class SetpointRangeInfo
        {
            public double Lrv { get; set; }
            public double Urv { get; set; }
            public double LrvWithoutSetpointLimit { get; set; }
            public double UrvWithoutSetpointLimit { get; set; }
        }

        public static SetpointRangeInfo Calculate(PressureFunctionalItem item, ControlOption option, PressureUnit unit)
        {
            double lrv = item.InnerRange.LRV_kPa, urv = item.InnerRange.URV_kPa;
            return new SetpointRangeInfo
            {
                LrvWithoutSetpointLimit = PressureUnit.ConvertFromKPa(lrv, unit),
                UrvWithoutSetpointLimit = PressureUnit.ConvertFromKPa(urv, unit),
                Lrv = PressureUnit.ConvertFromKPa(Math.Max(lrv, option.SetpointLowerLimit_kPa ?? lrv), unit),
                Urv = PressureUnit.ConvertFromKPa(Math.Min(urv, option.SetpointUpperLimit_kPa ?? urv), unit),
            };
        }
    }
}

namespace IXVOTRA.BLL.Controller.Enums
{
    /// <summary>Link state of the board; states below Connected are not yet connected.</summary>
    public enum BoardConnectionStatus { Disconnected, DisconnectedWithError, Connecting, Connected }
}

namespace IXVOTRA.BLL.Controller.Main
{
    using Xmas12.Business.ProcessFunctions;

    /// <summary>Running statistics of the controlling reading, less the tare when enabled.</summary>
    public class Statistics
    {
        private readonly object _Lock = new object();
        private Tare _Tare;

        public int Count { get; private set; }
        public double Mean { get; private set; }
        public double Min { get; private set; } = double.NaN;
        public double Max { get; private set; } = double.NaN;
        public double Last { get; private set; } = double.NaN;

        public void SetTare(Tare tare) => _Tare = tare;

        /// <summary>Adds one reading in kPa; tag is kept for callers that mark readings.</summary>
        public void Execute(double value_kPa, object tag)
        {
            lock (_Lock)
            {
                double v = value_kPa - (_Tare != null && _Tare.Enable ? _Tare.Value_kPa : 0);
                Count++;
                Mean += (v - Mean) / Count;
                Min = double.IsNaN(Min) ? v : Math.Min(Min, v);
                Max = double.IsNaN(Max) ? v : Math.Max(Max, v);
                Last = v;
            }
        }
    }
}
