/*
 * Loads the presenter's log, or defaults when there is none, into the form, and on Save writes the
 * form back into a log object that the presenter stores. The type combo decides which fields
 * count: the two text types fill a TextFileLog from the text group, and the three database types
 * fill a SinkedLog with the sink edited in the grid. Sinks are kept per type for the form's life,
 * so switching the combo back and forth keeps each sink's edits. The presenter must be set before
 * OnLoad, which calls GetLog, GetDeviceList and OnViewReady in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Cyvira.Logging;
using Cyvira.Logging.Sinks;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace FlowVision.DataLoggingModule
{
    /// <summary>
    /// Edits a new log, or the log the work item names; the sinks are edited in a property grid.
    /// Save writes the settings into the log (the same object while its class stays the same) and
    /// hands its wrapper to SaveLog.
    /// </summary>
    [SmartPart]
    public partial class NewDataLogView : UserControl, INewDataLogView, ISmartPartInfoProvider
    {
        /// <summary>
        /// OnLoad adds these to the combo in this order and uses a log type's value as the combo
        /// index, so the entries must follow the enum's order with none skipped.
        /// </summary>
        private static readonly Dictionary<PredefinedLogType, string> TypeNames = new Dictionary<PredefinedLogType, string>
        {
            { PredefinedLogType.SingleFileSystem, "Text file" },
            { PredefinedLogType.MultiFileSystem, "Text files, split by size or time" },
            { PredefinedLogType.Access, "Microsoft Access database" },
            { PredefinedLogType.MSSQL, "Microsoft SQL Server database" },
            { PredefinedLogType.MySQL, "MySQL database" }
        };

        /// <summary>
        /// One sink per database type, filled from the loaded log or from a type's Default on first
        /// use; entries are never dropped while the form lives.
        /// </summary>
        private readonly Dictionary<PredefinedLogType, DataSink> sinks = new Dictionary<PredefinedLogType, DataSink>();
        private NewDataLogViewPresenter _presenter;
        private LogWrapper _log;

        public NewDataLogView()
        {
            InitializeComponent();
            // Wired before OnLoad adds the items, so setting SelectedIndex there runs ShowType and
            // shows the right group.
            typeCombo.SelectedIndexChanged += (s, e) => ShowType();
            testButton.Click += (s, e) => TestConnection();
            createTableButton.Click += (s, e) => CreateTable();
            saveButton.Click += (s, e) => Save();
            fpBox.CheckedChanged += (s, e) => fpFileBox.Enabled = fpBox.Checked;
        }

        [CreateNew]
        public NewDataLogViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType) => _presenter.GetSmartPartInfo(smartPartInfoType);

        private PredefinedLogType SelectedType => ((TypeCombo)typeCombo.SelectedItem).LogType;

        private DataSink Sink => SinkFor(SelectedType);

        protected override void OnLoad(EventArgs e)
        {
            _log = _presenter.GetLog();
            var log = _log?.Log;
            var text = log as TextFileLog;
            var sinked = log as SinkedLog;
            if (sinked?.DataSink != null)
            {
                // The grid edits a copy, so closing the editor without Save leaves the log as it was.
                var serializer = new DataContractSerializer(typeof(DataSink));
                using (var copy = new MemoryStream())
                {
                    serializer.WriteObject(copy, sinked.DataSink);
                    copy.Position = 0;
                    // Stored under the loaded log's own type, so SinkFor returns this copy rather
                    // than a default when that type is shown.
                    sinks[_log.LogType] = (DataSink)serializer.ReadObject(copy);
                }
            }

            nameBox.Text = log?.Label ?? "";
            foreach (var type in TypeNames)
                typeCombo.Items.Add(new TypeCombo(type.Key, type.Value));
            // A new log starts as a single text file.
            typeCombo.SelectedIndex = (int)(_log?.LogType ?? PredefinedLogType.SingleFileSystem);
            foreach (var device in _presenter.GetDeviceList())
                devicesList.Items.Add(device, log != null && log.DeviceKeys.Contains(device.InternalDevice.RepositoryKey));

            folderBox.Text = text?.LogToDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FlowVision Logs");
            fileBox.Text = text?.LogName ?? "";
            extensionBox.Text = text?.Extension ?? "csv";
            delimiterBox.Text = text?.Delimiter ?? ",";
            fpBox.Checked = text?.IsFP ?? false;
            fpFileBox.Text = text?.FPMeasLogName ?? "";
            byTimeRadio.Checked = text?.LogSplitter is LogSplitterByTime;
            bySizeRadio.Checked = !byTimeRadio.Checked;
            var byTime = text?.LogSplitter as LogSplitterByTime;
            var bySize = text?.LogSplitter as LogSplitterBySize;
            // Minutes for a time split, else kilobytes for a size split; with no splitter or no
            // text log the box starts at 1000.
            splitValue.Value = byTime != null ? (decimal)byTime.MaxFileAgeInMinutes : bySize?.MaxFileSizeInKb ?? 1000;

            // The scheduler is read from whichever class the log has; no log, or any other
            // scheduler, selects Manual.
            withApplicationRadio.Checked = ((log as TextFileLog)?.LogScheduler ?? sinked?.LogScheduler) is ApplicationLogScheduler;
            manualRadio.Checked = !withApplicationRadio.Checked;

            _presenter.OnViewReady();
            base.OnLoad(e);
        }

        private DataSink SinkFor(PredefinedLogType type)
        {
            // A type with no entry gets a Default: Access and MSSQL their own, every other type
            // MySQL's, so this suits the three database types only, which are the only ones
            // ShowType asks a sink for.
            if (!sinks.TryGetValue(type, out var sink))
                sinks[type] = sink = type == PredefinedLogType.Access ? AccessDataSink.Default
                    : type == PredefinedLogType.MSSQL ? (DataSink)MSSQLDataSink.Default : MySQLDataSink.Default;
            return sink;
        }

        private void ShowType()
        {
            var isText = SelectedType == PredefinedLogType.SingleFileSystem || SelectedType == PredefinedLogType.MultiFileSystem;
            textGroup.Visible = isText;
            // Enabled only for MultiFileSystem; Save reads a disabled panel as no splitter.
            splitPanel.Enabled = SelectedType == PredefinedLogType.MultiFileSystem;
            sinkGroup.Visible = !isText;
            // The grid edits the dictionary's sink object itself, so its changes are what Save
            // stores.
            sinkGrid.SelectedObject = isText ? null : Sink;
        }

        private void TestConnection()
        {
            string message;
            // Dispatch on the sink's class; anything not MySQL or SQL Server is cast as Access,
            // and the message is shown only on failure.
            var ok = Sink is MySQLDataSink my ? my.TestConnection(out message)
                : Sink is MSSQLDataSink ms ? ms.TestConnection(out message)
                : ((AccessDataSink)Sink).TestConnection(out message);
            MessageBox.Show(ok ? "The connection works." : message, "Test Connection");
        }

        private void CreateTable()
        {
            try
            {
                if (Sink is MySQLDataSink my) my.CreateTable(Sink.TableName);
                else if (Sink is MSSQLDataSink ms) ms.CreateTable(Sink.TableName);
                else ((AccessDataSink)Sink).CreateTable(Sink.TableName);
                MessageBox.Show("Table " + Sink.TableName + " created.", "Create Table");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to create the table. " + ex.GetBaseException().Message, "Create Table", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Save()
        {
            var old = _log?.Log;
            ILog log;
            if (textGroup.Visible)
            {
                // An existing text log is updated in place; a sinked log or no log gets a new
                // TextFileLog.
                var text = old as TextFileLog ?? new TextFileLog();
                text.LogToDirectory = folderBox.Text;
                text.LogName = fileBox.Text;
                text.Extension = extensionBox.Text;
                text.Delimiter = delimiterBox.Text;
                // The flow prover layout writes its measurements to a second file in the same folder.
                text.IsFP = fpBox.Checked;
                text.FPMeasLogName = fpFileBox.Text;
                text.FPMeasLogToDirectory = folderBox.Text;
                // A null splitter marks a single file, which LogWrapper.LogType reads back as
                // SingleFileSystem; a box value of 1000 means 1000 minutes or 1000 KB.
                text.LogSplitter = !splitPanel.Enabled ? null : byTimeRadio.Checked
                    ? new LogSplitterByTime((double)splitValue.Value) : (ILogSplitter)new LogSplitterBySize((int)splitValue.Value);
                text.LogScheduler = withApplicationRadio.Checked ? new ApplicationLogScheduler() : (ILogScheduler)new ManualLogScheduler();
                log = text;
            }
            else
            {
                // As in the text branch, a SinkedLog is reused and anything else replaced; the
                // sink stored is the grid's object for the selected type.
                var sinked = old as SinkedLog ?? new SinkedLog();
                sinked.DataSink = Sink;
                sinked.LogScheduler = withApplicationRadio.Checked ? new ApplicationLogScheduler() : (ILogScheduler)new ManualLogScheduler();
                log = sinked;
            }
            log.Label = nameBox.Text;
            // The devices are copied first, as RemoveDevice may change the collection; only the
            // ticked devices are then added back.
            foreach (var device in log.Devices.ToList())
                log.RemoveDevice(device);
            foreach (DeviceWrapper device in devicesList.CheckedItems)
                log.AddDevice(device.InternalDevice);

            // A new log gets a new wrapper; an existing wrapper is kept and pointed at a new
            // object only when the class changed, so whoever holds the wrapper sees the edit.
            if (_log == null)
                _log = new LogWrapper(log);
            else if (log != old)
                _log.Log = log;
            _presenter.SaveLog(_log, FindForm());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _presenter?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
