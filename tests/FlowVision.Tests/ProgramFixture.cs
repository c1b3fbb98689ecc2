using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cyvira.Devices.CommunicationProviders;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.Shell;
using Microsoft.Practices.CompositeUI;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>Tests that start the program share its static state, so they run one at a time.</summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection { }

    /// <summary>
    /// Starts the program through ShellForm.Start (what Main runs after the licence check) on a
    /// data directory, shows its window and pumps its messages while a test waits. Message boxes
    /// are closed as they open (a timer runs inside their modal loop) and counted.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        private readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer { Interval = 100 };

        public ProgramFixture(string dataDirectory = null)
        {
            DataDirectory = dataDirectory ?? Path.Combine(Path.GetTempPath(), "fv-" + Guid.NewGuid().ToString("N"));
            // The providers are shared by the whole process; a program starts without the ones
            // other tests left there (this collection runs after them, alone).
            var left = new LowLevelDeviceCommunicationProviderFactory(false);
            left.Providers.ToList().ForEach(left.RemoveProvider);
            Window = ShellForm.Start(DataDirectory);
            Window.Show();
            boxCloser.Tick += (s, e) => Forms().Where(f => f.GetType().Name == "MessageBoxForm").ToList().ForEach(f => { MessageBoxes++; f.Close(); });
            boxCloser.Start();
            WaitFor(() => false, 300);
        }

        public string DataDirectory { get; }
        public ShellForm Window { get; }
        public WorkItem Root => Window.RootWorkItem;
        public int MessageBoxes { get; private set; }

        /// <summary>Pumps messages until the condition holds or the time is up; returns the condition.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// A file's lines, read while a log may be appending to it: File.ReadAllLines shares the file
        /// for reading only, so under Mono the log's next append fails with a sharing violation.
        /// </summary>
        public static string[] ReadLines(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Deletes the folder of a log that is writing: a row appended while the files are deleted
        /// makes the folder not empty, so it is deleted again until it is gone.
        /// </summary>
        public static void DeleteLogFolder(string path)
        {
            while (Directory.Exists(path))
                try { Directory.Delete(path, true); } catch (IOException) { }
        }

        public static IEnumerable<Form> Forms() => Application.OpenForms.Cast<Form>().ToList();

        /// <summary>The first control of type T in the open windows that matches.</summary>
        public static T Find<T>(Func<T, bool> match = null) where T : Control
        {
            IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
            return Forms().SelectMany(All).OfType<T>().FirstOrDefault(c => match == null || match(c));
        }

        /// <summary>A module's list window by its title.</summary>
        public static DockableWindow List(string title) => Find<DockableWindow>(d => d.GetSmartPartInfo(null).Title == title);

        /// <summary>The texts the list window shows.</summary>
        public static string[] Shown(DockableWindow list) => Find<ListBox>(l => l.Parent == list).Items.Cast<object>().Select(i => i.ToString()).ToArray();

        public static void Click(DockableWindow list, string button) => list.Buttons.Cast<ToolStripItem>().First(b => b.Text == button).PerformClick();

        /// <summary>
        /// Starts the program on a copy of the data directory in which a first run (made once, kept in
        /// seeded) added the terminal on the port and found that many devices there.
        /// </summary>
        public static ProgramFixture StartOnACopy(ref string seeded, string port, int devices)
        {
            if (seeded == null)
                using (var first = new ProgramFixture())
                {
                    Click(List("Terminals"), "Add");
                    Find<ComboBox>(c => c.Name == "portBox").Text = port;
                    Find<ComboBox>(c => c.Name == "baudBox").SelectedItem = "19200";
                    Find<Button>(b => b.Text == "Save" && b.Parent is TerminalModule.ConfigureTerminalView).PerformClick();
                    Assert.True(WaitFor(() => ViewItemFactory.Factory.Devices.Count == devices, 40000));
                    seeded = first.DataDirectory;
                }
            var dir = Path.Combine(Path.GetTempPath(), "fv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(seeded, "*.xml"))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return new ProgramFixture(dir);
        }

        /// <summary>Closes the window (it saves) and starts the program again on the same directory.</summary>
        public ProgramFixture Restart()
        {
            Dispose();
            return new ProgramFixture(DataDirectory);
        }

        public void Dispose()
        {
            if (!Window.IsDisposed)
                Window.Close();
            WaitFor(() => false, 200);
            boxCloser.Dispose();
        }
    }
}
