using System;
using System.ComponentModel;
using Cyvira.Devices.Common.Events;
using Cyvira.Logging;
using Cyvira.Logging.Sinks;

namespace FlowVision.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// A log as the views show it. Relays the log's state as "IsLogging" and "IsOnline", and its
    /// LoggingError as OnError, raised on the thread that hit the error while the log still runs.
    /// </summary>
    public class LogWrapper : INotifyPropertyChanged
    {
        private ILog log;

        public LogWrapper(ILog log)
        {
            Log = log;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<EventArgs<Exception>> OnError;

        /// <summary>
        /// Set again when an edit changes the log's class (text file or sink).
        /// </summary>
        public ILog Log
        {
            get { return log; }
            set
            {
                if (log != null)
                    log.PropertyChanged -= Relay;
                log = value;
                log.PropertyChanged += Relay;
            }
        }

        public string Name => Log.Label;

        public string WorkItemIdentifier => "Log-" + Log.Id;

        public bool IsLogging => Log.IsLogging;

        public bool IsOnline => Log.AllDevicesOnline;

        public PredefinedLogType LogType
        {
            get
            {
                var sink = (Log as SinkedLog)?.DataSink;
                if (sink is AccessDataSink) return PredefinedLogType.Access;
                if (sink is MSSQLDataSink) return PredefinedLogType.MSSQL;
                if (sink is MySQLDataSink) return PredefinedLogType.MySQL;
                return (Log as TextFileLog)?.LogSplitter != null ? PredefinedLogType.MultiFileSystem : PredefinedLogType.SingleFileSystem;
            }
        }

        public void StartLogging() => Log.StartLogging();

        public void StopLogging() => Log.StopLogging();

        public void ApplicationStarted() => Log.ApplicationStarted();

        private void Relay(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ILog.LoggingError) && log.LoggingError != null)
                OnError?.Invoke(this, new EventArgs<Exception>(log.LoggingError));
            else if (e.PropertyName == nameof(ILog.IsLogging))
                Raise(nameof(IsLogging));
            else if (e.PropertyName == nameof(ILog.AllDevicesOnline))
                Raise(nameof(IsOnline));
        }

        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public override string ToString() => Name + (IsLogging ? " (logging)" : " (stopped)");
    }
}
