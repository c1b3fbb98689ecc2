/*
 * Runs one script in a window. ScriptWorkItem keeps an executor and a ScriptView and hands the
 * executor to the view on each Show. The view subscribes to the executor's events and turns each
 * one into a status line and a timed list entry, marshalled to the window's thread by SafeInvoke.
 * The Start and Stop buttons follow IsScriptRunning and the script's CanRunCommands.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cyvira.Devices.Common.Events;
using Cyvira.Scripting;
using Cyvira.Winforms;
using FlowVision.ScriptingModule.Properties;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;

namespace FlowVision.ScriptingModule
{
    /// <summary>
    /// A script's run window, driven by the executor in State["ScriptExecutor"]. While a run is
    /// going on its executor stays, so Stop reaches it; terminating (the script is removed) stops it.
    /// </summary>
    public class ScriptWorkItem : WorkItem
    {
        private ScriptView _view;
        private ScriptExecutor _executor;

        public void Show(IWorkspace parentWorkspace)
        {
            // A running executor wins over whatever State holds now and is written back into it.
            // Otherwise the executor in State is taken up.
            if (_executor != null && _executor.IsScriptRunning)
                State["ScriptExecutor"] = _executor;
            else
                _executor = (ScriptExecutor)State["ScriptExecutor"];
            // A closed window disposes the view, so a new view is built and the disposed one is
            // dropped from Items first.
            if (_view == null || _view.IsDisposed)
            {
                if (_view != null)
                    Items.Remove(_view);
                _view = Items.AddNew<ScriptView>();
            }
            // The setter ignores the executor it already has, so showing again adds no second set
            // of handlers.
            _view.Executor = _executor;
            parentWorkspace.Show(_view);
        }

        protected override void OnTerminating()
        {
            // The executor is null if the work item ends before its first Show.
            _executor?.Stop();
            base.OnTerminating();
        }
    }

    /// <summary>
    /// Starts and stops a script and shows what its executor reports.
    /// </summary>
    [SmartPart]
    public class ScriptView : UserControl, ISmartPartInfoProvider
    {
        private ScriptExecutor _executor;
        private Label statusLabel;
        private Label nextLabel;
        private ListBox eventsList;
        private Button startButton;
        private Button stopButton;

        public ScriptView()
        {
            InitializeComponent();
        }

        public ScriptExecutor Executor
        {
            get { return _executor; }
            set
            {
                // Returning on the same instance keeps every report from appearing twice.
                if (_executor == value)
                    return;
                _executor = value;
                value.OnScriptStarted += (s, e) => Report("Script started at " + e.Data.ToLongTimeString());
                value.OnCommandRunning += (s, e) => Report("Running " + e.Command.Description + " on " + e.Command.Device);
                value.OnCommandFinished += (s, e) => Report(e.Data == "" ? "Command finished" : "Command finished: " + e.Data);
                // Item1 is the wait, Item2 a zero-based loop index and Item3 the loop count. For
                // example, 2.5 s, 0 and 3 give "Next command in 2.5 s, loop 1 of 3". A count below
                // 1 shows an infinity sign.
                value.OnNextCommandUpdate += (s, e) => nextLabel.SafeText(string.Format("Next command in {0:0.0} s, loop {1} of {2}",
                    e.Data.Item1.TotalSeconds, e.Data.Item2 + 1, e.Data.Item3 < 1 ? "\u221e" : e.Data.Item3.ToString()));
                value.OnWaiting += (s, e) => Report("Waiting " + e.Data + " s before the next loop");
                value.OnScriptCompleted += (s, e) => Report("Loop completed at " + e.EndDate.ToLongTimeString());
                value.OnCanceling += (s, e) => Report("Script canceled");
                value.OnScriptError += (s, e) => Report("Error: " + e.Data.GetBaseException().Message);
                // Any property change reports null while running, which only refreshes the
                // buttons. Once not running it reports "Script stopped".
                value.PropertyChanged += (s, e) => Report(value.IsScriptRunning ? null : "Script stopped");
                // Changes to the script itself, such as its commands or devices, decide whether
                // Start is allowed.
                value.ScriptToRun.PropertyChanged += (s, e) => this.SafeInvoke(UpdateButtons);
                UpdateButtons();
            }
        }

        /// <summary>
        /// Shows the text (none: null) as the status and in the list, and the buttons again.
        /// </summary>
        private void Report(string text)
        {
            this.SafeInvoke(() =>
            {
                // The buttons are refreshed even when there is no text to show.
                UpdateButtons();
                if (text == null)
                    return;
                statusLabel.Text = text;
                eventsList.Items.Add(DateTime.Now.ToString("HH:mm:ss.f ") + text);
                // Scrolls so the newest entry stays in view.
                eventsList.TopIndex = eventsList.Items.Count - 1;
            });
        }

        private void UpdateButtons()
        {
            startButton.Enabled = !Executor.IsScriptRunning && Executor.ScriptToRun.CanRunCommands;
            stopButton.Enabled = Executor.IsScriptRunning;
            // While running, nextLabel keeps the countdown from OnNextCommandUpdate. Once stopped
            // it is cleared, or says why Start is disabled.
            if (!Executor.IsScriptRunning)
                nextLabel.Text = Executor.ScriptToRun.CanRunCommands ? "" : "The script has no commands or a device is offline.";
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // Disabled at once so a second click cannot start again before the executor's first
            // event refreshes the buttons.
            startButton.Enabled = false;
            eventsList.Items.Clear();
            Executor.Start();
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            Executor.Stop();
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // With no executor yet, the title ends in "Run Script - ".
            return new WindowSmartPartInfo
            {
                Title = "Run Script - " + Executor?.ScriptToRun,
                Description = "Run Script",
                Width = 480,
                Height = 400,
                Icon = Resources.scripts_icon
            };
        }

        private void InitializeComponent()
        {
            this.statusLabel = new Label();
            this.nextLabel = new Label();
            this.eventsList = new ListBox();
            this.startButton = new Button();
            this.stopButton = new Button();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Font = new Font(this.Font, FontStyle.Bold);
            this.statusLabel.Location = new Point(8, 8);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(460, 18);
            this.statusLabel.Text = "Ready";
            // 
            // nextLabel
            // 
            this.nextLabel.Location = new Point(8, 30);
            this.nextLabel.Name = "nextLabel";
            this.nextLabel.Size = new Size(460, 18);
            // 
            // eventsList
            // 
            this.eventsList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.eventsList.IntegralHeight = false;
            this.eventsList.Location = new Point(8, 54);
            this.eventsList.Name = "eventsList";
            this.eventsList.Size = new Size(464, 304);
            // 
            // startButton
            // 
            this.startButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.startButton.Location = new Point(316, 366);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(75, 26);
            this.startButton.Text = "Start";
            this.startButton.Click += new EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.stopButton.Location = new Point(397, 366);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new Size(75, 26);
            this.stopButton.Text = "Stop";
            this.stopButton.Click += new EventHandler(this.stopButton_Click);
            // 
            // ScriptView
            // 
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.nextLabel);
            this.Controls.Add(this.eventsList);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.stopButton);
            this.Name = "ScriptView";
            this.Size = new Size(480, 400);
            this.ResumeLayout(false);
        }
    }
}
