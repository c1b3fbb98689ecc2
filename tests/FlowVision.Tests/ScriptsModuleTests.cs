using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Windows.Forms;
using Cyvira.Devices;
using Cyvira.Logging;
using Cyvira.Winforms;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.ScriptingModule;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>
    /// The Scripts module's jobs as a user does them in the program, with controller A of the device
    /// stand-in on COM61. The first test adds the terminal COM61 (devices A and B are found); each
    /// test then starts the program on a copy of that data directory, and adds a text log of A as
    /// the Logs module does.
    /// </summary>
    [Collection("Program")]
    public class ScriptsModuleTests : IDisposable
    {
        /// <summary>
        /// The field is static because xUnit makes a new instance per test, and the seed run is
        /// made once for the class.
        /// </summary>
        private static string seeded;
        /// <summary>
        /// The field initializer runs before the constructor, so the port exists before the program
        /// starts.
        /// </summary>
        private readonly Simulator sim = new Simulator("COM61");
        private ProgramFixture program;
        private readonly IDeviceExtended device;
        private readonly TextFileLog log;

        public ScriptsModuleTests()
        {
            // Two devices, A and B, are found on COM61.
            program = ProgramFixture.StartOnACopy(ref seeded, "COM61", 2);
            var dir = program.DataDirectory;
            device = ViewItemFactory.Factory.Devices.Select(d => d.InternalDevice).Single(d => d.DeviceIdentifier == "A");
            // The last six characters of the directory name give each test's log its own label, so
            // logComboBox finds exactly this one.
            log = new TextFileLog { Label = "Run log " + dir.Substring(dir.Length - 6), LogName = "run", Extension = "csv", LogToDirectory = Path.Combine(dir, "logs") };
            log.AddDevice(device);
            // The log is registered with the factory as the Logs module does, so the script editor
            // lists it.
            ViewItemFactory.Factory.Logs.Add(new LogWrapper(log));
            Assert.True(ProgramFixture.WaitFor(() => device.IsOnline));
        }

        public void Dispose()
        {
            program.Dispose();
            // The factory is static and outlives the program, so the log is removed or the next
            // test's editor would list it too.
            ViewItemFactory.Factory.Logs.RemoveAll(l => l.Log == log);
            // The simulator goes last, after the program has stopped polling its port.
            sim.Dispose();
        }

        private static DockableWindow List => ProgramFixture.List("Scripts");

        private static bool Until(Func<bool> done, int ms = 10000) => ProgramFixture.WaitFor(done, ms);

        /// <summary>
        /// Single throws when the name matches no control or more than one.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        /// <summary>
        /// Only direct children of each form are searched, and disposed views still attached are
        /// skipped.
        /// </summary>
        private static List<T> Open<T>() where T : Control => ProgramFixture.Forms().SelectMany(f => f.Controls.OfType<T>()).Where(c => !c.IsDisposed).ToList();

        private static void Click(string button) => ProgramFixture.Click(List, button);

        internal static ScriptView OpenRunWindow(Script script)
        {
            List.SelectedItem = script;
            List.OpenSelected();
            var view = Open<ScriptView>().Single();
            // The run window is used only once its Start button is enabled.
            Assert.True(Until(() => Find<Button>(view, "startButton").Enabled));
            return view;
        }

        internal static List<string> Events(ScriptView view) => Find<ListBox>(view, "eventsList").Items.Cast<string>().ToList();

        /// <summary>
        /// There are six commands from 0 to 4 s, run for two loops.
        /// </summary>
        private Script AddScript(string name) => AddScript(name, 2, log.Label, device,
            "0|Change Set Point (%)|50", "2|Change Set Point|25", "2.5|Tare|", "3|Reset Total|", "3.5|Change Gas|N2", "4|Display Data|");

        /// <summary>
        /// Adds a script as a user does: Add, the fields, each command (time|action|parameter) of
        /// the device, Save.
        /// </summary>
        internal static Script AddScript(string name, int loops, string logLabel, IDeviceExtended device, params string[] steps)
        {
            Click("Add");
            var editor = Open<NewScriptView>().Single();
            Find<TextBox>(editor, "nameTextBox").Text = name;
            Find<NumericUpDown>(editor, "loopsUpDown").Value = loops;
            Find<NumericUpDown>(editor, "waitUpDown").Value = 1;
            var logs = Find<ComboBox>(editor, "logComboBox");
            // FindStringExact gives -1 when no label matches, which leaves no log selected.
            logs.SelectedIndex = logs.FindStringExact(logLabel);
            var deviceCombo = Find<ComboBox>(editor, "deviceComboBox");
            // Single throws unless the device is in the combo exactly once.
            deviceCombo.SelectedItem = deviceCombo.Items.Cast<ComboItem<IDeviceExtended>>().Single(i => i.Value == device);
            foreach (var step in steps)
            {
                var part = step.Split('|');
                Find<TextBox>(editor, "timeTextBox").Text = part[0];
                Find<ComboBox>(editor, "actionTypeComboBox").SelectedItem = part[1];
                var gases = Find<ComboBox>(editor, "gasComboBox");
                // The gas combo is visible only for an action that takes a gas. Any other
                // parameter is typed.
                if (gases.Visible)
                    gases.SelectedIndex = gases.FindStringExact(part[2]);
                else
                    Find<TextBox>(editor, "actionParametersStringTextBox").Text = part[2];
                Find<Button>(editor, "addOrSaveButton").PerformClick();
                // An empty error label after each Add means the command was accepted.
                Assert.Equal("", Find<Label>(editor, "errorLabel").Text);
            }
            Find<Button>(editor, "saveButton").PerformClick();
            // The editor disposes itself after a successful save.
            Assert.True(Until(() => editor.IsDisposed));
            return ViewItemFactory.Factory.Scripts.Single(s => s.Name == name);
        }

        /// <summary>
        /// StartsWith is used because the list text can carry a suffix, as in "Purge (offline)".
        /// </summary>
        private static string Shown(Script script) => ProgramFixture.Shown(List).SingleOrDefault(t => t.StartsWith(script.Name));

        [Fact]
        public void NewUser_AddsAScriptForControllerA_WithItsLoopsLogAndSixCommands()
        {
            var script = AddScript("Purge");
            Assert.Equal(new[] { "Change Set Point (%) - 50%", "Change Set Point - 25", "Tare", "Reset Total", "Change Gas - N2", "Display Data" },
                script.Commands.Select(c => c.Description.Replace("  ", " ")));
            Assert.All(script.Commands, c => Assert.Same(device, c.Device));
            Assert.Equal(2, script.Loops);
            Assert.Same(log, script.LogToRun);
            Assert.True(script.CanRunCommands);
            Assert.True(Until(() => Shown(script) == "Purge"));
            Assert.Empty(new NewScriptViewPresenter().GetScriptableObjects());
            Assert.Equal(0, program.MessageBoxes);
        }

        [Fact]
        public void EditingCommands_AndSavingThem_KeepsTheirDeviceAndAction()
        {
            var meter = ViewItemFactory.Factory.Devices.Select(d => d.InternalDevice).Single(d => d.DeviceIdentifier == "B");
            var script = AddScript("Meter", 1, log.Label, meter, "0|Display Data|", "1|Change Gas|N2");
            List.SelectedItem = script;
            Click("Edit");
            var editor = Open<NewScriptView>().Single();
            // The gas change first, then Display Data while the fields still show the gas change.
            foreach (var row in new[] { 1, 0 })
            {
                Find<ListView>(editor, "listView1").Items[row].Selected = true;
                Find<Button>(editor, "addOrSaveButton").PerformClick();
                Assert.Equal("", Find<Label>(editor, "errorLabel").Text);
            }
            // Saving the rows unchanged keeps their order and descriptions, including the gas
            // change saved first.
            Assert.Equal(new[] { "Display Data", "Change Gas - N2" }, script.Commands.Select(c => c.Description.Replace("  ", " ")));
            Assert.All(script.Commands, c => Assert.Same(meter, c.Device));
        }

        [Fact]
        public void AWindowsTask_ReportsTheFailureOfItsAction()
        {
            Exception failure = null;
            program.Window.RunAsTask(() => { throw new InvalidOperationException("no device"); }, e => failure = e);
            Assert.True(Until(() => failure != null));
            // GetBaseException is used because the failure may reach the callback wrapped in
            // another exception.
            Assert.Equal("no device", failure.GetBaseException().Message);
        }

        private (Script, ScriptView) StartScript()
        {
            var script = AddScript("Purge");
            var view = OpenRunWindow(script);
            Find<Button>(view, "startButton").PerformClick();
            // Fifty is the first command's set point, so seeing it means the run has begun.
            Assert.True(Until(() => device.LastSetPoint == 50m));
            Assert.True(script.IsRunning && log.IsLogging);
            return (script, view);
        }

        [Fact]
        public void RunningTheScript_DrivesTheDeviceThroughEachStep_TwoLoops_AndTheLogRecordsMeanwhile()
        {
            var script = AddScript("Purge");
            var frames = new List<Tuple<string, decimal>>();
            // Each frame records its set point rounded, its gas and its total.
            device.OnPollCompleted += (s, e) => { lock (frames) frames.Add(Tuple.Create(e.Data.SetPoint.Reading.ToString("0") + " " + e.Data.Gas, e.Data.Total.Reading)); };
            var view = OpenRunWindow(script);
            Find<Button>(view, "startButton").PerformClick();
            Assert.True(Until(() => log.IsLogging));
            // Two loops of 4 s and the 1 s between them take 10.5 s on a loaded machine.
            Assert.True(Until(() => !script.IsRunning, 60000));

            var events = Events(view);
            // Twelve is six commands times two loops.
            Assert.Equal(2, events.Count(e => e.Contains("Loop completed")));
            Assert.Equal(12, events.Count(e => e.Contains("Command finished")));
            Assert.Contains(events, e => e.Contains("Waiting 1 s before the next loop"));
            Assert.Contains(events, e => e.Contains("Command finished: ") && e.Contains(" 25.00SCCM 25.00SCCM ") && e.EndsWith(" N2"));
            lock (frames)
            {
                // Set point and gas step by step, and the total reset once a loop.
                Assert.Equal(new[] { "50 Air", "25 Air", "25 N2", "50 N2", "25 N2" }, frames.Select(f => f.Item1).Where((f, i) => i == 0 || f != frames[i - 1].Item1).SkipWhile(f => f == "0 Air"));
                // This counts frames whose total is below the previous frame's, which is one drop
                // per Reset Total over two loops.
                Assert.Equal(2, frames.Skip(1).Where((f, i) => f.Item2 < frames[i].Item2).Count());
            }
            // The file is read only after logging stops, so nothing is appending to it meanwhile.
            Assert.True(Until(() => !log.IsLogging));
            // Single holds because the run wrote one file into a folder that started empty.
            var rows = File.ReadAllLines(Directory.GetFiles(log.LogToDirectory).Single());
            Assert.Contains(rows, r => r.Contains("N2"));
            Assert.True(rows.Length > 10);
            Assert.Equal(0, program.MessageBoxes);
        }

        [Fact]
        public void Stop_CancelsTheRun_AndTheSetPointGoesToZero()
        {
            var (script, view) = StartScript();
            Find<Button>(view, "stopButton").PerformClick();
            Assert.True(Until(() => Events(view).Any(e => e.EndsWith("Script canceled"))));
            Assert.True(Until(() => device.LastSetPoint == 0m));
            Assert.False(script.IsRunning);
            Assert.False(log.IsLogging);
        }

        [Fact]
        public void DeviceGoingOffline_StopsTheRun()
        {
            var (script, view) = StartScript();
            sim.ToggleSilence();
            // The wait follows the program: A is offline after three polls that time out, each
            // waiting its turn on the line behind B's polls, the register pollers and the script's
            // commands (seen: 1.8 to 7.9 s); the run stops once the command in flight has timed out
            // as well (up to 6.5 s more).
            Assert.True(Until(() => !device.IsOnline, 30000));
            Assert.True(Until(() => Events(view).Any(e => e.EndsWith("Script canceled")), 30000));
            // A script whose device is offline is itself offline, so it can't be started again.
            Assert.False(script.IsRunning || script.IsOnline);
            Assert.False(Find<Button>(view, "startButton").Enabled);
            Assert.True(Until(() => Shown(script) == "Purge (offline)"));
        }

        [Fact]
        public void EditingARunningScript_IsRefused()
        {
            var (script, view) = StartScript();
            List.SelectedItem = script;
            Click("Edit");
            // The refusal is a message box, so the count rises to one and no editor opens.
            Assert.True(Until(() => program.MessageBoxes == 1));
            Assert.Empty(Open<NewScriptView>());
        }

        [Fact]
        public void ExportThenImport_GivesTheSameScript()
        {
            var script = AddScript("Purge");
            var file = Path.Combine(program.DataDirectory, "purge.sxp");
            // Mono's file dialogs can't be answered reliably from a test (clicked by hand instead):
            // the module's own serializer, reader and Rebuild are used as Export and Import use them.
            using (var fs = new FileStream(file, FileMode.Create))
                new DataContractSerializer(typeof(Script)).WriteObject(fs, script);
            List.SelectedItem = script;
            Click("Remove");
            using (var fs = new FileStream(file, FileMode.Open))
            using (var reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
                ViewItemFactory.Factory.Scripts.Add((Script)new DataContractSerializer(typeof(Script)).ReadObject(reader, true));
            // Rebuild links the read script to the program's logs and devices. The Same checks
            // below depend on it.
            ViewItemFactory.Factory.Scripts.Single().Rebuild(ViewItemFactory.Factory.Logs, ViewItemFactory.Factory.DeviceFactory.Devices);

            var copy = ViewItemFactory.Factory.Scripts.Single();
            Assert.NotSame(script, copy);
            // The 1 is the wait that AddScript always sets.
            Assert.Equal(new object[] { "Purge", 2, 1d, log }, new object[] { copy.Name, copy.Loops, copy.LoopWaitTime, copy.LogToRun });
            Assert.Equal(script.Commands.Select(c => c.Time + c.Description), copy.Commands.Select(c => c.Time + c.Description));
            Assert.All(copy.Commands, c => Assert.Same(device, c.Device));
            Assert.True(copy.CanRunCommands);
            Assert.Equal(0, program.MessageBoxes);
        }

        [Fact]
        public void RemovingAScript_ClosesItsRunAndEditWindows()
        {
            var script = AddScript("Purge");
            OpenRunWindow(script);
            Click("Edit");
            Assert.Single(Open<NewScriptView>());
            // Both windows are open when the script is removed.
            Click("Remove");
            Assert.True(Until(() => !Open<ScriptView>().Any() && !Open<NewScriptView>().Any()));
            Assert.DoesNotContain(script, ViewItemFactory.Factory.Scripts);
            Assert.Null(Shown(script));
        }

        [Fact]
        public void Scripts_AreKeptAcrossRuns()
        {
            var script = AddScript("Purge");
            // Restart disposes the old fixture, and the new one is disposed by this class's
            // Dispose.
            program = program.Restart();
            var kept = ViewItemFactory.Factory.Scripts.Single();
            // The log is compared by Id because after the restart it is a re-read object. The ?.
            // gives null when no log is linked, which fails the match.
            Assert.Equal(new object[] { "Purge", 2, 1d, log.Id }, new object[] { kept.Name, kept.Loops, kept.LoopWaitTime, kept.LogToRun?.Id });
            Assert.Equal(script.Commands.Select(c => c.Time + c.Description), kept.Commands.Select(c => c.Time + c.Description));
            // Commands can run only once the devices are found again after the restart, so this
            // waits.
            Assert.True(Until(() => kept.CanRunCommands));
            Assert.All(kept.Commands, c => Assert.Same(ViewItemFactory.Factory.Devices.Single(d => d.InternalDevice.DeviceIdentifier == "A").InternalDevice, c.Device));
            Assert.Equal("Purge", Shown(kept));
        }
    }
}
