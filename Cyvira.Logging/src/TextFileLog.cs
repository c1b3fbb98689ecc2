/*
 * Writes delimited text rows from polled devices to a log file, with a second file for FP
 * measurement updates when IsFP is set. Devices are added with their repository keys, and only the
 * keys are serialized, so Rebuild turns them back into device objects through a factory.
 * StartLogging creates the directory and a headed file, then attaches a row handler to each device
 * according to its type. Each handler appends one row under the shared lock, asks the splitter
 * whether to roll over to a new timestamped file, then runs the scheduler's periodic check. A
 * failure in a handler is stored in LoggingError and stops logging; StopLogging and Dispose detach
 * the handlers.
 */
using Cyvira.Devices;
using Cyvira.Devices.Common.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Cyvira.Logging
{
    /// <summary>
    /// The KnownType entries let the data contract serializer resolve the concrete splitter and
    /// scheduler classes stored behind the interface-typed LogSplitter and LogScheduler properties.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LogSplitterBySize))]
    [KnownType(typeof(LogSplitterByTime))]
    [KnownType(typeof(ManualLogScheduler))]
    [KnownType(typeof(ApplicationLogScheduler))]
    public class TextFileLog : ILog, IDisposable, INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Extension, LogName and LogToDirectory stay null here. PrepareLog calls
        /// Extension.StartsWith, so Extension must be set before StartLogging.
        /// </summary>
        public TextFileLog()
        {
            this.Id = Guid.NewGuid();
            this.Delimiter = ",";
            this.DeviceKeys = new List<string>();
            // Devices is not serialized, so after a round trip only DeviceKeys holds the selection
            // until Rebuild runs.
            this.Devices = new List<ICanBePolled>();
            this.Watch = new Stopwatch();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Id is serialized, so a log keeps the same Guid across save and load.
        /// </summary>
        [DataMember]
        public Guid Id { get; protected set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string Delimiter { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public string LogName { get; set; }

        [DataMember]
        public string LogToDirectory { get; set; }

        /// <summary>
        /// Every set raises PropertyChanged, even when the value does not change. The flag is not
        /// serialized, so a loaded log starts out not logging.
        /// </summary>
        [IgnoreDataMember]
        public bool IsLogging 
        {
            get { return _IsLogging; }
            protected set
            {
                _IsLogging = value;
                OnPropertyChanged(nameof(IsLogging));
            }
        }

        /// <summary>
        /// This is true whenever the object list and the key list differ in length. For example,
        /// after loading three keys Devices is empty (0 ≠ 3), and it stays true after Rebuild if a
        /// key was not found.
        /// </summary>
        [IgnoreDataMember]
        public bool NeedsRebuild => this.Devices.Count != this.DeviceKeys.Count;

        [DataMember]
        public ILogSplitter LogSplitter { get; set; }

        [DataMember]
        public ILogScheduler LogScheduler { get; set; }

        [IgnoreDataMember]
        public List<ICanBePolled> Devices { get; protected set; }

        [DataMember]
        public List<string> DeviceKeys { get; protected set; }

        /// <summary>
        /// IsFP selects the FP column layout for the main file and turns on the separate
        /// measurement file in StartLogging.
        /// </summary>
        [DataMember]
        public bool IsFP { get; set; }

        [DataMember]
        public string FPMeasLogName { get; set; }

        [DataMember]
        public string FPMeasLogToDirectory { get; set; }

        /// <summary>
        /// The row handlers set this when they catch an exception, just before they stop logging.
        /// </summary>
        [IgnoreDataMember]
        public Exception LoggingError
        {
            get { return _LoggingError; }
            protected set
            {
                _LoggingError = value;
                OnPropertyChanged(nameof(LoggingError));
            }
        }

        /// <summary>
        /// All returns true for an empty list, so this is true when no devices are selected.
        /// StartLogging checks for an empty list separately.
        /// </summary>
        public bool AllDevicesOnline => this.Devices.All(d => d.IsOnline);

        #endregion

        #region Private

        private bool _IsLogging;
        protected Exception _LoggingError;
        private object _Lock;

        /// <summary>
        /// The lock object is created on first use because the constructor does not run on data
        /// contract deserialization, and OnDeserializing does not set _Lock.
        /// </summary>
        private object Lock
        {
            get
            {
                if (_Lock == null)
                {
                    _Lock = new object();
                }

                return _Lock;
            }
        }

        /// <summary>
        /// This is not serialized. PrepareLog fills it on the first start, a later start reuses it,
        /// and each split replaces it.
        /// </summary>
        public string LogFileFullPath { get; private set; }

        public string FPMeasLogFileFullPath { get; private set; }

        /// <summary>
        /// The elapsed-milliseconds column in every row is read from this watch.
        /// </summary>
        private Stopwatch Watch { get; set; }
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The serializer skips the constructor, so the non-serialized Devices list and Watch must
        /// be recreated here. DeviceKeys comes from the data.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.Devices = new List<ICanBePolled>();
            this.Watch = new Stopwatch();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The two lists grow in parallel. Only the online-change handler is attached here; poll
        /// handlers are attached in StartLogging, so a device added during logging writes no rows
        /// until logging is started again.
        /// </summary>
        public void AddDevice(ICanBePolled device)
        {
            lock (Lock)
            {
                this.Devices.Add(device);
                this.DeviceKeys.Add(device.RepositoryKey);

                device.OnDeviceOnlineChanged += Device_OnDeviceOnlineChanged;
            }
        }

        /// <summary>
        /// Each Remove takes out only the first match, so a device added twice stays once in each
        /// list.
        /// </summary>
        public void RemoveDevice(ICanBePolled device)
        {
            lock (Lock)
            {
                this.Devices.Remove(device);
                this.DeviceKeys.Remove(device.RepositoryKey);

                device.OnDeviceOnlineChanged -= Device_OnDeviceOnlineChanged;
                // A device removed while logging writes no more rows.
                device.OnPollCompleted -= DeviceOnPollCompleted;
                device.FPPollCompleted -= DeviceFPPollCompleted;
                // Only Device instances expose FPMeasurementUpdated, so the cast is guarded by the
                // type test.
                if (device is Cyvira.Devices.Device)
                    ((Device)device).FPMeasurementUpdated -= DeviceFPMeasurementUpdated;
            }
        }

        /// <summary>
        /// Both checks run before the lock is taken. An empty selection throws
        /// ArgumentNullException, and any offline device throws a plain Exception.
        /// </summary>
        public void StartLogging()
        {
            if (!this.Devices.Any())
            {
                throw new ArgumentNullException(@"No devices have been selected for logging or all selected devices are offline.");
            }
            if (!this.AllDevicesOnline)
            {
                throw new Exception(@"All logged devices must be online in order to start logging.");
            }

            lock (Lock)
            {
                //We only want to do this if we are currently NOT logging. This prevents an invalid double start
                if (!this.IsLogging)
                {
                    // The setter and getter lambdas let one PrepareLog fill either the main path
                    // or the measurement path property.
                    PrepareLog(this.LogToDirectory
                        , this.LogName
                        , (string value) => { this.LogFileFullPath = value; }
                        , () => { return this.LogFileFullPath; }
                    );

                    if (this.IsFP)
                    {
                        PrepareLog(this.FPMeasLogToDirectory
                            , this.FPMeasLogName
                            , (string value) => { this.FPMeasLogFileFullPath = value; }
                            , () => { return this.FPMeasLogFileFullPath; }
                            , true
                        );
                    }

                    // The flag is set before the handlers are attached, so an event raised at once
                    // is written rather than dropped.
                    this.IsLogging = true;
                    this.Watch.Restart();

                    foreach (var device in this.Devices)
                    {
                        // Device instances with IsFP get the FP poll handler, and every other
                        // device gets the plain frame handler. Removing before adding keeps a
                        // handler from being attached twice when it is already present.
                        if (device is Cyvira.Devices.Device && ((Device)device).IsFP)
                        {
                            device.FPPollCompleted -= DeviceFPPollCompleted;
                            device.FPPollCompleted += DeviceFPPollCompleted;

                            // Measurements are logged only by a log in the FP layout, which has
                            // the measurement file.
                            if (this.IsFP)
                            {
                                ((Device)device).FPMeasurementUpdated -= DeviceFPMeasurementUpdated;
                                ((Device)device).FPMeasurementUpdated += DeviceFPMeasurementUpdated;
                            }
                        }
                        else
                        { 
                            device.OnPollCompleted -= DeviceOnPollCompleted;
                            device.OnPollCompleted += DeviceOnPollCompleted;
                        }
                    }

                    // The splitter is told logging has begun. SplitFile sends the same
                    // notification after each split.
                    this.LogSplitter?.StartedLogging();
                }
            }
        }

        /// <summary>
        /// The path is built only when it is empty, so stopping and starting again appends to the
        /// same file without a second header. The name is the cleaned name followed directly by a
        /// yy-MM-dd_HH-mm-ss timestamp, then the extension. An Extension of "csv" or ".csv" both
        /// give ".csv".
        /// </summary>
        private void PrepareLog(string directory, string name, Action<string> fullPathSetter, Func<string> fullPathGetter, bool fpMeasurement = false)
        {
            //Create the directory if it doesn't already exist
            try { Directory.CreateDirectory(directory); }
            catch (Exception ex) { throw new Exception("Failed to create directory: " + directory, ex); }

            //Use the file name and type if the value is currently null, which happens when new incarnation
            if (string.IsNullOrEmpty(fullPathGetter()))
            {
                fullPathSetter(Path.Combine(directory, CleanFileName(name))
                    + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss")
                    + (this.Extension.StartsWith(".") ? "" : ".")
                    + this.Extension);
            }

            //See if the file already exists so we don't write the header
            var exists = File.Exists(fullPathGetter());

            //Create the file if it didn't already exist
            try
            {
                // The header is written only when the file does not exist, which keeps rows from
                // being split by a header on restart.
                if (!exists)
                {
                    File.WriteAllText(fullPathGetter(), fpMeasurement ? GetFPMeasurementHeader() : GetHeader());
                }
            }
            catch (Exception ex) { throw new Exception("Failed to create file and write header: " + fullPathGetter(), ex); }
        }

        /// <summary>
        /// The column order must match the row writers: 11 columns for DeviceOnPollCompleted and,
        /// in the FP layout, 12 columns for DeviceFPPollCompleted. The layout follows this log's
        /// IsFP flag, not the type of each device.
        /// </summary>
        private string GetHeader()
        {
            if (!this.IsFP)
            {
                return string.Join(this.Delimiter,
                        //Device
                        "Device"
                        //Pressure
                        , "Pressure"
                        //Temperature
                        , "Temperature"
                        //Volumetric flow
                        , "Volumetric Flow"
                        //Mass flow
                        , "Mass Flow"
                        //Set point
                        , "Set Point"
                        //Total
                        , "Total"
                        //Gas
                        , "Gas"
                        //Date
                        , "Date"
                        //Time
                        , "Time"
                        //Elapsed milliseconds
                        , "Elaps. Mill."
                    )
                    + Environment.NewLine;
            }

            return string.Join(this.Delimiter,
                        //Device
                        "Device"
                        //Absolute Pressure
                        , "Absolute Pressure"
                        //Gauge Pressure
                        , "Gauge Pressure"
                        //Barometric Pressure
                        , "Barometric Pressure"
                        //Temperature
                        , "Temperature"
                        //Temperature Source
                        , "Temperature Source"
                        //Volumetric flow
                        , "Volumetric Flow"
                        //Mass flow
                        , "Mass Flow"
                        //Relative Humidity
                        , "Relative Humidity"
                        //Date
                        , "Date"
                        //Time
                        , "Time"
                        //Elapsed milliseconds
                        , "Elaps. Mill."
                    )
                    + Environment.NewLine;
        }

        /// <summary>
        /// These 15 columns match the field order written by DeviceFPMeasurementUpdated.
        /// </summary>
        private string GetFPMeasurementHeader()
        {
            return string.Join(this.Delimiter,
                        //Device
                        "Device"
                        //Measurement ID
                        , "Measurement ID"
                        //Time Remaining
                        , "Time Remaining"
                        //Measurement Status
                        , "Measurement Status"
                        //Absolute Pressure
                        , "Absolute Pressure"
                        //Gauge Pressure
                        , "Gauge Pressure"
                        //Barometric Pressure
                        , "Barometric Pressure"
                        //Temperature
                        , "Temperature"
                        //Temperature Source
                        , "Temperature Source"
                        //Volumetric flow
                        , "Volumetric Flow"
                        //Mass flow
                        , "Mass Flow"
                        //Relative Humidity
                        , "Relative Humidity"
                        //Date
                        , "Date"
                        //Time
                        , "Time"
                        //Elapsed milliseconds
                        , "Elaps. Mill."
                    )
                    + Environment.NewLine;
        }

        /// <summary>
        /// IsLogging is not checked first, so each call clears the flag, stops the watch, detaches
        /// the handlers and notifies the splitter. The file paths are kept, so the next start
        /// appends to the same files.
        /// </summary>
        public void StopLogging()
        {
            lock (Lock)
            {
                this.IsLogging = false;
                this.Watch.Stop();
                foreach (var device in this.Devices)
                {
                    if (device is Cyvira.Devices.Device && ((Device)device).IsFP)
                    {
                        device.FPPollCompleted -= this.DeviceFPPollCompleted;
                        ((Device)device).FPMeasurementUpdated -= this.DeviceFPMeasurementUpdated;
                    }
                    else
                    {
                        device.OnPollCompleted -= this.DeviceOnPollCompleted;
                    }
                }
                this.LogSplitter?.StoppedLogging();
            }
        }

        /// <summary>
        /// Both hooks pass this log to the scheduler and do nothing when no scheduler is set.
        /// </summary>
        public void ApplicationStarted()
        {
           this.LogScheduler?.ApplicationStarted(this);
        }

        public void LogSelected()
        {
            this.LogScheduler?.LogSelected(this);
        }

        /// <summary>
        /// Each resolved device is added to whatever Devices already holds, so this expects an
        /// empty list, as after deserialization. A key the factory cannot resolve is skipped, and
        /// NeedsRebuild then stays true.
        /// </summary>
        public void Rebuild(DeviceFactory factory)
        {
            foreach (var deviceKey in this.DeviceKeys)
            {
                var device = (ICanBePolled)factory.GetDeviceByRepositoryKey(deviceKey);
                if (device != null)
                {
                    this.Devices.Add(device);

                    device.OnDeviceOnlineChanged += Device_OnDeviceOnlineChanged;
                }
            }
        }

        /// <summary>
        /// The fluent setters replace any existing splitter or scheduler and return this, so calls
        /// can be chained.
        /// </summary>
        public TextFileLog SplitBySize(int maxFileSizeInKb)
        {
            this.LogSplitter = new LogSplitterBySize(maxFileSizeInKb);
            return this;
        }

        public TextFileLog SplitByTime(double maxFileAgeInMinutes)
        {
            this.LogSplitter = new LogSplitterByTime(maxFileAgeInMinutes);
            return this;
        }

        public TextFileLog StartManually()
        {
            this.LogScheduler = new ManualLogScheduler();
            return this;
        }

        public TextFileLog StartWithApplication()
        {
            this.LogScheduler = new ApplicationLogScheduler();
            return this;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A null reading passes a null through ?. and concatenates as an empty string. For
        /// example, a null Pressure gives ",," and keeps all 11 columns in place.
        /// </summary>
        private void DeviceOnPollCompleted(object sender, EventArgs<DataFrame> e)
        {
            try
            {
                lock (Lock)
                {
                    if (this.IsLogging)
                    {
                        string data = e.Data.Identifier + this.Delimiter;
                        data += e.Data.Pressure?.GetFormattedReading(CultureInfo.InvariantCulture) + this.Delimiter;
                        data += e.Data.Temperature?.GetFormattedReading(CultureInfo.InvariantCulture) + this.Delimiter;
                        data += e.Data.VolumetricFlow?.GetFormattedReading(CultureInfo.InvariantCulture) + this.Delimiter;
                        data += e.Data.MassFlow?.GetFormattedReading(CultureInfo.InvariantCulture) + this.Delimiter;
                        data += e.Data.SetPoint?.GetFormattedReading(CultureInfo.InvariantCulture) + this.Delimiter;
                        data += e.Data.Total?.GetFormattedReading(CultureInfo.InvariantCulture) + this.Delimiter;
                        data += (e.Data.Gas != null ? e.Data.Gas : "") + this.Delimiter;
                        // The "d" short date follows the current culture, and the elapsed
                        // milliseconds count from the Watch restart in StartLogging. Numbers use
                        // the invariant culture, so a decimal comma cannot add columns.
                        data += DateTime.Now.ToString("d") + this.Delimiter;
                        // The time uses a 24-hour clock with milliseconds.
                        data += DateTime.Now.ToString("HH:mm:ss.fff") + this.Delimiter;
                        data += this.Watch.Elapsed.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                        data += Environment.NewLine;

                        // AppendAllText opens and closes the file for each row, so a path changed
                        // by a split takes effect on the next row.
                        File.AppendAllText(this.LogFileFullPath, data);
                    }

                    //Perform a split, if needed
                    if (this.IsLogging
                        && this.LogSplitter != null
                        && this.LogSplitter.RequiresSplit((int)new FileInfo(this.LogFileFullPath).Length)
                    )
                    {
                        // The split check uses the file length in bytes after this row was
                        // appended, cast to int. Re-checking IsLogging skips the check if logging
                        // stopped.
                        this.SplitFile(false);
                    }

                    // This runs after every event while still holding the lock. A C# lock can be
                    // re-entered on the same thread, so a call back into this log from here does
                    // not block.
                    this.LogScheduler?.PeriodicCheck(this);
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the device raising the event never sees it.
                // Setting LoggingError raises PropertyChanged before StopLogging detaches the
                // handlers.
                LoggingError = ex;
                StopLogging();
            }
        }

        /// <summary>
        /// FP rows go to the main file, as plain rows do. Values are formatted with the invariant
        /// culture without null checks, and TempSource is written as it is.
        /// </summary>
        private void DeviceFPPollCompleted(FPDataFrame frame)
        {
            try
            {
                lock (Lock)
                {
                    if (this.IsLogging)
                    {
                        string data = frame.UnitID + this.Delimiter;
                        //Absolute Pressure
                        data += frame.AbsolutePressure.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Gauge Pressure
                        data += frame.GaugePressure.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Baro Pressure
                        data += frame.BaroPressure.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Temperature
                        data += frame.Temperature.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Temperature Source
                        data += frame.TempSource + this.Delimiter;
                        //VolumetricFlow
                        data += frame.VolumetricFlow.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Mass Flow
                        data += frame.MassFlow.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Relative Humidity
                        data += frame.RelativeHumidity.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Date
                        data += DateTime.Now.ToString("d") + this.Delimiter;
                        //Time
                        data += DateTime.Now.ToString("HH:mm:ss.fff") + this.Delimiter;
                        //Elapsed milliseconds
                        data += this.Watch.Elapsed.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                        data += Environment.NewLine;

                        File.AppendAllText(this.LogFileFullPath, data);
                    }

                    //Perform a split, if needed
                    if (this.IsLogging
                        && this.LogSplitter != null
                        && this.LogSplitter.RequiresSplit((int)new FileInfo(this.LogFileFullPath).Length)
                    )
                    {
                        this.SplitFile(false);
                    }

                    this.LogScheduler?.PeriodicCheck(this);
                }
            }
            catch (Exception ex)
            {
                LoggingError = ex;
                StopLogging();
            }
        }

        /// <summary>
        /// Measurement rows go to the separate measurement file. This handler is attached only when
        /// IsFP is set, which is also when PrepareLog creates that file.
        /// </summary>
        private void DeviceFPMeasurementUpdated(FPDataFrame frame)
        {
            try
            {
                lock (Lock)
                {
                    if (this.IsLogging)
                    {
                        string data = frame.UnitID + this.Delimiter;
                        //Measurement ID
                        data += frame.MeasurementID + this.Delimiter;
                        //Time Remaining
                        data += frame.TimeRemaining + this.Delimiter;
                        //Measurement status
                        data += frame.Status + this.Delimiter;
                        //Absolute Pressure
                        data += frame.AbsolutePressure.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Gauge Pressure
                        data += frame.GaugePressure.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Baro Pressure
                        data += frame.BaroPressure.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Temperature
                        data += frame.Temperature.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Temperature Source
                        data += frame.TempSource + this.Delimiter;
                        //VolumetricFlow
                        data += frame.VolumetricFlow.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Mass Flow
                        data += frame.MassFlow.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Relative Humidity
                        data += frame.RelativeHumidity.ToString(CultureInfo.InvariantCulture) + this.Delimiter;
                        //Date
                        data += DateTime.Now.ToString("d") + this.Delimiter;
                        //Time
                        data += DateTime.Now.ToString("HH:mm:ss.fff") + this.Delimiter;
                        //Elapsed milliseconds
                        data += this.Watch.Elapsed.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                        data += Environment.NewLine;

                        File.AppendAllText(this.FPMeasLogFileFullPath, data);
                    }

                    //Perform a split, if needed
                    if (this.IsLogging
                        && this.LogSplitter != null
                        && this.LogSplitter.RequiresSplit((int)new FileInfo(this.FPMeasLogFileFullPath).Length)
                    )
                    {
                        // Passing true rolls over the measurement file only. The main file keeps
                        // its current path.
                        this.SplitFile(true);
                    }

                    this.LogScheduler?.PeriodicCheck(this);
                }
            }
            catch (Exception ex)
            {
                LoggingError = ex;
                StopLogging();
            }
        }

        /// <summary>
        /// The measurement file is split only when IsFP is also set; otherwise the main file is
        /// split. One splitter serves both files, and StartedLogging is called after a split of
        /// either.
        /// </summary>
        public void SplitFile(bool splitMeasurementFile)
        {
            lock (Lock)
            {
                if (this.IsFP && splitMeasurementFile)
                {
                    PrepareSplitFile(this.FPMeasLogToDirectory
                        , this.FPMeasLogName
                        , (string value) => { this.FPMeasLogFileFullPath = value; }
                        , () => { return this.FPMeasLogFileFullPath; }
                        , true
                    );
                }
                else
                {
                    PrepareSplitFile(this.LogToDirectory
                        , this.LogName
                        , (string value) => { this.LogFileFullPath = value; }
                        , () => { return this.LogFileFullPath; }
                    );
                }

                this.LogSplitter?.StartedLogging();
            }
        }

        /// <summary>
        /// Builds a fresh timestamped path. File.Create would truncate a file that has the same
        /// name, so a second split within the same second keeps writing to the current file.
        /// </summary>
        private void PrepareSplitFile(string directory, string name, Action<string> fullPathSetter, Func<string> fullPathGetter, bool fpMeasurement = false)
        {
            // The name is built in the same format as in PrepareLog, so split files sort by their
            // timestamp.
            var fullPath = Path.Combine(directory, CleanFileName(name))
                    + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss")
                    + (this.Extension.StartsWith(".") ? "" : ".")
                    + this.Extension;
            // Returning here still lets SplitFile call StartedLogging, so the splitter is notified
            // even though the file did not change.
            if (fullPath == fullPathGetter())
                return;
            fullPathSetter(fullPath);

            // Create is closed at once to release the handle before WriteAllText reopens the path
            // to write the header.
            try { File.Create(fullPathGetter()).Close(); }
            catch (Exception ex) { throw new Exception("Failed to create file: " + fullPathGetter(), ex); }

            File.WriteAllText(fullPathGetter(), fpMeasurement ? GetFPMeasurementHeader() : GetHeader());
        }

        /// <summary>
        /// The sender and the new state are ignored. Any change makes listeners read
        /// AllDevicesOnline again.
        /// </summary>
        private void Device_OnDeviceOnlineChanged(object sender, EventArgs<bool> e)
        {
            OnPropertyChanged(nameof(this.AllDevicesOnline));
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Logging stops first, which detaches the poll handlers, and then the online handlers are
        /// removed. The Devices list itself is left unchanged.
        /// </summary>
        public void Dispose()
        {
            StopLogging();
            foreach (var device in this.Devices)
                device.OnDeviceOnlineChanged -= Device_OnDeviceOnlineChanged;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The name is split on every invalid file-name character, empty pieces are dropped, the
        /// rest are joined with underscores, and trailing dots are trimmed. For example, "Run//1."
        /// becomes "Run_1".
        /// </summary>
        private string CleanFileName(string fileName)
        {
            return string.Join("_", fileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries))
                .TrimEnd('.');
        }

        /// <summary>
        /// Label is returned as it is, so this gives null when no label was set.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
        #endregion
    }
}
