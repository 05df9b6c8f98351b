/*
 * Base for service logic: Start and Stop forward to the abstract OnStart and OnStop that
 * subclasses implement.
 */
namespace ObmeLia.WindowsServices
{
    public abstract class HostedServiceAdapter
    {
        protected string ServiceName { set; get; }

        protected abstract void OnStart(string[] args);
        protected abstract void OnStop();

        public void Start(string[] args)
        {
            OnStart(args);
        }

        public void Stop()
        {
            OnStop();
        }
    }
}
