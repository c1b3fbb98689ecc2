/*
 * Drives the whole program through ProgramFixture as a user would: AddTerminal clicks Add in the
 * Terminals list, fills the port and baud boxes and saves, and the facts then wait for the list,
 * the device factory, the port or the data files to change. Each fact starts its own program on a
 * fresh data directory, and those using COM7 start a simulator first so the port exists when the
 * terminal opens it. The Program collection keeps these facts from running in parallel with each
 * other, since they share the static ViewItemFactory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Cyvira.Devices.CommunicationProviders;
using FlowVision.Infrastructure.Interface;
using FlowVision.Shell;
using FlowVision.TerminalModule;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>The program's start, and the Terminals module with the simulator on COM7.</summary>
    [Collection("Program")]
    public class ShellTests
    {
        /// <summary>
        /// A new Guid in each name means no terminals or licences saved by another run are found
        /// there.
        /// </summary>
        private static string NewDirectory() => Path.Combine(Path.GetTempPath(), "fv-" + Guid.NewGuid().ToString("N"));

        /// <summary>What a new user does: Add, the port name and baud typed in, Save.</summary>
        private static void AddTerminal(string port)
        {
            ProgramFixture.Click(ProgramFixture.List("Terminals"), "Add");
            ProgramFixture.Find<ComboBox>(c => c.Name == "portBox").Text = port;
            ProgramFixture.Find<ComboBox>(c => c.Name == "baudBox").SelectedItem = "19200";
            ProgramFixture.Find<Button>(b => b.Text == "Save" && b.Parent is ConfigureTerminalView).PerformClick();
        }

        /// <summary>
        /// Identifiers are sorted before comparing, so the order in which A and B are found does
        /// not matter.
        /// </summary>
        private static bool DevicesFound() => ViewItemFactory.Factory.Devices.Select(d => d.InternalDevice.DeviceIdentifier).OrderBy(i => i).SequenceEqual(new[] { "A", "B" });

        [Fact]
        public void Start_RefusesWithoutALicence_ThenShowsTheWindowAndTheTerminalsList()
        {
            var dir = NewDirectory();
            // On an empty directory neither a cancelled prompt (null) nor a made-up name and key
            // passes; ProgramFixture then starts the program past this check.
            Assert.False(Program.CheckLicence(Program.Licences(dir), () => null));
            Assert.False(Program.CheckLicence(Program.Licences(dir), () => Tuple.Create("Some User", "ABCDE-FGHIJ-KLMNO-PQRST")));

            using (var program = new ProgramFixture(dir))
            {
                Assert.True(program.Window.Visible);
                Assert.Empty(ProgramFixture.Shown(ProgramFixture.List("Terminals")));
            }
        }

        [Fact]
        public void NewUser_AddsCOM7_TheTerminalIsListed_DevicesAAndBAreFoundAndPolled()
        {
            using (new Simulator("COM7"))
            using (var program = new ProgramFixture())
            {
                AddTerminal("COM7");
                // The list shows a terminal as its port and baud joined by a hyphen.
                Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Shown(ProgramFixture.List("Terminals")).SequenceEqual(new[] { "COM7-19200" })));
                // Finding the devices can take longer than the default 10 seconds, so this wait
                // allows 40.
                Assert.True(ProgramFixture.WaitFor(DevicesFound, 40000));
                var polled = false;
                // The handler is attached only after discovery, so this checks that polling goes
                // on, with a poll expected within 3 seconds.
                ViewItemFactory.Factory.Devices[0].InternalDevice.OnPollCompleted += (s, e) => polled = true;
                Assert.True(ProgramFixture.WaitFor(() => polled, 3000));
            }
        }

        [Fact]
        public void Console_SendsALine_AndShowsTheFrame()
        {
            using (new Simulator("COM7"))
            using (var program = new ProgramFixture())
            {
                AddTerminal("COM7");
                var list = ProgramFixture.List("Terminals");
                Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Shown(list).Length == 1));
                list.SelectedItem = ViewItemFactory.Factory.Terminals[0];
                list.OpenSelected();
                var console = ProgramFixture.Find<TerminalView>();

                console.Send("A");

                // The output echoes the sent line after "> " and then the device's reply frame;
                // \r? accepts either line ending.
                Assert.Matches(new Regex(@"> A\r?\nA \+014\.70 \+025\.00 "), console.Output);
            }
        }

        [Fact]
        public void RemovedTerminal_ClosesItsPort_AndStaysRemovedAfterARestart()
        {
            using (new Simulator("COM7"))
            {
                var program = new ProgramFixture();
                AddTerminal("COM7");
                Assert.True(ProgramFixture.WaitFor(DevicesFound, 40000));
                var terminal = ViewItemFactory.Factory.Terminals.Single();
                var list = ProgramFixture.List("Terminals");
                list.SelectedItem = terminal;

                ProgramFixture.Click(list, "Remove");

                // Remove is not awaited, so messages are pumped for a second before the list, the
                // port and the factory are checked.
                ProgramFixture.WaitFor(() => false, 1000);
                Assert.Empty(ProgramFixture.Shown(list));
                Assert.False(terminal.CommunicationProvider.SerialPort.IsOpen);
                Assert.Empty(ViewItemFactory.Factory.Devices);
                // Restart closes the window, which saves, and starts again on the same directory;
                // reassigning program lets the using dispose the new instance.
                using (program = program.Restart())
                {
                    Assert.Empty(ProgramFixture.Shown(ProgramFixture.List("Terminals")));
                    // An empty provider list after the restart shows the removal was saved, not
                    // only taken off the screen.
                    Assert.Empty(program.Root.Items.Get<ICommunicationProviderFactory>("CommunicationProviderFactory").Providers);
                }
            }
        }

        [Fact]
        public void EmptyPortName_FailsInSaveDataProvidersParse_TheUserSeesIt_AndTheProgramGoesOn()
        {
            using (var program = new ProgramFixture())
            {
                AddTerminal("");

                // The fixture's timer closed and counted the box; errors.txt then holds the outer
                // message, the inner parse error and the method that failed.
                Assert.Equal(1, program.MessageBoxes);
                var errors = File.ReadAllText(Path.Combine(program.DataDirectory, "errors.txt"));
                Assert.Contains("Message: Unable to save the terminal.", errors);
                Assert.Contains("Message: Input string was not in a correct format.", errors);
                Assert.Contains("ConfigureTerminalViewPresenter.SaveDataProvider", errors);
                // The configure view stays open and the window is still shown, so the program goes
                // on with no terminal listed.
                Assert.NotNull(ProgramFixture.Find<ConfigureTerminalView>());
                Assert.True(program.Window.Visible);
                Assert.Empty(ProgramFixture.Shown(ProgramFixture.List("Terminals")));
            }
        }
    }
}
