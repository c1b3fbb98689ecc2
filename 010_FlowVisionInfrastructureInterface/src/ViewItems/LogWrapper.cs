using Cyvira.Logging;

namespace FlowVision.Infrastructure.Interface.ViewItems
{
    public class LogWrapper
    {
        public LogWrapper(ILog log)
        {
            Log = log;
        }

        public ILog Log { get; }

        public string Name => Log.Label;
    }
}
