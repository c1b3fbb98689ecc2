/*
 * Drives the Charts module of the running program through its WinForms controls, with the
 * simulator on COM7 answering as devices A and B. StartWithDevices adds the terminal and waits for
 * both devices. NewChart fills in the chart editor and returns the saved chart, and Open selects a
 * chart and returns its graph, which is found by pane title. The tests then check the curves,
 * pausing, editing, removal and reloading after a restart. Each test runs in the "Program"
 * collection, so it runs against a single running program.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cyvira.Devices;
using FlowVision.ChartingModule;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.TerminalModule;
using Xunit;
using ZedGraphControl = ZedGraph.ZedGraphControl;

namespace FlowVision.Tests
{
    /// <summary>The Charts module in the program, with the simulator's A and B on COM7.</summary>
    [Collection("Program")]
    public class ChartsModuleTests
    {
        /// <summary>
        /// Looked up anew on each access rather than stored, so after program.Restart the lookup
        /// searches the program that is running now.
        /// </summary>
        private static DockableWindow Charts => ProgramFixture.List("Charts");

        /// <summary>
        /// WinForms returns null for a name it does not hold, so a missing control gives null here;
        /// a control of another type throws InvalidCastException.
        /// </summary>
        private static T Control<T>(Control view, string name) where T : Control => (T)view.Controls[name];

        /// <summary>Starts the program and adds the terminal COM7, as a new user does; waits for A and B.</summary>
        private static ProgramFixture StartWithDevices()
        {
            var program = new ProgramFixture();
            ProgramFixture.Click(ProgramFixture.List("Terminals"), "Add");
            ProgramFixture.Find<ComboBox>(c => c.Name == "portBox").Text = "COM7";
            ProgramFixture.Find<Button>(b => b.Text == "Save" && b.Parent is ConfigureTerminalView).PerformClick();
            // Waits up to 40 seconds for exactly two devices; any other count, or no devices in
            // time, fails the test at this point.
            Assert.True(ProgramFixture.WaitFor(() => ViewItemFactory.Factory.Devices.Count == 2, 40000));
            return program;
        }

        /// <summary>Add, a name, units SCCM, a mass flow series of each device, Save.</summary>
        internal static Chart NewChart(string name, params string[] devices)
        {
            ProgramFixture.Click(Charts, "Add");
            var editor = ProgramFixture.Find<NewChartView>();
            editor.Controls["nameBox"].Text = name;
            editor.Controls["unitsBox"].Text = "SCCM";
            foreach (var id in devices)
            {
                // Single throws unless exactly one loaded device has this identifier. Each id adds
                // one mass flow series, so NewChart("Gone") with no ids saves a chart with no
                // series.
                Control<ComboBox>(editor, "deviceCombo").SelectedItem = ViewItemFactory.Factory.Devices.Single(d => d.InternalDevice.DeviceIdentifier == id);
                Control<ComboBox>(editor, "readingCombo").SelectedItem = MeasurementType.MassFlow;
                Control<Button>(editor, "addButton").PerformClick();
            }
            Control<Button>(editor, "saveButton").PerformClick();
            // The chart is found by name, so two charts with the same name would make Single
            // throw.
            return ViewItemFactory.Factory.Charts.Single(c => c.Name == name);
        }

        /// <summary>Opens the chart as a double click does; its graph.</summary>
        internal static ZedGraphControl Open(Chart chart)
        {
            Charts.SelectedItem = chart;
            Charts.OpenSelected();
            // The new graph is matched by its pane title, which must equal the chart name.
            return ProgramFixture.Find<ZedGraphControl>(g => g.GraphPane.Title.Text == chart.Name);
        }

        /// <summary>
        /// Both helpers read CurveList in order, so the arrays line up with the chart's series
        /// order, A before B.
        /// </summary>
        private static int[] Counts(ZedGraphControl graph) => graph.GraphPane.CurveList.Select(c => c.Points.Count).ToArray();

        private static string[] Curves(ZedGraphControl graph) => graph.GraphPane.CurveList.Select(c => c.Label.Text).ToArray();

        [Fact]
        public void NewChartOfAAndBMassFlow_ShowsBothCurvesOnTheUiThread_FollowingASetPointSentInTheTerminal()
        {
            using (new Simulator("COM7"))
            using (StartWithDevices())
            {
                var chart = NewChart("Flows", "A", "B");
                Assert.Null(ProgramFixture.Find<NewChartView>());
                Assert.Equal(new[] { "Flows" }, ProgramFixture.Shown(Charts));

                var graph = Open(chart);
                // The test thread is taken as the UI thread. onUi is and-ed on each event, so one
                // event raised off this thread, or with another sender, makes it false for good;
                // if no event fires it stays true.
                var ui = Thread.CurrentThread;
                var onUi = true;
                chart.ChartSeries.ForEach(s => s.OnPointsUpdated += (o, e) => onUi &= Thread.CurrentThread == ui && o == s);
                Assert.Equal(new[] { "A MassFlow", "B MassFlow" }, Curves(graph));
                // Each curve needs more than three points before the set point is sent, so the
                // later check looks at fresh points.
                Assert.True(ProgramFixture.WaitFor(() => Counts(graph).All(n => n > 3)));
                var terminals = ProgramFixture.List("Terminals");
                terminals.SelectedItem = ViewItemFactory.Factory.Terminals.Single();
                terminals.OpenSelected();
                ProgramFixture.Find<TerminalView>().Send("A 25600");
                // Both curves must end within 1 of 40. B is included because in the simulator B's
                // mass flow follows A's set point, as DeviceTests checks with 25.5.
                Assert.True(ProgramFixture.WaitFor(() => graph.GraphPane.CurveList.All(c => Math.Abs(c.Points[c.Points.Count - 1].Y - 40) < 1)));
                Assert.True(onUi);
            }
        }

        [Fact]
        public void PauseChartData_StopsNewPoints_UntilUnchecked()
        {
            using (new Simulator("COM7"))
            using (StartWithDevices())
            {
                var graph = Open(NewChart("Paused", "A", "B"));
                Assert.True(ProgramFixture.WaitFor(() => Counts(graph).All(n => n > 1)));
                var pause = ProgramFixture.Find<CheckBox>(c => c.Text == "Pause Chart Data");
                pause.Checked = true;
                // Snapshot of the counts just after pausing. The WaitFor below never succeeds and
                // is used only as a one-second delay, so its result is ignored.
                var before = Counts(graph);
                ProgramFixture.WaitFor(() => false, 1000);
                Assert.Equal(before, Counts(graph));
                pause.Checked = false;
                // Zip pairs each curve with its own count from before, so every curve must gain
                // points once unchecked.
                Assert.True(ProgramFixture.WaitFor(() => Counts(graph).Zip(before, (n, b) => n > b).All(x => x)));
            }
        }

        [Fact]
        public void EditingAChart_ClosesItsLiveWindowAndChangesIt()
        {
            using (new Simulator("COM7"))
            using (StartWithDevices())
            {
                var chart = NewChart("Before", "A", "B");
                var graph = Open(chart);
                Charts.SelectedItem = chart;
                ProgramFixture.Click(Charts, "Edit");
                // The open graph must be disposed before the editor is used; graph stays the old,
                // closed control.
                Assert.True(ProgramFixture.WaitFor(() => graph.IsDisposed));
                var editor = ProgramFixture.Find<NewChartView>();
                editor.Controls["nameBox"].Text = "After";
                // Index 0 is the A series, so removing it leaves only B.
                Control<ListBox>(editor, "seriesList").SelectedIndex = 0;
                Control<Button>(editor, "removeButton").PerformClick();
                Control<Button>(editor, "saveButton").PerformClick();

                Assert.Equal(new[] { "After" }, ProgramFixture.Shown(Charts));
                Assert.Equal("B", chart.ChartSeries.Single().Device.DeviceIdentifier);
                // Opening again builds a new graph, which must show only the remaining B curve.
                Assert.Equal(new[] { "B MassFlow" }, Curves(Open(chart)));
            }
        }

        [Fact]
        public void RemovingAChart_TakesItOffTheList()
        {
            // No simulator and no terminal here: the chart has no series, and only the list and
            // factory are checked.
            using (new ProgramFixture())
            {
                var chart = NewChart("Gone");
                Assert.Single(ProgramFixture.Shown(Charts));
                Charts.SelectedItem = chart;
                ProgramFixture.Click(Charts, "Remove");
                Assert.Empty(ProgramFixture.Shown(Charts));
                Assert.Empty(ViewItemFactory.Factory.Charts);
            }
        }

        [Fact]
        public void Charts_AreKeptAcrossRuns_AndBoundToTheLoadedDevices()
        {
            using (new Simulator("COM7"))
            {
                var program = StartWithDevices();
                NewChart("Kept", "A", "B");
                // Restart returns a disposable for the new run, which this using ends; the chart
                // below is the one loaded from saved data.
                using (program.Restart())
                {
                    var chart = ViewItemFactory.Factory.Charts.Single();
                    Assert.Equal(new[] { "Kept" }, ProgramFixture.Shown(Charts));
                    // The series must hold the loaded device instances themselves, in the same
                    // order as the factory's devices.
                    Assert.Equal(ViewItemFactory.Factory.Devices.Select(d => d.InternalDevice), chart.ChartSeries.Select(s => s.Device));
                    var graph = Open(chart);
                    Assert.True(ProgramFixture.WaitFor(() => Counts(graph).All(n => n > 1)));
                }
            }
        }
    }
}
