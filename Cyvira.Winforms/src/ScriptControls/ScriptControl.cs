/*
 * Edits one script through its input controls. Setting Script fills the fields from it, clamping
 * loop count and wait to the up-down ranges, and picks its log in the log box. Setting Logs
 * rebuilds that box and picks the log again, so either property may be set first. Nothing is
 * written back until Save, which checks the name, copies each field to the script and raises
 * OnScriptSaved. Errors from the command editor and from Save show in the red label.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cyvira.Devices;
using Cyvira.Logging;
using Cyvira.Scripting;

namespace Cyvira.Winforms.ScriptControls
{
    /// <summary>
    /// Edits a script: its name, loop count, wait between loops and the log to run (from Logs), and
    /// its commands through the embedded ScriptCommandContol. Save writes the fields to the script
    /// and raises OnScriptSaved; errors are shown in the control.
    /// </summary>
    public class ScriptControl : UserControl
    {
        private IScript _Script;
        private ObservableCollection<ILog> _Logs;

        private Label nameLabel;
        private Label loopsLabel;
        private Label waitLabel;
        private Label logLabel;
        private Label errorLabel;
        private TextBox nameTextBox;
        private NumericUpDown loopsUpDown;
        private NumericUpDown waitUpDown;
        private ComboBox logComboBox;
        private ScriptCommandContol commandControl;
        private Button saveButton;

        public event EventHandler OnScriptSaved;

        public ScriptControl()
        {
            InitializeComponent();
            commandControl.OnError += (o, e) => errorLabel.Text = e.Data;
        }

        public IScript Script
        {
            get { return _Script; }
            set
            {
                _Script = value;
                commandControl.Script = value;
                if (value != null)
                    value.Commands.ListChanged += (o, e) => errorLabel.SafeText("");
                nameTextBox.Text = value?.Name ?? "";
                // Clamped to 0..1,000,000 because the up-down rejects out-of-range values: a null
                // script shows 1, Loops -3 shows 0 and 2,000,000 shows 1,000,000.
                loopsUpDown.Value = Math.Min(Math.Max(value?.Loops ?? 1, 0), (int)loopsUpDown.Maximum);
                // Same for the wait, 0..86400 seconds: null gives 0 and 90000 gives 86400.
                waitUpDown.Value = Math.Min((decimal)Math.Max(value?.LoopWaitTime ?? 0, 0), waitUpDown.Maximum);
                SelectLog();
            }
        }

        /// <summary>
        /// The logs offered as the log to run, after "&lt;None&gt;".
        /// </summary>
        public ObservableCollection<ILog> Logs
        {
            get { return _Logs; }
            set
            {
                _Logs = value;
                logComboBox.Items.Clear();
                logComboBox.Items.Add(new ComboItem<ILog>(null));
                foreach (var log in value ?? Enumerable.Empty<ILog>())
                    logComboBox.Items.Add(new ComboItem<ILog>(log) { Text = log.Label });
                SelectLog();
            }
        }

        public ObservableCollection<IDeviceExtended> Devices
        {
            get { return commandControl.Devices; }
            set { commandControl.Devices = value; }
        }

        private void SelectLog()
        {
            // Picks the item whose value is the script's LogToRun, compared by reference. With no
            // match it falls back to the first item, the entry added for none, and with no items
            // it selects nothing.
            logComboBox.SelectedItem = logComboBox.Items.Cast<ComboItem<ILog>>().FirstOrDefault(i => i.Value == _Script?.LogToRun)
                ?? logComboBox.Items.Cast<object>().FirstOrDefault();
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            if (Script == null)
                return;
            // A blank or whitespace-only name stops the save before any field is written, so the
            // script stays unchanged.
            if (string.IsNullOrWhiteSpace(nameTextBox.Text))
            {
                errorLabel.Text = "Please enter a name for the script.";
                nameTextBox.Focus();
                return;
            }
            errorLabel.Text = "";
            Script.Name = nameTextBox.Text.Trim();
            Script.Loops = (int)loopsUpDown.Value;
            Script.LoopWaitTime = (double)waitUpDown.Value;
            Script.LogToRun = (logComboBox.SelectedItem as ComboItem<ILog>)?.Value;
            OnScriptSaved?.Invoke(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            this.nameLabel = new Label();
            this.loopsLabel = new Label();
            this.waitLabel = new Label();
            this.logLabel = new Label();
            this.errorLabel = new Label();
            this.nameTextBox = new TextBox();
            this.loopsUpDown = new NumericUpDown();
            this.waitUpDown = new NumericUpDown();
            this.logComboBox = new ComboBox();
            this.commandControl = new ScriptCommandContol();
            this.saveButton = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.loopsUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.waitUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // labels
            // 
            this.nameLabel.Location = new Point(3, 11);
            this.nameLabel.Size = new Size(140, 13);
            this.nameLabel.Text = "Name:";
            this.loopsLabel.Location = new Point(3, 37);
            this.loopsLabel.Size = new Size(140, 13);
            this.loopsLabel.Text = "Loops (0 = forever):";
            this.waitLabel.Location = new Point(3, 63);
            this.waitLabel.Size = new Size(140, 13);
            this.waitLabel.Text = "Wait between loops (s):";
            this.logLabel.Location = new Point(3, 89);
            this.logLabel.Size = new Size(140, 13);
            this.logLabel.Text = "Log to run:";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new Point(150, 8);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new Size(330, 20);
            this.nameTextBox.TabIndex = 0;
            // 
            // loopsUpDown
            // 
            this.loopsUpDown.Location = new Point(150, 34);
            this.loopsUpDown.Maximum = 1000000;
            this.loopsUpDown.Name = "loopsUpDown";
            this.loopsUpDown.Size = new Size(90, 20);
            this.loopsUpDown.TabIndex = 1;
            // 
            // waitUpDown
            // 
            this.waitUpDown.DecimalPlaces = 1;
            this.waitUpDown.Location = new Point(150, 60);
            this.waitUpDown.Maximum = 86400;
            this.waitUpDown.Name = "waitUpDown";
            this.waitUpDown.Size = new Size(90, 20);
            this.waitUpDown.TabIndex = 2;
            // 
            // logComboBox
            // 
            this.logComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.logComboBox.Location = new Point(150, 86);
            this.logComboBox.Name = "logComboBox";
            this.logComboBox.Size = new Size(330, 21);
            this.logComboBox.TabIndex = 3;
            // 
            // commandControl
            // 
            this.commandControl.Location = new Point(0, 114);
            this.commandControl.Name = "commandControl";
            this.commandControl.TabIndex = 4;
            // 
            // errorLabel
            // 
            this.errorLabel.ForeColor = Color.Crimson;
            this.errorLabel.Location = new Point(3, 524);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new Size(420, 30);
            // 
            // saveButton
            // 
            this.saveButton.Location = new Point(430, 520);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(80, 23);
            this.saveButton.TabIndex = 5;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new EventHandler(this.saveButton_Click);
            // 
            // ScriptControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.loopsLabel);
            this.Controls.Add(this.loopsUpDown);
            this.Controls.Add(this.waitLabel);
            this.Controls.Add(this.waitUpDown);
            this.Controls.Add(this.logLabel);
            this.Controls.Add(this.logComboBox);
            this.Controls.Add(this.commandControl);
            this.Controls.Add(this.errorLabel);
            this.Controls.Add(this.saveButton);
            this.Name = "ScriptControl";
            this.Size = new Size(532, 557);
            ((System.ComponentModel.ISupportInitialize)(this.loopsUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.waitUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
