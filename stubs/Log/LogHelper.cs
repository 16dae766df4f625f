// Stand-in for the outside library's logging helper (Xmas12.Log): hands on to NLog.
using NLog;
using NLog.Config;

namespace Xmas12.Log
{
    public static class LogHelper
    {
        private static readonly Logger s_Logger = LogManager.GetLogger("Xmas12");

        /// <summary>Loads an NLog XML configuration file; throws when it cannot be read.</summary>
        public static void CreateConfigFileLogger(string path)
        {
            string full = Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            LogManager.Configuration = new XmlLoggingConfiguration(full);
        }

        public static void Info(string format, params object[] args) => s_Logger.Info(format, args);

        public static void Error(string message) => s_Logger.Error(message);

        public static void Error(Exception exception) => s_Logger.Error(exception);
    }
}
