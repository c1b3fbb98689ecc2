/*
 * Tests the flow prover F from COM71 inside the running program, through its text log, a live
 * chart and a script. The constructor starts the simulator, starts the program on a copy of the
 * seeded data, and waits until F is online with its first frame. Dispose closes the program before
 * the simulator. Chart and script setup reuse the helpers of ChartsModuleTests and
 * ScriptsModuleTests. Each test ends by requiring that no message box was shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cyvira.Devices;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Xunit;
using ZedGraph;

namespace FlowVision.Tests
{
    /// <summary>
    /// The flow prover F of the device stand-in (--fp) on COM71 in the program: its text log, live
    /// chart and script. The first test adds the terminal (F is found); each test then starts the
    /// program on a copy of that data directory, so F is loaded as a saved device.
    /// </summary>
    [Collection("Program")]
    public class FlowProverTests : IDisposable
    {
        /// <summary>
        /// Kept static because xUnit creates a new instance for each test; it is passed by ref so
        /// the first test's seeding is reused by the tests after it.
        /// </summary>
        private static string seeded;
        /// <summary>
        /// The field initializer runs before the constructor body, so the simulator is up before
        /// the program starts.
        /// </summary>
        private readonly Simulator sim = new Simulator("COM71", fp: true);
        private readonly ProgramFixture program;
        private readonly IDeviceExtended prover;

        public FlowProverTests()
        {
            program = ProgramFixture.StartOnACopy(ref seeded, "COM71", 1);
            prover = ViewItemFactory.Factory.Devices.Single().InternalDevice;
            // Waits until F is both online and has delivered a flow prover frame, so every test
            // starts with data.
            Assert.True(ProgramFixture.WaitFor(() => prover.IsOnline && prover.LastDataFrameFP != null));
        }

        public void Dispose()
        {
            // The program is disposed first, while the simulator is still answering.
            program.Dispose();
            sim.Dispose();
        }

        private static T Find<T>(string name) where T : Control => ProgramFixture.Find<T>(c => c.Name == name);

        [Fact]
        public void TextLogInTheFPLayout_WritesTheProversFrames_AndItsMeasurementToTheMeasurementFile()
        {
            var logs = ProgramFixture.List("Logs");
            var folder = Path.Combine(program.DataDirectory, "logs");
            ProgramFixture.Click(logs, "Add");
            Find<TextBox>("nameBox").Text = "Prover";
            Find<CheckedListBox>("devicesList").SetItemChecked(0, true);
            Find<TextBox>("folderBox").Text = folder;
            Find<TextBox>("fileBox").Text = "frames";
            Find<CheckBox>("fpBox").Checked = true;
            Find<TextBox>("fpFileBox").Text = "measurement";
            Find<Button>("saveButton").PerformClick();
            logs.SelectedItem = ViewItemFactory.Factory.Logs.Single(l => l.Name == "Prover");
            ProgramFixture.Click(logs, "Start/Stop");

            prover.FPStartMeasurement(1);
            // Each call lists the folder again, and Single requires exactly one file whose name
            // starts with the given prefix.
            string[] Rows(string name) => ProgramFixture.ReadLines(Directory.GetFiles(folder, name + "*").Single());
            // A completed measurement row shows 00:00:00 remaining.
            Assert.True(ProgramFixture.WaitFor(() => Rows("measurement").Any(r => r.StartsWith("F,1,00:00:00,Completed,"))));
            Assert.StartsWith("Device,Measurement ID,Time Remaining,Measurement Status,Absolute Pressure,", Rows("measurement")[0]);
            // A Measuring row one second before the end carries the same values as F's polled
            // frame.
            Assert.Contains(Rows("measurement"), r => r.StartsWith("F,1,00:00:01,Measuring,14.9,0.2,14.7,24.8,Probe,2.8,2.7,45,"));
            Assert.StartsWith("Device,Absolute Pressure,Gauge Pressure,Barometric Pressure,Temperature,Temperature Source,", Rows("frames")[0]);
            // Row 0 is the header, so the first data row is row 1.
            Assert.StartsWith("F,14.9,0.2,14.7,24.8,Probe,2.8,2.7,45,", Rows("frames")[1]);
            Assert.Equal(0, program.MessageBoxes);
        }

        [Fact]
        public void LiveChart_PlotsTheProversFrames_AndMarksAMeasurementCompletedWhileItIsOpen()
        {
            var graph = ChartsModuleTests.Open(ChartsModuleTests.NewChart("Prover", "F"));
            Assert.True(ProgramFixture.WaitFor(() => graph.GraphPane.CurveList.Single().Points.Count > 1));
            // The curve plots mass flow, which is 2.7 in F's frame.
            Assert.Equal(2.7, graph.GraphPane.CurveList.Single().Points[0].Y);

            prover.FPStartMeasurement(1);
            // A measurement adds three objects, a point, a line and a point, all at the curve's
            // height of 2.7.
            Assert.True(ProgramFixture.WaitFor(() => graph.GraphPane.GraphObjList.Count == 3));
            var marks = graph.GraphPane.GraphObjList;
            Assert.Equal(new[] { typeof(PointObj), typeof(LineObj), typeof(PointObj) }, marks.Select(m => m.GetType()));
            Assert.All(marks, m => Assert.Equal(2.7, m.Location.Y));
            // The two points must lie 0.5 to 4 apart in X for a one-second measurement.
            Assert.InRange(marks[2].Location.X - marks[0].Location.X, 0.5, 4);
            Assert.Equal(0, program.MessageBoxes);
        }

        [Fact]
        public void Script_TaresTheProver_ThenDisplaysItsFrame()
        {
            var script = ScriptsModuleTests.AddScript("Prove", 1, null, prover, "0|Tare|", "1|Display Data|");
            var view = ScriptsModuleTests.OpenRunWindow(script);
            ((Button)view.Controls.Find("startButton", true).Single()).PerformClick();
            Assert.True(ProgramFixture.WaitFor(() => ScriptsModuleTests.Events(view).Any(e => e.Contains("Loop completed"))));
            // The Display Data step logs the frame F returned after the tare.
            Assert.Contains(ScriptsModuleTests.Events(view), e => e.EndsWith("Command finished: F +014.90 +000.20 +014.70 +025.00 +024.80 0 +02.500 +02.400 +45.0"));
            Assert.Equal(0, program.MessageBoxes);
        }
    }
}
