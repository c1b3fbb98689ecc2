/*
 * Declares hooks a scheduler receives at startup, selection and periodic checks.
 */
namespace Cyvira.Logging
{
    public interface ILogScheduler
    {
        void ApplicationStarted(ILog log);

        void LogSelected(ILog log);

        void PeriodicCheck(ILog log);

    }
}
