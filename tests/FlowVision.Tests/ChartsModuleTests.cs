using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure.Exceptions;
using FlowVision.ChartingModule;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.WinForms;
using Xunit;
using ZedGraphControl = ZedGraph.ZedGraphControl;

namespace FlowVision.Tests
{
    /// <summary>
    /// The program with the Charts module loaded, its UI thread, and devices A and B on the simulator.
    /// </summary>
    public sealed class ChartsProgram : IDisposable
    {
        private readonly Simulator sim = new Simulator("COM61");
        public readonly List<ExceptionDisplayData> Errors = new List<ExceptionDisplayData>();
        public Form Main;
        public ModuleController Controller;
        public DeviceWrapper A, B;

        public ChartsProgram()
        {
            ExceptionViewer.GlobalExceptionViewer = new ExceptionViewer(null, Errors.Add);
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Main = new Form();
                Main.Load += (s, e) => ready.Set();
                Application.Run(Main);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.Wait();
            var providers = new LowLevelDeviceCommunicationProviderFactory(false);
            var devices = new DeviceFactory(providers, new StaticUnitProvider().GetUnits());
            ViewItemFactory.Factory.DeviceFactory = devices;
            A = new DeviceWrapper(devices.GetDevice("A", 61, 19200));
            B = new DeviceWrapper(devices.GetDevice("B", 61, 19200));
            ViewItemFactory.Factory.Devices.AddRange(new[] { A, B });
            devices.StartPollingDevices();
            On(() =>
            {
                var root = new WorkItem();
                root.Items.Add(providers, "CommunicationProviderFactory");
                root.Items.Add(providers, "COMPortFactory");
                root.Items.Add(devices, "DeviceFactory");
                root.Workspaces.Add(new WindowWorkspace(Main), "MainWorkspace");
                root.LoadModule<Module>();
                Controller = root.WorkItems.OfType<ControlledWorkItem<ModuleController>>().Single().Controller;
                return 0;
            });
        }

        public T On<T>(Func<T> f) => (T)Main.Invoke(f);

        public void Wait(Func<bool> done)
        {
            for (var i = 0; i < 100 && !On(done); i++)
                Thread.Sleep(100);
            Assert.True(On(done));
        }

        public Form Window(string title) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);

        public ListBox List => Controller.DockableWindow.Controls.OfType<ListBox>().Single();

        public void Click(string button, Chart selected = null) => On(() =>
        {
            Controller.DockableWindow.SelectedItem = selected;
            Controller.DockableWindow.Buttons.Cast<ToolStripItem>().Single(b => b.Text == button).PerformClick();
            return 0;
        });

        public Control Editor(string title) => Window(title).Controls.OfType<NewChartView>().Single();

        /// <summary>Adds a series to the open editor, as a user picks device, reading and colour.</summary>
        public void AddSeries(Control editor, DeviceWrapper device, MeasurementType reading) => On(() =>
        {
            ((ComboBox)editor.Controls["deviceCombo"]).SelectedItem = device;
            ((ComboBox)editor.Controls["readingCombo"]).SelectedItem = reading;
            ((Button)editor.Controls["addButton"]).PerformClick();
            return 0;
        });

        public Chart NewChart(string name)
        {
            Click("Add");
            On(() =>
            {
                var editor = Editor("New Chart");
                editor.Controls["nameBox"].Text = name;
                editor.Controls["unitsBox"].Text = "SCCM";
                AddSeries(editor, A, MeasurementType.MassFlow);
                AddSeries(editor, B, MeasurementType.MassFlow);
                ((Button)editor.Controls["saveButton"]).PerformClick();
                return 0;
            });
            return ViewItemFactory.Factory.Charts.Single(c => c.Name == name);
        }

        /// <summary>Opens the chart as a double click does and returns its graph.</summary>
        public ZedGraphControl Open(Chart chart)
        {
            On(() =>
            {
                Controller.DockableWindow.SelectedItem = chart;
                Controller.DockableWindow.OpenSelected();
                return 0;
            });
            return On(() => Window(chart.Name).Controls.OfType<ChartView>().Single().Controls.OfType<ZedGraphControl>().Single());
        }

        public void Dispose()
        {
            ViewItemFactory.Factory.DeviceFactory.StopPollingDevices();
            On(() => { Main.Close(); return 0; });
            sim.Dispose();
        }
    }

    public class ChartsModuleTests : IClassFixture<ChartsProgram>
    {
        private readonly ChartsProgram p;

        public ChartsModuleTests(ChartsProgram program) { p = program; }

        private int[] Counts(ZedGraphControl g) => p.On(() => g.GraphPane.CurveList.Select(c => c.Points.Count).ToArray());

        [Fact]
        public void NewChartOfAAndBMassFlow_ShowsBothCurvesFollowingTheSetPoint()
        {
            var chart = p.NewChart("Flows");
            Assert.Null(p.On(() => p.Window("New Chart")));
            Assert.Contains(chart, p.On(() => p.List.Items.Cast<object>().ToList()));
            Assert.Equal(new[] { p.A.InternalDevice, p.B.InternalDevice }, chart.ChartSeries.Select(s => s.Device));

            var graph = p.Open(chart);
            Assert.Equal(new[] { "A MassFlow", "B MassFlow" }, p.On(() => graph.GraphPane.CurveList.Select(c => c.Label.Text).ToArray()));
            p.Wait(() => Counts(graph).All(n => n > 3));
            p.A.InternalDevice.ChangeSetPointUnits(40m);
            p.Wait(() => graph.GraphPane.CurveList.All(c => Math.Abs(c.Points[c.Points.Count - 1].Y - 40) < 1));
            Assert.Empty(p.Errors);
        }

        [Fact]
        public void PauseChartData_StopsNewPoints()
        {
            var graph = p.Open(p.NewChart("Paused"));
            p.Wait(() => Counts(graph).All(n => n > 1));
            var pause = p.On(() => graph.Parent.Controls.OfType<CheckBox>().Single(c => c.Text == "Pause Chart Data"));
            var before = p.On(() => { pause.Checked = true; return Counts(graph); });
            Thread.Sleep(1000);
            Assert.Equal(before, Counts(graph));
            p.On(() => pause.Checked = false);
            p.Wait(() => Counts(graph).Zip(before, (n, b) => n > b).All(x => x));
        }

        [Fact]
        public void EditingAChart_ClosesItsLiveWindowAndChangesIt()
        {
            var chart = p.NewChart("Before");
            p.Open(chart);
            p.Click("Edit", chart);
            Assert.Null(p.On(() => p.Window("Before")));
            p.On(() =>
            {
                var editor = p.Editor("Edit Chart Before");
                editor.Controls["nameBox"].Text = "After";
                var series = (ListBox)editor.Controls["seriesList"];
                series.SelectedIndex = 0;
                ((Button)editor.Controls["removeButton"]).PerformClick();
                ((Button)editor.Controls["saveButton"]).PerformClick();
                return 0;
            });
            Assert.Equal("After", chart.Name);
            Assert.Equal(p.B.InternalDevice, chart.ChartSeries.Single().Device);
            Assert.Equal(new[] { "B MassFlow" }, p.On(() => p.Open(chart).GraphPane.CurveList.Select(c => c.Label.Text).ToArray()));
            Assert.Empty(p.Errors);
        }

        [Fact]
        public void RemovingAChart_TakesItOffTheList()
        {
            var chart = p.NewChart("Gone");
            p.Click("Remove", chart);
            Assert.DoesNotContain(chart, ViewItemFactory.Factory.Charts);
            Assert.DoesNotContain(chart, p.On(() => p.List.Items.Cast<object>().ToList()));
        }
    }
}
