using IXVOTRA.Common;
using IXVOTRA.NngClient.Model;
using Xmas12.Message.NNG.Protocols;

namespace IXVOTRA.NngClient.API
{
    /// <summary>The request names that the BLL's request end answers.</summary>
    public static class RequestTopic
    {
        public const string SetMeasure = "SetMeasure";
        public const string EntryProcessDiagnostic = "EntryProcessDiagnostic";
        public const string SetProcessDiagnosticItem = "SetProcessDiagnosticItem";
        public const string ExitProcessDiagnostic = "ExitProcessDiagnostic";
        public const string GetNngProcessDiagnosticMessages = "GetNngProcessDiagnosticMessages";
        public const string SetLanguage = "SetLanguage";
        public const string GetSystemInfo = "GetSystemInfo";
    }

    /// <summary>The UI's link to the BLL: one subscriber on its publisher, one requester on its request end.</summary>
    internal static class NngLink
    {
        private static Sub s_Sub;
        private static Req s_Req;
        private static readonly object s_Lock = new object();

        internal static event Action<string, string> Message;

        internal static void EnsureSubscribed()
        {
            lock (s_Lock)
            {
                if (s_Sub != null) return;
                s_Sub = new Sub();
                s_Sub.OnMessage += (topic, json) => Message?.Invoke(topic, json);
                s_Sub.Subscribe("");
                s_Sub.SubDial(ConfigDefine.SystemPubTcpURI);
            }
        }

        internal static string Request(string topic, object model)
        {
            lock (s_Lock)
            {
                if (s_Req == null) { s_Req = new Req(); s_Req.ReqDial(ConfigDefine.ControllerRepTcpURI); }
            }
            return s_Req.Request(topic, model);
        }
    }

    /// <summary>Controller commands and live data.</summary>
    public static class ControllerAPI
    {
        private static event Action<LiveData> s_LiveDataReceived;

        /// <summary>Raised on a background thread for each live frame that the BLL publishes.</summary>
        public static event Action<LiveData> LiveDataReceived
        {
            add { NngLink.EnsureSubscribed(); s_LiveDataReceived += value; }
            remove { s_LiveDataReceived -= value; }
        }

        static ControllerAPI()
        {
            NngLink.Message += (topic, json) =>
            {
                if (topic == "LivePubControllerLiveData") s_LiveDataReceived?.Invoke(Sub.Deserialize<LiveData>(json));
            };
        }

        public static void SetMeasure() => NngLink.Request(RequestTopic.SetMeasure, null);

        public static void EntryProcessDiagnostic() => NngLink.Request(RequestTopic.EntryProcessDiagnostic, null);

        public static void SetProcessDiagnosticItem(byte item) => NngLink.Request(RequestTopic.SetProcessDiagnosticItem, item);

        public static void ExitProcessDiagnostic() => NngLink.Request(RequestTopic.ExitProcessDiagnostic, null);

        /// <summary>The message of the given process diagnostic; an empty one when the BLL does not answer.</summary>
        public static ProcessDiagnosticMessage GetNngProcessDiagnosticMessages(byte item)
        {
            string json = NngLink.Request(RequestTopic.GetNngProcessDiagnosticMessages, item);
            return (json == null ? null : Sub.Deserialize<ProcessDiagnosticMessage>(json)) ?? new ProcessDiagnosticMessage { DiagnosticMessage = string.Empty };
        }
    }

    /// <summary>System settings and UI events of the BLL.</summary>
    public static class SystemAPI
    {
        private static event Action s_StartOrStop;

        /// <summary>Raised when the BLL publishes DiagStopOrStartSampleDisplayUI.</summary>
        public static event Action ProcessDiagnosticUIStartOrStopEvent
        {
            add { NngLink.EnsureSubscribed(); s_StartOrStop += value; }
            remove { s_StartOrStop -= value; }
        }

        static SystemAPI()
        {
            NngLink.Message += (topic, json) =>
            {
                if (topic == "DiagStopOrStartSampleDisplayUI") s_StartOrStop?.Invoke();
            };
        }

        /// <summary>Asks the BLL to publish the new language to every UI.</summary>
        public static void SetLanguage(string language, bool isCustom) =>
            NngLink.Request(RequestTopic.SetLanguage, new { Language = language, IsCustom = isCustom });
    }
}
