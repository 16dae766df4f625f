namespace IXVOTRA.NngComm
{
    /// <summary>The topics that the BLL publishes; the member name is the topic on the wire.</summary>
    public enum Topic
    {
        LivePubEthernet, LivePubWifi, LivePubBluetooth, LivePubGPIB, LivePubRS232, LivePubLiveDiagnosis, LivePubSystemInfo,
        DiagOpenProcessDiagnosticUI, DiagCloseProcessDiagnosticUI, DiagStopOrStartSampleDisplayUI,
        DiagOpenScpiProcessDiagnosticUI, DiagCloseScpiProcessDiagnosticUI,
        UpdateCommunicationProtocol, UpdateLockScreen, UpdateHomeScreen,
        LivePubWifiPowerState, SysUpdateEthernetInfo, LivePubUDisks, LivePubUDisksDelete, LivePubSetLanguage,
        /// <summary>One live frame of the controller (IXVOTRA.NngClient.Model.LiveData).</summary>
        LivePubControllerLiveData
    }
}

namespace IXVOTRA.Diagnosis.DB
{
    /// <summary>Severity of a diagnosis entry.</summary>
    public enum ExceptionLevel { Info, Warning, Error, Fatal }
}

namespace IXVOTRA.NngComm.Control
{
    /// <summary>Settings of the RS232 port, as published on LivePubRS232.</summary>
    public class NngRS232Info
    {
        public string PortName { get; set; } = "COM1";
        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        /// <summary>None, Odd, Even, Mark or Space.</summary>
        public string Parity { get; set; } = "None";
        public int StopBits { get; set; } = 1;
    }
}
