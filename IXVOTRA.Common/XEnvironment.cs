using IXVOTRA.Common.Enum;

namespace IXVOTRA.Common
{
    /// <summary>Process-wide state: the system status and the one before it.</summary>
    public static class XEnvironment
    {
        private static SystemStatus s_SystemStatus = SystemStatus.Initializing;

        /// <summary>Setting it keeps the previous value in LastSystemStatus.</summary>
        public static SystemStatus SystemStatus
        {
            get => s_SystemStatus;
            set { LastSystemStatus = s_SystemStatus; s_SystemStatus = value; }
        }

        public static SystemStatus LastSystemStatus { get; private set; } = SystemStatus.Initializing;
    }

    /// <summary>Paths and the NNG addresses of the BLL, all on this machine.</summary>
    public static class ConfigDefine
    {
        public static string CurrentPath => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Host of the tcp addresses: IXVOTRA_HOST, else this machine's loopback.</summary>
        public static string Host => Environment.GetEnvironmentVariable("IXVOTRA_HOST") ?? "127.0.0.1";

        /// <summary>First tcp port: IXVOTRA_PORT, else 5560; the publisher takes it and requests the next.</summary>
        public static int BasePort => int.TryParse(Environment.GetEnvironmentVariable("IXVOTRA_PORT"), out int p) ? p : 5560;

        public static string SystemPubInprocURI => "inproc://IXVOTRA.SystemPub";
        public static string SystemPubIpcURI => "ipc://IXVOTRA.SystemPub";
        public static string SystemPubTcpURI => $"tcp://{Host}:{BasePort}";

        public static string ControllerRepTcpURI => $"tcp://{Host}:{BasePort + 1}";
    }

    /// <summary>What the BLL reports of itself on request.</summary>
    public class SystemInfo
    {
        public int PowerOnSeflTestProgress { get; set; }
    }
}
