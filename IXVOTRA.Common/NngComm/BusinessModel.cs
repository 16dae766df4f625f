using IXVOTRA.Common.Enum;
using IXVOTRA.Diagnosis.DB;

namespace IXVOTRA.NngComm.BusinessModel
{
    /// <summary>A message of one byte, e.g. a process diagnostic type.</summary>
    public class NngByteModel
    {
        public NngByteModel() { }

        public NngByteModel(byte value) { Value = value; }

        public byte Value { get; set; }
    }

    /// <summary>A message of one flag.</summary>
    public class NngBooleanModel
    {
        public bool Value { get; set; }
    }

    /// <summary>A process diagnostic started or stopped through SCPI.</summary>
    public class NngSCPIProcessItem
    {
        /// <summary>The ControllerProcessTestType code.</summary>
        public byte ProcessType { get; set; }
    }

    /// <summary>The current tracked diagnosis entries.</summary>
    public class NngDiagnosisCollections
    {
        public List<NngDiagnosis> DiagnosisList { get; set; } = new List<NngDiagnosis>();
    }

    /// <summary>One diagnosis entry.</summary>
    public class NngDiagnosis
    {
        public int ExceptionCode { get; set; }
        public TriggerType ExceptionTriggerType { get; set; }
        public ExceptionLevel Level { get; set; }
        public List<string> ExceptionParams { get; set; } = new List<string>();
        public DateTime ExceptionDateTime { get; set; }
    }
}
