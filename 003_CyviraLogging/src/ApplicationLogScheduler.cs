namespace Cyvira.Logging
{
    public class ApplicationLogScheduler : ILogScheduler
    {
        /// <summary>
        /// Toggles logging once at startup: a log already running is stopped, and an idle one is
        /// started.
        /// </summary>
        public void ApplicationStarted(ILog log)
        {
            if (log.IsLogging)
            {
                log.StopLogging();
            }
            else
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
