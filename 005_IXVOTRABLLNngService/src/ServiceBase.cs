namespace IXVOTRA.BLL.NngService
{
    /// <summary>An NNG service: set up, then listen; started at most once.</summary>
    public abstract class ServiceBase
    {
        private int _Started;

        /// <summary>Runs Initialize and then Listen; later calls do nothing.</summary>
        public void Start()
        {
            if (Interlocked.Exchange(ref _Started, 1) == 1) return;
            Initialize();
            Listen();
        }

        protected abstract void Initialize();

        protected abstract void Listen();
    }
}
