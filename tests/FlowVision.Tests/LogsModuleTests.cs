/*
 * Drives the program's Logs module through its UI the way a user would. A terminal is added on
 * COM51 until devices A and B appear, then logs are added, edited, started, stopped and removed
 * from the list window and the editor. The "Program" collection keeps these tests from running in
 * parallel with other tests in that collection. Checks cover what the list shows ("Name (state)"),
 * the CSV files in a temp folder, MySQL row counts, the count of message boxes, and errors.txt in
 * the program's data directory. One test restarts the program to see saved logs come back with
 * their schedulers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cyvira.Logging.Sinks;
using FlowVision.DataLoggingModule;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.TerminalModule;
using MySql.Data.MySqlClient;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>
    /// The Logs module in the program, clicked through its list window and log editor, with
    /// devices A and B of the simulator on COM51 and MariaDB on 127.0.0.1 (.ci/mariadb).
    /// </summary>
    [Collection("Program")]
    public class LogsModuleTests
    {
        /// <summary>
        /// Used for direct queries that count the rows the MySQL log wrote and drop the test table
        /// afterwards.
        /// </summary>
        private const string MySql = "Server=127.0.0.1;Port=3306;Database=flowvision;Uid=flowvision;Pwd=flowvision;";
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fv-logs-" + Guid.NewGuid().ToString("N"));

        private static DockableWindow Logs => ProgramFixture.List("Logs");

        /// <summary>
        /// Single throws if no log, or more than one, has the name, so log names must be unique
        /// within a test.
        /// </summary>
        private static LogWrapper Log(string name) => ViewItemFactory.Factory.Logs.Single(l => l.Name == name);

        private static T Find<T>(string name) where T : Control => ProgramFixture.Find<T>(c => c.Name == name);

        /// <summary>
        /// Turns the fixture's wait into a failing assert, with a 10 s default.
        /// </summary>
        private static void Until(Func<bool> done, int ms = 10000) => Assert.True(ProgramFixture.WaitFor(done, ms), "timed out");

        /// <summary>A new user's start: the program, and COM51 added as a terminal, where A and B are found.</summary>
        private static ProgramFixture Start()
        {
            // Opens the terminal editor from the Terminals list, sets port and baud, and saves. It
            // then waits up to 40 s until both devices on the port are listed.
            var program = new ProgramFixture();
            ProgramFixture.Click(ProgramFixture.List("Terminals"), "Add");
            Find<ComboBox>("portBox").Text = "COM51";
            Find<ComboBox>("baudBox").SelectedItem = "19200";
            ProgramFixture.Find<Button>(b => b.Text == "Save" && b.Parent is ConfigureTerminalView).PerformClick();
            Until(() => ViewItemFactory.Factory.Devices.Count == 2, 40000);
            return program;
        }

        private static void Click(string button, LogWrapper selected = null)
        {
            if (selected != null)
                Logs.SelectedItem = selected;
            ProgramFixture.Click(Logs, button);
            // Lets queued UI messages run, so the click's effects are visible before the next
            // check.
            Application.DoEvents();
        }

        /// <summary>Fills the open editor (fill sets the type's own settings) and saves.</summary>
        private static LogWrapper Save(string name, PredefinedLogType type, string[] on, Action fill)
        {
            Find<TextBox>("nameBox").Text = name;
            var types = Find<ComboBox>("typeCombo");
            // Picks the combo entry by its LogType. Single fails if that type isn't offered.
            types.SelectedItem = types.Items.Cast<TypeCombo>().Single(t => t.LogType == type);
            var list = Find<CheckedListBox>("devicesList");
            // Checks exactly the devices whose identifier is in on and unchecks all the others. A
            // re-saved editor therefore ends with exactly the given set.
            for (var i = 0; i < list.Items.Count; i++)
                list.SetItemChecked(i, on.Contains(((DeviceWrapper)list.Items[i]).InternalDevice.DeviceIdentifier));
            fill();
            Find<Button>("saveButton").PerformClick();
            Application.DoEvents();
            // Saving must close the editor. The saved log is then looked up by name in the
            // factory's list.
            Assert.Null(ProgramFixture.Find<NewDataLogView>());
            return Log(name);
        }

        private static LogWrapper Add(string name, PredefinedLogType type, string[] on, Action fill)
        {
            Click("Add");
            return Save(name, type, on, fill);
        }

        private static void TextFile(string folder)
        {
            Find<TextBox>("folderBox").Text = folder;
            Find<TextBox>("fileBox").Text = "flows";
        }

        private static object Sql(string sql)
        {
            using (var c = new MySqlConnection(MySql))
            {
                c.Open();
                return new MySqlCommand(sql, c).ExecuteScalar();
            }
        }

        [Fact]
        public void NewUser_AddsTextAndMySqlLogs_RunsThem_EditWhileRunningRefused_LogsComeBackAfterARestart_ErrorsShown_RemoveStops()
        {
            using (new Simulator("COM51"))
            {
                var program = Start();
                var text = Add("Flows", PredefinedLogType.SingleFileSystem, new[] { "A", "B" }, () => TextFile(dir));
                // The current tick count makes a fresh table name for each run. The table is
                // dropped at the end of the test.
                var table = "fv" + DateTime.Now.Ticks;
                var db = Add("Database", PredefinedLogType.MySQL, new[] { "A" }, () =>
                {
                    var sink = (MySQLDataSink)Find<PropertyGrid>("sinkGrid").SelectedObject;
                    sink.Host = "127.0.0.1";
                    sink.Port = "3306";
                    sink.SchemaName = sink.User = sink.Password = "flowvision";
                    sink.TableName = table;
                    // The table is created from inside the editor, before saving.
                    Find<Button>("createTableButton").PerformClick();
                });
                Assert.Equal(new[] { "Flows (stopped)", "Database (stopped)" }, ProgramFixture.Shown(Logs));

                Logs.SelectedItem = text;
                // Opening the selected log toggles it: here it starts, and the second call below
                // stops it.
                Logs.OpenSelected();
                Assert.True(text.IsLogging);
                var file = Directory.GetFiles(dir).Single();
                Until(() => ProgramFixture.ReadLines(file).Count(l => l.StartsWith("A,")) > 1 && ProgramFixture.ReadLines(file).Any(l => l.StartsWith("B,")));

                var boxes = program.MessageBoxes;
                // Editing a running log raises one message box and opens no editor.
                Click("Edit", text);
                Until(() => program.MessageBoxes == boxes + 1);
                Assert.Null(ProgramFixture.Find<NewDataLogView>());

                Logs.OpenSelected();
                Assert.False(text.IsLogging);
                var rows = File.ReadAllLines(file).Length;
                // A condition that is never true makes this a fixed 600 ms pause. The file must
                // not grow once the log is stopped.
                ProgramFixture.WaitFor(() => false, 600);
                Assert.Equal(rows, File.ReadAllLines(file).Length);

                Click("Edit", text);
                Assert.Equal("Flows", Find<TextBox>("nameBox").Text);
                // Re-saved to start with the application. After the restart Flows logs on its own,
                // while Database, started manually, comes back stopped.
                Save("Flows", PredefinedLogType.SingleFileSystem, new[] { "A", "B" }, () => Find<RadioButton>("withApplicationRadio").Checked = true);
                Click("Start/Stop", db);
                Until(() => Convert.ToInt64(Sql("SELECT COUNT(*) FROM " + table)) > 1);
                Assert.Equal(new[] { "Flows (stopped)", "Database (logging)" }, ProgramFixture.Shown(Logs));

                // Restart returns a new fixture, disposed by this using. The old wrapper db
                // reports not logging, and logs are looked up again by name.
                using (program = program.Restart())
                {
                    Assert.False(db.IsLogging);
                    Until(() => ProgramFixture.Shown(Logs).SequenceEqual(new[] { "Flows (logging)", "Database (stopped)" }));
                    var flows = Log("Flows");
                    boxes = program.MessageBoxes;
                    // Deleting the running log's folder must stop it and raise exactly one message
                    // box.
                    ProgramFixture.DeleteLogFolder(dir);
                    Until(() => !flows.IsLogging && program.MessageBoxes == boxes + 1);

                    Click("Start/Stop", Log("Database"));
                    var database = Log("Database");
                    Assert.True(database.IsLogging);
                    // Removing a running log stops it and drops it from the list.
                    Click("Remove", database);
                    Assert.Equal(new[] { "Flows (stopped)" }, ProgramFixture.Shown(Logs));
                    Assert.False(database.IsLogging);
                }
                Sql("DROP TABLE " + table);
            }
        }

        [Fact]
        public void ALogWithoutDevicesDoesNotStart_OpenFolderFailsUnderMono_ALogErrorIsShownAndStopsTheLog()
        {
            using (new Simulator("COM51"))
            using (var program = Start())
            {
                var errors = Path.Combine(program.DataDirectory, "errors.txt");
                // A log with no devices refuses to start. The refusal is recorded in errors.txt in
                // the program's data directory.
                var empty = Add("Empty", PredefinedLogType.SingleFileSystem, new string[0], () => { });
                Click("Start/Stop", empty);
                Assert.False(empty.IsLogging);
                Until(() => File.Exists(errors) && File.ReadAllText(errors).Contains("No devices have been selected for logging"));

                var folder = Path.Combine(dir, "run");
                var text = Add("Flows", PredefinedLogType.MultiFileSystem, new[] { "A" }, () => TextFile(folder));
                Click("Start/Stop", text);
                Until(() => Directory.Exists(folder) && ProgramFixture.ReadLines(Directory.GetFiles(folder).Single()).Length > 1);
                // Opening the log's folder fails in this environment, and the failure is recorded
                // in errors.txt as "Unable to open log folder.".
                Click("Open File/Folder", text);
                Until(() => File.ReadAllText(errors).Contains("Unable to open log folder."));

                var boxes = program.MessageBoxes;
                // Deleting the folder under a running multi-file log stops it with at least one
                // message box. errors.txt records the missing-path error.
                ProgramFixture.DeleteLogFolder(folder);
                Until(() => ProgramFixture.Shown(Logs).Last() == "Flows (stopped)" && program.MessageBoxes > boxes);
                Assert.Contains("Could not find a part of the path", File.ReadAllText(errors));
            }
        }
    }
}
