/*
 * Groups pollable devices under one log and forwards each poll result to a DataSink while logging
 * is on. Only the device repository keys, label, id, sink and scheduler are serialized. After
 * loading, Devices is empty until Rebuild resolves the keys through a DeviceFactory. StartLogging
 * attaches a poll handler to every device and starts a stopwatch, StopLogging detaches the
 * handler, and a failed sink write records the error and clears IsLogging. A shared lock object
 * guards device-list and handler changes.
 */
using Cyvira.Devices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Cyvira.Logging
{
    [DataContract()]
    public class SinkedLog : ILog, IDisposable, INotifyPropertyChanged
    {

        public SinkedLog()
        {
            Id = Guid.NewGuid();
            Devices = new List<ICanBePolled>();
            DeviceKeys = new List<string>();
            ThreadMutex = new object();

        }


        [DataMember()]
        public Guid Id { get; protected set; }
        [DataMember()]
        public string Label { get; set; }

        private bool _IsLogging = default(bool);
        [DataMember()]
        public DataSink DataSink { get; set; }

        [IgnoreDataMember()]
        public bool IsLogging
        {
            get { return _IsLogging; }
            protected set
            {
                _IsLogging = value;
                OnPropertyChanged("IsLogging");
            }
        }

        [IgnoreDataMember()]
        public bool NeedsRebuild
        {
            // True when the two lists disagree. For example, just after loading with two saved
            // keys there are 0 devices against 2 keys. It stays true if the factory could not
            // resolve a key.
            get { return Devices.Count != DeviceKeys.Count; }
        }

        [DataMember()]
        public ILogScheduler LogScheduler { get; set; }

        [IgnoreDataMember()]
        public List<ICanBePolled> Devices { get; protected set; }

        [DataMember()]
        public List<string> DeviceKeys { get; protected set; }

        protected Exception _LoggingError;
        [IgnoreDataMember()]
        public Exception LoggingError
        {
            get { return _LoggingError; }
            protected set
            {
                _LoggingError = value;
                OnPropertyChanged("LoggingError");
            }
        }



        public bool AllDevicesOnline
        {
            // All returns true for an empty list, so StartLogging checks that devices exist before
            // this test.
            get { return Devices.All((d) => { return d.IsOnline; }); }
        }

        private object _ThreadMutex = new object();
        private object ThreadMutex
        {
            get
            {
                // Deserialization skips constructors and field initializers, which leaves the
                // field null, so the lock object is recreated on first use.
                if (_ThreadMutex is null)
                    _ThreadMutex = new object();
                return _ThreadMutex;
            }
            set { _ThreadMutex = value; }
        }

        private Stopwatch Stopwatch { get; set; }


        [OnDeserializing()]
        private void OnDeserializing(StreamingContext context)
        {
            // For the same reason, without this the list would be null after loading and Rebuild
            // could not add to it.
            Devices = new List<ICanBePolled>();
        }

        public void AddDevice(ICanBePolled device)
        {
            // Only the online-change handler is attached here, while poll forwarding is attached
            // by StartLogging.
            lock (ThreadMutex)
            {
                Devices.Add(device);
                DeviceKeys.Add(device.RepositoryKey);
                device.OnDeviceOnlineChanged += Device_OnDeviceOnlineChanged;
            }
        }

        public void RemoveDevice(ICanBePolled device)
        {
            lock (ThreadMutex)
            {
                Devices.Remove(device);
                DeviceKeys.Remove(device.RepositoryKey);
                device.OnDeviceOnlineChanged -= Device_OnDeviceOnlineChanged;
                device.OnPollCompleted -= Device_OnPollCompleted;
            }
        }

        public void StartLogging()
        {
            // These checks run outside the lock, before any state changes.
            if (!Devices.Any())
                throw new ArgumentNullException("Unable to log. No devices have been selected.");
            if (DataSink is null)
                throw new NullReferenceException("The data sink has not been set.");
            if (!AllDevicesOnline)
                throw new Exception("All logged devices must be online in order to start logging.");

            lock (ThreadMutex)
            {
                // Calling again while logging does nothing, so elapsed time is not reset. Removing
                // before adding keeps a single poll handler after a failed write left it attached.
                if (!IsLogging)
                {
                    Stopwatch = new Stopwatch();
                    IsLogging = true;
                    Stopwatch.Start();
                    foreach (var device in Devices)
                    {
                        device.OnPollCompleted -= Device_OnPollCompleted;
                        device.OnPollCompleted += Device_OnPollCompleted;
                    }
                }
            }
        }

        public void StopLogging()
        {
            lock (ThreadMutex)
            {
                IsLogging = false;
                // The null-conditional is needed because Stopwatch is only created by
                // StartLogging.
                Stopwatch?.Stop();
                foreach (var device in Devices)
                {
                    device.OnPollCompleted -= Device_OnPollCompleted;
                }
            }

        }

        public void ApplicationStarted()
        {
            if (LogScheduler != null)
                LogScheduler.ApplicationStarted(this);
        }

        public void LogSelected()
        {
            if (LogScheduler != null)
                LogScheduler.LogSelected(this);
        }

        public void Rebuild(DeviceFactory factory)
        {
            // Keys the factory cannot resolve are skipped, which leaves NeedsRebuild true.
            foreach (var key in DeviceKeys)
            {
                var device = (ICanBePolled)factory.GetDeviceByRepositoryKey(key);
                if (device != null)
                {
                    Devices.Add(device);
                    device.OnDeviceOnlineChanged += Device_OnDeviceOnlineChanged;
                }
            }
        }

        public void Dispose()
        {
            StopLogging();
            foreach (var device in Devices)
                device.OnDeviceOnlineChanged -= Device_OnDeviceOnlineChanged;
        }

        public SinkedLog StartManually()
        {
            // Both methods replace the scheduler and return this, so they can be chained after
            // construction.
            LogScheduler = new ManualLogScheduler();
            return this;
        }

        public SinkedLog StartWithApplication()
        {
            LogScheduler = new ApplicationLogScheduler();
            return this;
        }


        private void Device_OnPollCompleted(object sender, Cyvira.Devices.Common.Events.EventArgs<DataFrame> e)
        {
            try
            {
                // Polls arriving after StopLogging or after a failed write are ignored here.
                if (IsLogging)
                    if (DataSink != null)
                        DataSink.LogData(e.Data, DateTime.Now, Stopwatch.Elapsed.TotalMilliseconds);
            }
            catch (Exception ex)
            {
                // The error is exposed through a property change rather than rethrown to the
                // device raising the event. The poll handler stays attached, so a later
                // StartLogging resets the stopwatch and re-subscribes.
                LoggingError = ex;
                IsLogging = false;
            }
        }

        private void Device_OnDeviceOnlineChanged(object sender, Cyvira.Devices.Common.Events.EventArgs<bool> e)
        {
            // Nothing changes here; it only prompts listeners to re-read AllDevicesOnline.
            OnPropertyChanged("AllDevicesOnline");
        }

        public override string ToString()
        {
            return Label;
        }
        #region " INPC "

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
