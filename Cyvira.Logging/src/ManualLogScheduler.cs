/*
 * Toggles logging when the user selects a log: a running log stops and an idle one starts. Startup
 * and periodic checks do nothing.
 */
namespace Cyvira.Logging
{
    public class ManualLogScheduler : ILogScheduler
    {
        public void ApplicationStarted(ILog log)
        {
        }

        public void LogSelected(ILog log)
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

        public void PeriodicCheck(ILog log)
        {
        }
    }
}
