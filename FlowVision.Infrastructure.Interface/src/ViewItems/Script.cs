using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Cyvira.Devices;
using Cyvira.Infrastructure;
using Cyvira.Logging;
using Cyvira.Scripting;

namespace FlowVision.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// A script as the program keeps it. The log to run is kept by its id and each command's device
    /// by its key; Rebuild binds them again after loading. "IsOnline" and "CanRunCommands" are
    /// raised when a command's device goes on or off line or the commands change.
    /// </summary>
    [DataContract]
    public class Script : ItemWithNotifyPropertyChanged, IScript
    {
        private ILog logToRun;
        private bool isRunning, isOnline, canRunCommands, startedLog;

        public Script()
        {
            Commands = new ScriptCommandList();
            Loops = 1;
            WatchCommands();
        }

        [DataMember]
        public string Name { get; set; }

        public string WorkItemIdentifier => "Script-" + Name;

        [DataMember]
        public int Loops { get; set; }

        [DataMember]
        public double LoopWaitTime { get; set; }

        [DataMember]
        public Guid LogId { get; private set; }

        public ILog LogToRun
        {
            get { return logToRun; }
            set
            {
                logToRun = value;
                LogId = value?.Id ?? Guid.Empty;
            }
        }

        [DataMember]
        public ScriptCommandList Commands { get; private set; }

        public bool IsRunning
        {
            get { return isRunning; }
            set { SetField(ref isRunning, value, nameof(IsRunning)); }
        }

        /// <summary>
        /// True when every command's device is online.
        /// </summary>
        public bool IsOnline => Commands.All(c => c.IsDeviceOnline);

        public bool CanRunCommands => Commands.Count > 0 && IsOnline;

        /// <summary>
        /// Finds the log to run among the logs and each command's device among the devices.
        /// </summary>
        public void Rebuild(List<LogWrapper> logs, ObservableCollection<IDeviceExtended> devices)
        {
            if (LogId != Guid.Empty)
                logToRun = logs.FirstOrDefault(l => l.Log?.Id == LogId)?.Log;
            foreach (var command in Commands.ToList())
                command.Rebuild(this, devices);
            CommandsChanged();
        }

        /// <summary>
        /// Starts the log to run when it is not logging yet.
        /// </summary>
        public void ScriptStarting()
        {
            if (LogToRun != null && !LogToRun.IsLogging)
            {
                LogToRun.StartLogging();
                startedLog = true;
            }
        }

        public void ScriptStopping(bool stopLogging)
        {
            if (stopLogging && LogToRun != null && LogToRun.IsLogging)
                LogToRun.StopLogging();
            startedLog = false;
        }

        /// <summary>
        /// Sets the controllers' set points to zero and stops the log if this run started it.
        /// </summary>
        public void RunCanceled()
        {
            foreach (var command in Commands.ToList())
                command.RunCanceled();
            ScriptStopping(startedLog);
        }

        private void WatchCommands()
        {
            Commands.ListChanged += (s, e) => CommandsChanged();
            isOnline = IsOnline;
            canRunCommands = CanRunCommands;
        }

        private void CommandsChanged()
        {
            SetField(ref isOnline, IsOnline, nameof(IsOnline));
            SetField(ref canRunCommands, CanRunCommands, nameof(CanRunCommands));
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) => WatchCommands();

        public override string ToString() => Name + (IsOnline ? "" : " (offline)");
    }
}
