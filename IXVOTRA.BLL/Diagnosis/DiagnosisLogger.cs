using IXVOTRA.Common;
using IXVOTRA.Common.Enum;
using Xmas12.Log;

namespace IXVOTRA.BLL.Diagnosis.Logs
{
    /// <summary>Appends diagnosis entries, one line each, to a file under logs/ beside the exe; write errors are logged.</summary>
    public class DiagnosisLogger
    {
        private readonly object _Lock = new object();

        /// <summary>A relative path is taken under logs/ beside the exe.</summary>
        public DiagnosisLogger(string filePath = "diagnosis.log")
        {
            FilePath = Path.IsPathRooted(filePath) ? filePath : Path.Combine(ConfigDefine.CurrentPath, "logs", filePath);
        }

        public string FilePath { get; }

        public void Log(DiagnosisLogItem item)
        {
            if (item == null) return;
            try
            {
                lock (_Lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.AppendAllText(FilePath, item + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    /// <summary>One diagnosis entry: what happened, why, and what to do.</summary>
    public class DiagnosisLogItem
    {
        public DiagnosisLogItem(DateTime time, int code, TriggerType trigger, string message, string causes, string solution, IEnumerable<string> extra = null)
        {
            Time = time; Code = code; Trigger = trigger; Message = message; Causes = causes; Solution = solution;
            Extra = extra?.ToList() ?? new List<string>();
        }

        public DateTime Time { get; }
        public int Code { get; }
        public TriggerType Trigger { get; }
        public string Message { get; }
        public string Causes { get; }
        public string Solution { get; }
        public IList<string> Extra { get; }

        /// <summary>The log line: tab-separated fields, extras joined by ';'.</summary>
        public override string ToString() =>
            string.Join("\t", Time.ToString("yyyy-MM-dd HH:mm:ss.fff"), Code, Trigger, Message, Causes, Solution, string.Join(";", Extra));
    }
}
