using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure.Exceptions;
using Cyvira.Logging;
using Cyvira.Winforms;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.ScriptingModule;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.WinForms;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>
    /// The Scripts module's jobs as a user does them, against controller A of the device stand-in,
    /// in a root work item set up as the program does. Each test has its own COM number.
    /// </summary>
    public class ScriptsModuleTests : IDisposable
    {
        private Simulator sim;
        private readonly WorkItem root = new WorkItem();
        private DeviceFactory devices;
        private IDeviceExtended device;
        private TextFileLog log;
        private ModuleController controller;
        private readonly List<string> errors = new List<string>();

        private void Start(int port)
        {
            sim = new Simulator("COM" + port);
            var providers = new LowLevelDeviceCommunicationProviderFactory(false);
            devices = new DeviceFactory(providers, new StaticUnitProvider().GetUnits());
            ViewItemFactory.Factory.DeviceFactory = devices;
            root.Items.Add(providers, "CommunicationProviderFactory");
            root.Items.Add(devices, "DeviceFactory");
            root.Workspaces.Add(new WindowWorkspace(), "MainWorkspace");
            ExceptionViewer.GlobalExceptionViewer = new ExceptionViewer(null, d => errors.Add(d.ToString()));
            device = devices.GetDevice("A", port, 19200);
            ViewItemFactory.Factory.Devices.Add(new DeviceWrapper(device));
            devices.StartPollingDevices();
            log = new TextFileLog { Label = "Run log " + port, LogName = "run", Extension = "csv", LogToDirectory = Path.Combine(Path.GetTempPath(), "fv-" + Guid.NewGuid().ToString("N")) };
            log.AddDevice(device);
            ViewItemFactory.Factory.Logs.Add(new LogWrapper(log));
            root.LoadModule<Module>();
            controller = root.WorkItems.OfType<ControlledWorkItem<ModuleController>>().Single().Controller;
        }

        public void Dispose()
        {
            root.Terminate();
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                form.Close();
            devices?.StopPollingDevices();
            ViewItemFactory.Factory.Devices.RemoveAll(d => d.InternalDevice == device);
            ViewItemFactory.Factory.Logs.RemoveAll(l => l.Log == log);
            ViewItemFactory.Factory.Scripts.RemoveAll(s => s.LogToRun == log);
            sim?.Dispose();
        }

        private static bool Until(Func<bool> done, int ms = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        private static List<T> Open<T>() where T : Control =>
            Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<T>()).Where(c => !c.IsDisposed).ToList();

        private void Click(string button) => controller.DockableWindow.Buttons.Cast<ToolStripItem>().Single(b => b.Text == button).PerformClick();

        private ScriptView OpenRunWindow(Script script)
        {
            controller.DockableWindow.SelectedItem = script;
            controller.DockableWindow.OpenSelected();
            var view = Open<ScriptView>().Single();
            Assert.True(Until(() => Find<Button>(view, "startButton").Enabled));
            return view;
        }

        private static List<string> Events(ScriptView view) => Find<ListBox>(view, "eventsList").Items.Cast<string>().ToList();

        /// <summary>
        /// Adds a script as a user does: Add, the fields, each command, Save.
        /// </summary>
        private Script AddScript(string name)
        {
            Click("Add");
            var editor = Open<NewScriptView>().Single();
            Find<TextBox>(editor, "nameTextBox").Text = name;
            Find<NumericUpDown>(editor, "loopsUpDown").Value = 2;
            Find<NumericUpDown>(editor, "waitUpDown").Value = 1;
            var logs = Find<ComboBox>(editor, "logComboBox");
            logs.SelectedIndex = logs.FindStringExact(log.Label);
            var deviceCombo = Find<ComboBox>(editor, "deviceComboBox");
            deviceCombo.SelectedItem = deviceCombo.Items.Cast<ComboItem<IDeviceExtended>>().Single(i => i.Value == device);
            foreach (var step in new[] { "0|Change Set Point (%)|50", "2|Change Set Point|25", "2.5|Tare|", "3|Reset Total|", "3.5|Change Gas|N2", "4|Display Data|" })
            {
                var part = step.Split('|');
                Find<TextBox>(editor, "timeTextBox").Text = part[0];
                Find<ComboBox>(editor, "actionTypeComboBox").SelectedItem = part[1];
                var gases = Find<ComboBox>(editor, "comboBox1");
                if (gases.Visible)
                    gases.SelectedIndex = gases.FindStringExact(part[2]);
                else
                    Find<TextBox>(editor, "actionParametersStringTextBox").Text = part[2];
                Find<Button>(editor, "button1").PerformClick();
                Assert.Equal("", Find<Label>(editor, "errorLabel").Text);
            }
            Find<Button>(editor, "saveButton").PerformClick();
            Assert.True(Until(() => editor.IsDisposed));
            return ViewItemFactory.Factory.Scripts.Single(s => s.Name == name);
        }

        [Fact]
        public void NewUser_AddsAScriptForControllerA_WithItsLoopsLogAndSixCommands()
        {
            Start(31);
            var script = AddScript("Purge 31");
            Assert.Equal(new[] { "Change Set Point (%) - 50%", "Change Set Point - 25", "Tare", "Reset Total", "Change Gas - N2", "Display Data" },
                script.Commands.Select(c => c.Description.Replace("  ", " ")));
            Assert.All(script.Commands, c => Assert.Same(device, c.Device));
            Assert.Equal(2, script.Loops);
            Assert.Same(log, script.LogToRun);
            Assert.True(script.CanRunCommands);
            Assert.True(Until(() => controller.DockableWindow.Controls.OfType<ListBox>().Single().Items.Contains(script)));
            Assert.Empty(errors);
        }

        private (Script, ScriptView) StartScript(int port)
        {
            Start(port);
            var script = AddScript("Purge " + port);
            var view = OpenRunWindow(script);
            Find<Button>(view, "startButton").PerformClick();
            Assert.True(Until(() => device.LastSetPoint == 50m));
            Assert.True(script.IsRunning && log.IsLogging);
            return (script, view);
        }

        [Fact]
        public void RunningTheScript_DrivesTheDeviceThroughEachStep_TwoLoops_AndTheLogRecordsMeanwhile()
        {
            Start(32);
            var script = AddScript("Purge 32");
            var frames = new List<Tuple<string, decimal>>();
            device.OnPollCompleted += (s, e) => { lock (frames) frames.Add(Tuple.Create(e.Data.SetPoint.Reading.ToString("0") + " " + e.Data.Gas, e.Data.Total.Reading)); };
            var view = OpenRunWindow(script);
            Find<Button>(view, "startButton").PerformClick();
            Assert.True(Until(() => log.IsLogging));
            Assert.True(Until(() => !script.IsRunning, 20000));

            var events = Events(view);
            Assert.Equal(2, events.Count(e => e.Contains("Loop completed")));
            Assert.Equal(12, events.Count(e => e.Contains("Command finished")));
            Assert.Contains(events, e => e.Contains("Waiting 1 s before the next loop"));
            Assert.Contains(events, e => e.Contains("Command finished: ") && e.Contains(" 25.00SCCM 25.00SCCM ") && e.EndsWith(" N2"));
            lock (frames)
            {
                // Set point and gas step by step, and the total reset once a loop.
                Assert.Equal(new[] { "0 Air", "50 Air", "25 Air", "25 N2", "50 N2", "25 N2" }, frames.Select(f => f.Item1).Where((f, i) => i == 0 || f != frames[i - 1].Item1));
                Assert.Equal(2, frames.Skip(1).Where((f, i) => f.Item2 < frames[i].Item2).Count());
            }
            Assert.True(Until(() => !log.IsLogging));
            var rows = File.ReadAllLines(Directory.GetFiles(log.LogToDirectory).Single());
            Assert.Contains(rows, r => r.Contains("N2"));
            Assert.True(rows.Length > 10);
            Assert.Empty(errors);
        }

        [Fact]
        public void Stop_CancelsTheRun_AndTheSetPointGoesToZero()
        {
            var (script, view) = StartScript(33);
            Find<Button>(view, "stopButton").PerformClick();
            Assert.True(Until(() => Events(view).Any(e => e.EndsWith("Script canceled"))));
            Assert.True(Until(() => device.LastSetPoint == 0m));
            Assert.False(script.IsRunning);
            Assert.False(log.IsLogging);
        }

        [Fact]
        public void DeviceGoingOffline_StopsTheRun()
        {
            var (script, view) = StartScript(34);
            sim.ToggleSilence();
            Assert.True(Until(() => Events(view).Any(e => e.EndsWith("Script canceled"))));
            Assert.False(script.IsRunning || script.IsOnline);
            Assert.False(Find<Button>(view, "startButton").Enabled);
            Assert.True(Until(() => controller.DockableWindow.Controls.OfType<ListBox>().Single().Items.Cast<object>().Any(i => i.ToString() == "Purge 34 (offline)")));
        }

        [Fact]
        public void EditingARunningScript_IsRefused()
        {
            var (script, view) = StartScript(35);
            var boxes = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    boxes++;
                    box.Close();
                }
            };
            timer.Start();
            controller.DockableWindow.SelectedItem = script;
            Click("Edit");
            timer.Stop();
            Assert.Equal(1, boxes);
            Assert.Empty(Open<NewScriptView>());
        }

        [Fact]
        public void ExportThenImport_GivesTheSameScript()
        {
            Start(36);
            var script = AddScript("Purge 36");
            var file = Path.GetTempFileName();
            // What Export and Import do with the file the user picks in their dialogs.
            using (var fs = new FileStream(file, FileMode.Create))
                new DataContractSerializer(typeof(Script)).WriteObject(fs, script);
            Script copy;
            using (var fs = new FileStream(file, FileMode.Open))
            using (var reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
                copy = (Script)new DataContractSerializer(typeof(Script)).ReadObject(reader, true);
            copy.Rebuild(ViewItemFactory.Factory.Logs, devices.Devices);

            Assert.Equal(new object[] { script.Name, 2, 1d }, new object[] { copy.Name, copy.Loops, copy.LoopWaitTime });
            Assert.Same(log, copy.LogToRun);
            Assert.Equal(script.Commands.Select(c => c.Time + c.Description), copy.Commands.Select(c => c.Time + c.Description));
            Assert.All(copy.Commands, c => Assert.Same(device, c.Device));
            Assert.True(copy.CanRunCommands);
        }

        [Fact]
        public void RemovingAScript_ClosesItsRunAndEditWindows()
        {
            Start(37);
            var script = AddScript("Purge 37");
            OpenRunWindow(script);
            Click("Edit");
            Assert.Single(Open<NewScriptView>());
            Click("Remove");
            Assert.True(Until(() => !Open<ScriptView>().Any() && !Open<NewScriptView>().Any()));
            Assert.DoesNotContain(script, ViewItemFactory.Factory.Scripts);
        }
    }
}
