/*
 * Serves the UI's requests over NNG. Start listens on the tcp request address with Handle as the
 * handler. Handle maps each request topic onto a call on the shared controller or system state and
 * returns a JSON reply. Failures are also answered with JSON, so a failed request still gets a
 * reply.
 */
using IXVOTRA.Common;
using IXVOTRA.NngClient.API;
using IXVOTRA.NngClient.Model;
using IXVOTRA.NngComm.BusinessModel.SysData;
using IXVOTRA.NngComm.Control;
using Newtonsoft.Json;
using Xmas12.Log;
using Xmas12.Message.NNG.Protocols;

namespace IXVOTRA.BLL.NngService
{
    /// <summary>The request end of the BLL: carries out the UI's requests on the controller.</summary>
    public static class RepMgr
    {
        /// <summary>
        /// Starts with the defaults of NngRS232Info. GetRS232 hands out this one instance, so a
        /// change made through it is seen by every caller.
        /// </summary>
        private static readonly NngRS232Info s_RS232 = new NngRS232Info();
        private static Rep s_Rep;

        /// <summary>The current RS232 settings.</summary>
        public static NngRS232Info GetRS232() => s_RS232;

        /// <summary>Listens on the tcp request address.</summary>
        internal static void Start()
        {
            s_Rep = new Rep();
            s_Rep.RepListen(ConfigDefine.ControllerRepTcpURI, Handle);
        }

        /// <summary>Answers one request (a RequestTopic) with JSON: the result model, or {"Result":true|false}.</summary>
        internal static string Handle(string topic, string json)
        {
            try
            {
                // Commands that have no result of their own keep this reply, so SetMeasure, for
                // example, answers {"Result":true}.
                object reply = new { Result = true };
                switch (topic)
                {
                    case RequestTopic.SetMeasure:
                        ServiceManager.Controller.SetMeasure();
                        break;
                    case RequestTopic.EntryProcessDiagnostic:
                        ServiceManager.Controller.EntryProcessDiagnostic();
                        break;
                    case RequestTopic.SetProcessDiagnosticItem:
                        // The body is a bare JSON number, e.g. "3" selects the process diagnostic
                        // whose byte code is 3.
                        reply = new { Result = ServiceManager.Controller.StartProcessDiagnostic(JsonConvert.DeserializeObject<byte>(json)) };
                        break;
                    case RequestTopic.ExitProcessDiagnostic:
                        ServiceManager.Controller.ExitProcessDiagnostic();
                        break;
                    case RequestTopic.GetNngProcessDiagnosticMessages:
                        reply = new ProcessDiagnosticMessage { DiagnosticMessage = ServiceManager.Controller.GetProcessDiagnosticMessage(JsonConvert.DeserializeObject<byte>(json)) };
                        break;
                    case RequestTopic.SetLanguage:
                        var language = JsonConvert.DeserializeObject<NngLanguage>(json);
                        // A null body gives a null language with IsCustom false instead of
                        // failing.
                        SystemPubService.SetLanguage(new NngLanguage { Language = language?.Language, IsCustom = language?.IsCustom ?? false });
                        break;
                    case RequestTopic.GetSystemInfo:
                        // If InitializeConfig has not yet set the callback, or the callback
                        // returns null, an empty SystemInfo is sent.
                        reply = ServiceManager.GetSystemInfo?.Invoke() ?? new SystemInfo();
                        break;
                    default:
                        reply = new { Result = false, Error = "Unknown request: " + topic };
                        break;
                }
                return JsonConvert.SerializeObject(reply);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                // A missing controller, bad JSON or a failing command ends up here and is answered
                // with Result false and the exception message.
                return JsonConvert.SerializeObject(new { Result = false, Error = ex.Message });
            }
        }
    }
}
