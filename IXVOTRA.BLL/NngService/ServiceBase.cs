namespace IXVOTRA.BLL.NngService
{
    /// <summary>An NNG service: set up, then listen.</summary>
    public abstract class ServiceBase
    {
        /// <summary>Runs Initialize and then Listen.</summary>
        public void Start()
        {
            Initialize();
            Listen();
        }

        protected abstract void Initialize();

        protected abstract void Listen();
    }
}
