using System.Collections.Concurrent;
using IXVOTRA.Diagnosis.DB;
using Xmas12.Diagnosis;

namespace IXVOTRA.BLL.Diagnosis
{
    /// <summary>The exceptions that are active now.</summary>
    public static class LiveDiagnosis
    {
        public static ExceptionManager ExceptionMgr { get; } = new ExceptionManager();
    }

    /// <summary>Active exceptions by error code; safe to use from any thread.</summary>
    public class ExceptionManager
    {
        private readonly ConcurrentDictionary<int, ExceptionItem> _Items = new ConcurrentDictionary<int, ExceptionItem>();

        public IDictionary<int, ExceptionItem> ExceptionDictionary => _Items;

        /// <summary>Adds the exception, or replaces the entry of the same code.</summary>
        public void Raise(int errorCode, ExceptionLevel level, ExceptionLogLevel logLevel, params string[] prms)
        {
            _Items[errorCode] = new ExceptionItem
            {
                ErrorCode = errorCode, ExceptionLevel = level, Loglevel = logLevel,
                Params = prms ?? new string[0], ExceptionDateTime = DateTime.Now
            };
        }

        /// <summary>False when the code was not active.</summary>
        public bool Clear(int errorCode) => _Items.TryRemove(errorCode, out _);
    }

    /// <summary>One active exception.</summary>
    public class ExceptionItem
    {
        public int ErrorCode { get; set; }
        public ExceptionLevel ExceptionLevel { get; set; }
        public ExceptionLogLevel Loglevel { get; set; }
        public IEnumerable<string> Params { get; set; }
        public DateTime ExceptionDateTime { get; set; }
    }
}
