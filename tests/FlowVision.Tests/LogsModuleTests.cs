using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure.Exceptions;
using Cyvira.Logging;
using Cyvira.Logging.Sinks;
using FlowVision.DataLoggingModule;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.WinForms;
using MySql.Data.MySqlClient;
using Xunit;

namespace FlowVision.Tests
{
    public sealed class LogsSimulator : IDisposable
    {
        public readonly Simulator Sim = new Simulator("COM51");
        public void Dispose() => Sim.Dispose();
    }

    /// <summary>
    /// The Logs module's jobs, clicked through its list window and log editor, with devices A and B
    /// of the simulator on COM51 and MariaDB on 127.0.0.1 (.ci/mariadb). Message boxes are read and
    /// closed by a watcher.
    /// </summary>
    public class LogsModuleTests : IClassFixture<LogsSimulator>, IDisposable
    {
        private const string MySql = "Server=127.0.0.1;Port=3306;Database=flowvision;Uid=flowvision;Pwd=flowvision;";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fv-logs-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> messages = new List<string>();
        private readonly List<string> errors = new List<string>();
        private readonly System.Threading.Timer watcher;
        private WorkItem root;
        private DeviceFactory devices;

        public LogsModuleTests()
        {
            ExceptionViewer.GlobalExceptionViewer = new ExceptionViewer(null, d => { lock (errors) errors.Add(d.SimpleMessage); });
            watcher = new System.Threading.Timer(_ =>
            {
                try
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                    {
                        lock (messages) messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                        box.BeginInvoke((Action)box.Hide);
                        box.BeginInvoke((Action)box.Close);
                    }
                }
                catch (InvalidOperationException) { }
            }, null, 100, 100);
        }

        public void Dispose()
        {
            watcher.Dispose();
            Close();
        }

        private ModuleController Logs => root.WorkItems.OfType<ControlledWorkItem<ModuleController>>().Single().Controller;

        private List<LogWrapper> Items => ViewItemFactory.Factory.Logs;

        /// <summary>Starts the program with devices A and B on COM51 and the Logs module.</summary>
        private void Start()
        {
            root = new WorkItem();
            var providers = new LowLevelDeviceCommunicationProviderFactory(false);
            root.Items.Add(providers, "CommunicationProviderFactory");
            devices = ViewItemFactory.Factory.DeviceFactory = new DeviceFactory(providers, new StaticUnitProvider().GetUnits());
            root.Items.Add(devices, "DeviceFactory");
            root.Workspaces.Add(new WindowWorkspace(), "MainWorkspace");
            ViewItemFactory.Factory.Devices.RemoveAll(d => d.Name.Contains("COM51"));
            foreach (var id in new[] { "A", "B" })
                ViewItemFactory.Factory.Devices.Add(new DeviceWrapper(devices.GetDevice(id, 51, 19200)));
            devices.StartPollingDevices();
            root.LoadModule<DataLoggingModule.Module>();
        }

        private void Close()
        {
            root?.Terminate();
            devices?.StopPollingDevices();
            root = null;
        }

        private static void Until(Func<bool> done, int ms = 8000)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.ElapsedMilliseconds < ms, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        private static Form Editor => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Controls.OfType<NewDataLogView>().Any());

        private void Click(string button, LogWrapper selected = null)
        {
            if (selected != null)
                Logs.DockableWindow.SelectedItem = selected;
            Logs.DockableWindow.Buttons.Cast<ToolStripItem>().Single(b => b.Text == button).PerformClick();
            Application.DoEvents();
        }

        private string Message(Action action)
        {
            lock (messages) messages.Clear();
            action();
            Until(() => { lock (messages) return messages.Any(); });
            lock (messages) return messages.Single();
        }

        /// <summary>Adds a log through Add and the editor; fill sets the type's own settings.</summary>
        private LogWrapper Add(string name, PredefinedLogType type, string[] on, Action<Form> fill)
        {
            Click("Add");
            var editor = Editor;
            Find<TextBox>(editor, "nameBox").Text = name;
            var types = Find<ComboBox>(editor, "typeCombo");
            types.SelectedItem = types.Items.Cast<TypeCombo>().Single(t => t.LogType == type);
            var list = Find<CheckedListBox>(editor, "devicesList");
            for (var i = 0; i < list.Items.Count; i++)
                list.SetItemChecked(i, on.Any(id => list.Items[i].ToString().StartsWith(id + "-") && list.Items[i].ToString().Contains("COM51")));
            fill(editor);
            Find<Button>(editor, "saveButton").PerformClick();
            Application.DoEvents();
            Assert.Null(Editor);
            return Items.Single(l => l.Name == name);
        }

        private static long Rows(string table)
        {
            using (var c = new MySqlConnection(MySql))
            {
                c.Open();
                return Convert.ToInt64(new MySqlCommand("SELECT COUNT(*) FROM " + table, c).ExecuteScalar());
            }
        }

        [Fact]
        public void NewUser_AddsTextAndMySqlLogs_SelectingAndStartStopRunThem_EditWhileRunningRefused_RemoveStops()
        {
            Items.Clear();
            Start();
            var text = Add("Flows", PredefinedLogType.SingleFileSystem, new[] { "A", "B" }, editor =>
            {
                Find<TextBox>(editor, "folderBox").Text = dir;
                Find<TextBox>(editor, "fileBox").Text = "flows";
            });
            var table = "fv" + DateTime.Now.Ticks;
            var db = Add("Database", PredefinedLogType.MySQL, new[] { "A" }, editor =>
            {
                var sink = (MySQLDataSink)Find<PropertyGrid>(editor, "sinkGrid").SelectedObject;
                sink.Host = "127.0.0.1";
                sink.Port = "3306";
                sink.SchemaName = sink.User = sink.Password = "flowvision";
                sink.TableName = table;
                Assert.Equal("The connection works.", Message(Find<Button>(editor, "testButton").PerformClick));
                Assert.Equal("Table " + table + " created.", Message(Find<Button>(editor, "createTableButton").PerformClick));
            });
            Assert.Equal(new[] { "Flows (stopped)", "Database (stopped)" }, Logs.DockableWindow.Controls.OfType<ListBox>().Single().Items.Cast<object>().Select(o => o.ToString()));

            Logs.DockableWindow.SelectedItem = text;
            Logs.DockableWindow.OpenSelected();
            Assert.True(text.IsLogging);
            var file = Directory.GetFiles(dir).Single();
            Until(() => File.ReadAllLines(file).Count(l => l.StartsWith("A,")) > 1 && File.ReadAllLines(file).Any(l => l.StartsWith("B,")));

            Assert.Equal("Cannot edit log while its running! Stop the log and try again.", Message(() => Click("Edit", text)));
            Assert.Null(Editor);

            Logs.DockableWindow.OpenSelected();
            Assert.False(text.IsLogging);
            var rows = File.ReadAllLines(file).Length;
            Thread.Sleep(600);
            Assert.Equal(rows, File.ReadAllLines(file).Length);

            Click("Start/Stop", db);
            Until(() => Rows(table) > 1);
            Click("Start/Stop", db);
            Assert.False(db.IsLogging);

            Click("Start/Stop", text);
            Click("Remove", text);
            Assert.False(text.IsLogging);
            Assert.DoesNotContain(text, Items);
            using (var c = new MySqlConnection(MySql))
            {
                c.Open();
                new MySqlCommand("DROP TABLE " + table, c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void ALogWithoutDevicesDoesNotStart_OpenFolderHandsTheFolderOn_ALogErrorIsShownAndStopsTheLog()
        {
            Items.Clear();
            Start();
            var empty = Add("Empty", PredefinedLogType.SingleFileSystem, new string[0], editor => { });
            Click("Start/Stop", empty);
            Assert.False(empty.IsLogging);
            Assert.Contains("No devices have been selected for logging", errors.Single());

            var folder = Path.Combine(dir, "run");
            var text = Add("Flows", PredefinedLogType.MultiFileSystem, new[] { "A" }, editor =>
            {
                Find<TextBox>(editor, "folderBox").Text = folder;
                Find<TextBox>(editor, "fileBox").Text = "flows";
            });
            Click("Start/Stop", text);
            Until(() => Directory.Exists(folder) && File.ReadAllLines(Directory.GetFiles(folder).Single()).Length > 1);
            errors.Clear();
            Click("Open File/Folder", text);
            Assert.Contains("Unable to open log folder.", errors.Single()); // Mono opens no folder here
            Directory.Delete(folder, true);
            Until(() => { lock (messages) return messages.Any(); });
            Assert.StartsWith("There was an error logging. Could not find a part of the path", messages.Single());
            Until(() => Logs.DockableWindow.Controls.OfType<ListBox>().Single().Items.Cast<object>().Last().ToString() == "Flows (stopped)");
        }
    }
}
