using IXVOTRA.Common.Enum;
using IXVOTRA.NngComm.BusinessModel.Controller;

namespace IXVOTRA.NngClient.Model
{
    /// <summary>One live frame of the controller, as the BLL publishes it.</summary>
    public class LiveData
    {
        public int UnitID { get; set; }
        public string UnitText { get; set; }
        public ControllerRunningStatus ControlStatus { get; set; }
        /// <summary>100 done, above 100 failed.</summary>
        public int ControlExecutinngProgress { get; set; }
        public List<RealTimeInfoItem> RealTimeInfo { get; set; } = new List<RealTimeInfoItem>();
        public LiquidCircuitInfo LiquidCircuitInfo { get; set; }
    }

    /// <summary>An extra real-time reading.</summary>
    public class RealTimeInfoItem
    {
        public ExtendInfoType Type { get; set; }
        public string ValueText { get; set; }
        public string UnitText { get; set; }
    }

    /// <summary>The outcome text of a process diagnostic.</summary>
    public class ProcessDiagnosticMessage
    {
        public string DiagnosticMessage { get; set; }
    }
}

namespace IXVOTRA.NngComm.BusinessModel.Controller
{
    /// <summary>Readings of the hydraulic circuit, as text for the UI.</summary>
    public class LiquidCircuitInfo
    {
        public string PumpOutText { get; set; }
        public string PistonOutText { get; set; }
        public string PistonPosText { get; set; }
        public double PistonRpm { get; set; }
        public double PumpRpm { get; set; }
        public string PumpCurrentText { get; set; }
        public bool Viso { get; set; }
        public string VinHText { get; set; }
        public string VoutHText { get; set; }
        public string VinLText { get; set; }
        public string VoutLText { get; set; }
        public string PctlText { get; set; }
        public string PMHText { get; set; }
        public string PMLText { get; set; }
        public string PinText { get; set; }
    }
}
