namespace Cyvira.Logging
{
    public class ApplicationLogScheduler : ILogScheduler
    {
        /// <summary>
        /// Starts logging once at startup: an idle log is started, and one already running keeps
        /// running.
        /// </summary>
        public void ApplicationStarted(ILog log)
        {
            if (!log.IsLogging)
            {
                log.StartLogging();
            }
        }

        public void LogSelected(ILog log)
        {
        }

        public void PeriodicCheck(ILog log)
        {
        }
    }
}
