/*
 * Provides a WinForms editor for the timed commands of a script: a list view shows every command
 * ordered by time, and a form below it adds a new command or edits the selected one. Script and
 * Devices are set from outside. Each rebinds its control and subscribes to change events so the
 * view follows later edits. Selecting a row loads that command into the form. Add/Save validates
 * each field through the command's string indexer, which returns a message, and reports failures
 * through OnError. The device combo decides which action types are offered. The ChangeGas action
 * swaps the free-text parameters box for a gas picker.
 */
using Cyvira.Devices;
using Cyvira.Devices.Common.Events;
using Cyvira.Infrastructure.Extensions;
using Cyvira.Scripting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Cyvira.Winforms.ScriptControls
{
    /// <summary>
    /// Holds the list and form controls plus the script, device collection and selected command
    /// they share; the selected command decides whether the form adds or edits.
    /// </summary>
    public class ScriptCommandContol : UserControl
    {
        #region Private fields

        private ObservableCollection<IDeviceExtended> _Devices;
        private IScript _Script;
        /// <summary>
        /// Null means the form is in add mode; it is set from the list view selection and cleared
        /// after a save or cancel.
        /// </summary>
        private ScriptCommand _SelectedCommand;

        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private BindingSource scriptCommandBindingSource;
        private ComboBox deviceComboBox;
        private TextBox actionParametersStringTextBox;
        private ComboBox actionTypeComboBox;
        private TextBox timeTextBox;
        private Button addOrSaveButton;
        private Button cancelButton;
        private Label deviceLabel;
        private Label actionParametersStringLabel;
        private Label actionTypeLabel;
        private Label timeLabel;
        private ComboBox gasComboBox;
        private Button removeButton;
        private Panel panel2;
        private Panel panel1;

        #endregion

        #region Public properties

        /// <summary>
        /// Event to capture any error messages sent from this control.
        /// </summary>
        public event EventHandler<EventArgs<string>> OnError;

        /// <summary>
        /// Collection of devices that will be added to this script.
        /// </summary>
        public ObservableCollection<IDeviceExtended> Devices
        {
            get { return _Devices; }
            set
            {
                // The change handler is attached only when a different, non-null collection is
                // set. Setting the same instance again adds no second handler. A collection that
                // has been replaced no longer rebinds the combo.
                if (value != null && _Devices != value)
                {
                    value.CollectionChanged += (o, ex) =>
                    {
                        if (_Devices == value)
                            BindDevicesToCombo(value);
                    };
                }

                _Devices = value;
                BindDevicesToCombo(_Devices);
            }
        }

        /// <summary>
        /// The script containing the commands that can be edited.
        /// </summary>
        public IScript Script
        {
            get { return _Script; }
            set
            {
                _Script = value;
                if (_Script != null)
                {
                    BindToCommands(Script.Commands);

                    // Every later change to the command list rebuilds the list view from scratch,
                    // so code that edits Commands does not need to touch listView1.
                    Script.Commands.ListChanged += (o, ex) =>
                    {
                        BindToCommands(Script.Commands);
                    };
                }
            }
        }

        /// <summary>
        /// The currently selected command.
        /// </summary>
        private ScriptCommand SelectedCommand
        {
            get { return _SelectedCommand; }
            set
            {
                // A non-null command switches the form to edit mode and shows its device, action
                // and gas, which Save writes back. Null switches it to add mode with time "0" and
                // leaves the combos as they are.
                _SelectedCommand = value;
                if (_SelectedCommand != null)
                {
                    timeTextBox.Text = _SelectedCommand.Time.ToString();
                    actionParametersStringTextBox.Text = _SelectedCommand.ActionParametersString;
                    SetSelectedDevice(_SelectedCommand.Device);
                    actionTypeComboBox.SelectedItem = _SelectedCommand.ActionType.GetEnumDescription();
                    int gas;
                    if (_SelectedCommand.ActionType == ActionType.ChangeGas && int.TryParse(_SelectedCommand.ActionParameters.FirstOrDefault(), out gas))
                        gasComboBox.SelectedValue = gas;

                    addOrSaveButton.Text = "Save";
                    cancelButton.Visible = true;
                    removeButton.Visible = true;
                }
                else
                {
                    timeTextBox.Text = "0";
                    actionParametersStringTextBox.Text = "";

                    addOrSaveButton.Text = "Add";
                    cancelButton.Visible = false;
                    removeButton.Visible = false;
                }
            }
        }

        #endregion

        #region Construction

        public ScriptCommandContol()
        {
            InitializeComponent();
            SelectedCommand = null;
            // Until a device is picked, every action type is offered; FilterActionsBasedOnDevice
            // later narrows this list.
            actionTypeComboBox.DataSource = EnumExtensions.GetEnumDescriptions(typeof(ActionType));

            // Takes the first selected row, whose Tag holds its command, and removes that command
            // from the script after a Yes answer; the list view is rebuilt by the Commands change
            // handler, not here.
            Action remove = () =>
                {
                    if (listView1.SelectedItems.Count > 0 && MessageBox.Show("Are you sure you want to remove this command?", "Confirm Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        var c = (ScriptCommand)listView1.SelectedItems[0].Tag;
                        Script.Commands.Remove(c);
                        Script.Commands.Sort();
                    }
                };

            // Keeps the selected row highlighted while focus is in the edit fields, so the user
            // can see which command is being edited.
            listView1.HideSelection = false;
            listView1.KeyDown += (sender, e) =>
                {
                    if (e.KeyCode == Keys.Delete)
                        remove();
                };

            removeButton.Click += (sender, e) =>
                {
                    remove();
                };

            // Clicking empty space or deselecting clears SelectedCommand, which returns the form
            // to add mode.
            listView1.SelectedIndexChanged += (sender, e) =>
                {
                    if (listView1.SelectedItems.Count > 0)
                        SelectedCommand = (ScriptCommand)listView1.SelectedItems[0].Tag;
                    else
                        SelectedCommand = null;
                };

            deviceComboBox.SelectedIndexChanged += (o, ex) =>
                {
                    FilterActionsBasedOnDevice();
                };
        }

        /// <summary>
        /// Clears the list view, then adds one row per command in ascending Time order without
        /// reordering the underlying list. For example, commands at times 5, 0 and 2 appear as 0,
        /// 2, 5. Each row keeps its command in Tag so selection and removal map back to it.
        /// </summary>
        private void BindToCommands(ScriptCommandList commands)
        {
            if (commands != null)
            {
                listView1.SafeInvoke(() =>
                {
                    listView1.Items.Clear();
                });

                foreach (ScriptCommand c in commands.OrderBy(c => c.Time))
                {
                    // A command with no device shows "?"; an offline device gets " (!)" and a
                    // crimson row.
                    string txt = c.Device == null ? "?" : c.Device.ToString();
                    var color = Color.Black;

                    if (c.Device != null && !c.Device.IsOnline)
                    {
                        txt += " (!)";
                        color = Color.Crimson;
                    }

                    var itm = new ListViewItem(new[] { c.Time.ToString(), txt, c.Description }) { ForeColor = color, Tag = c };

                    listView1.SafeInvoke(() =>
                    {
                        listView1.Items.Add(itm);
                    });
                }
            }
        }

        /// <summary>
        /// Binds the list of devices to the combobox for selection when adding a command.
        /// </summary>
        private void BindDevicesToCombo(ObservableCollection<IDeviceExtended> devices)
        {
            // Clearing and refilling means the combo always mirrors the current collection, and an
            // empty or null collection leaves it empty with nothing selected.
            deviceComboBox.Items.Clear();

            if (devices != null && devices.Any())
            {
                devices.ToList().ForEach(d =>
                {
                    deviceComboBox.Items.Add(new ComboItem<IDeviceExtended>(d));
                });

                if (SelectedCommand != null)
                    SetSelectedDevice(SelectedCommand.Device);
                else
                    deviceComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Matches by reference against the stored device in each item; if no item holds the
        /// device, the current selection is left unchanged.
        /// </summary>
        private void SetSelectedDevice(IDeviceExtended selectedDevice)
        {
            foreach (var item in deviceComboBox.Items)
            {
                var comboItem = item as ComboItem<IDeviceExtended>;
                if (comboItem != null && comboItem.Value == selectedDevice)
                {
                    deviceComboBox.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Replacing the action DataSource resets its selection, so in edit mode the command's own
        /// action type is selected again afterwards.
        /// </summary>
        private void FilterActionsBasedOnDevice()
        {
            if (deviceComboBox.SelectedItem != null)
            {
                var actions = ScriptCommand.GetAvailableActions(((ComboItem<IDeviceExtended>)deviceComboBox.SelectedItem).Value);

                actionTypeComboBox.DataSource = actions.GetEnumDescriptions();
                if (SelectedCommand != null)
                {
                    actionTypeComboBox.SelectedItem = SelectedCommand.ActionType.GetEnumDescription();
                }
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Writes the form into either the selected command or a new one. Fields are checked in
        /// order: time, device, action type, parameters. The first non-empty message from the
        /// command's indexer stops the save. An existing command gets each field assigned before
        /// its check, so a failure partway leaves the earlier fields already changed. A new command
        /// is only added to the script once every check passes.
        /// </summary>
        private void addOrSaveButton_Click(object sender, EventArgs e)
        {
            if (this.Script == null)
            {
                Error("The script object has not been set.");
                return;
            }

            try
            {

                ScriptCommand c = SelectedCommand;
                var newCommand = false;

                if (c == null)
                {
                    c = new ScriptCommand(Script);
                    newCommand = true;
                }

                double t = -1;

                if (double.TryParse(timeTextBox.Text, out t))
                {
                    c.Time = t;
                    var msg = c["Time"];

                    if (msg.Length > 0)
                    {
                        Error(msg);
                        timeTextBox.Focus();
                        return;
                    }
                }
                else
                {
                    Error("Please enter a valid time.");
                    timeTextBox.Focus();
                    return;
                }

                c.Device = ((ComboItem<IDeviceExtended>)deviceComboBox.SelectedItem).Value;
                var deviceMsg = c["Device"];

                if (deviceMsg.Length > 0)
                {
                    Error(deviceMsg);
                    return;
                }

                c.ActionType = actionTypeComboBox.SelectedItem.ToString().GetEnumFromDescription<ActionType>();
                var actionMsg = c["ActionType"];

                if (actionMsg.Length > 0)
                {
                    Error(actionMsg);
                    return;
                }

                if (actionParametersStringTextBox.Visible)
                {
                    c.ActionParametersString = actionParametersStringTextBox.Text;
                    var paramsMsg = c["ActionParameters"];

                    if (paramsMsg.Length > 0)
                    {
                        Error(paramsMsg);
                        return;
                    }
                }
                else
                {
                    // The gas parameters are the gas number, a comma and space, then the selected
                    // item's text; gas number 3 gives "3, " followed by that text.
                    c.ActionParametersString =gasComboBox.SelectedValue.ToString()+", "+ gasComboBox.SelectedItem.ToString();
                    var paramsMsg = c["ActionParameters"];

                    if (paramsMsg.Length > 0)
                    {
                        Error(paramsMsg);
                        return;
                    }
                    
                }

                if (newCommand)
                {
                    Script.Commands.Add(c);
                    // Sorting after the add keeps Commands in time order; the list view itself is
                    // reordered by BindToCommands anyway.
                    Script.Commands.Sort();
                }

                SelectedCommand = null;
                // Prepares the next entry one time unit later; saving at time 2.5 leaves "3.5" in
                // the time box.
                timeTextBox.Text = (t + 1).ToString();

            }
            catch (Exception ex)
            {
                Error(ex.Message);
            }

        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            SelectedCommand = null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// When nothing is subscribed to OnError, the message is dropped silently.
        /// </summary>
        private void Error(string error)
        {
            if (this.OnError != null)
                this.OnError(this, new EventArgs<string>(error));
        }



        #endregion
        /// <summary>
        /// Wraps a device for a combo box, and shows the device's text as captured when the item
        /// was built.
        /// </summary>
        private class ComboItem
        {
            public string Text { get; set; }
            public IDeviceExtended Value { get; set; }

            public ComboItem(IDeviceExtended device)
            {
                this.Value = device;
                this.Text = device.ToString();
            }

            public override string ToString()
            {
                return Text;
            }
        }
        /// <summary>
        /// Fills the gas picker from the selected device's AvailableGasses, showing ShortGasName
        /// and using GasNumber as SelectedValue, which Add/Save reads. DropDownList stops free-text
        /// entry. Without a selected device the picker keeps its old contents.
        /// </summary>
        private void PopulateGasList()
        {
            var selectedDevice = (deviceComboBox.SelectedItem as ComboItem<IDeviceExtended>)?.Value;
           if(selectedDevice == null)
                return;
            gasComboBox.DataSource = selectedDevice.AvailableGasses;
            gasComboBox.DisplayMember = "ShortGasName";
            gasComboBox.ValueMember = "GasNumber";
            gasComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// The gas picker and parameters box sit at the same position, so only one is shown; which
        /// one is visible decides how Add/Save builds the parameter string.
        /// </summary>
        private void actionTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(actionTypeComboBox.SelectedItem.ToString().GetEnumFromDescription<ActionType>()==ActionType.ChangeGas)
            {
                gasComboBox.Visible = true;
                actionParametersStringTextBox.Visible = false;
                PopulateGasList();
            }
            else
            {
                actionParametersStringTextBox.Visible = true;
                gasComboBox.Visible = false;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Disposes the designer's component container, which owns the binding source, before the
        /// base control cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the list view sits in the top panel and the edit form in the bottom
        /// one. Several controls are bound to a binding source whose data source is the
        /// ScriptCommand type, while the code above copies values between the controls and commands
        /// by hand.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.deviceLabel = new Label();
            this.actionParametersStringLabel = new Label();
            this.actionTypeLabel = new Label();
            this.timeLabel = new Label();
            this.listView1 = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.deviceComboBox = new ComboBox();
            this.scriptCommandBindingSource = new BindingSource(this.components);
            this.actionParametersStringTextBox = new TextBox();
            this.actionTypeComboBox = new ComboBox();
            this.timeTextBox = new TextBox();
            this.addOrSaveButton = new Button();
            this.removeButton = new Button();
            this.gasComboBox = new ComboBox();
            this.cancelButton = new Button();
            this.panel2 = new Panel();
            this.panel1 = new Panel();
            ((ISupportInitialize)(this.scriptCommandBindingSource)).BeginInit();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // deviceLabel
            // 
            this.deviceLabel.Location = new Point(22, 35);
            this.deviceLabel.Name = "deviceLabel";
            this.deviceLabel.Size = new Size(44, 13);
            this.deviceLabel.TabIndex = 16;
            this.deviceLabel.Text = "Device:";
            // 
            // actionParametersStringLabel
            // 
            this.actionParametersStringLabel.AutoSize = true;
            this.actionParametersStringLabel.Location = new Point(3, 83);
            this.actionParametersStringLabel.Name = "actionParametersStringLabel";
            this.actionParametersStringLabel.Size = new Size(63, 13);
            this.actionParametersStringLabel.TabIndex = 15;
            this.actionParametersStringLabel.Text = "Parameters:";
            // 
            // actionTypeLabel
            // 
            this.actionTypeLabel.Location = new Point(-1, 59);
            this.actionTypeLabel.Name = "actionTypeLabel";
            this.actionTypeLabel.Size = new Size(67, 13);
            this.actionTypeLabel.TabIndex = 13;
            this.actionTypeLabel.Text = "Action Type:";
            // 
            // timeLabel
            // 
            this.timeLabel.Location = new Point(33, 12);
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Size = new Size(33, 13);
            this.timeLabel.TabIndex = 11;
            this.timeLabel.Text = "Time:";
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Location = new Point(3, 3);
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(504, 218);
            this.listView1.TabIndex = 0;
            this.listView1.TabStop = false;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Time";
            this.columnHeader1.Width = 45;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Device";
            this.columnHeader2.Width = 211;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Action";
            this.columnHeader3.Width = 180;
            // 
            // deviceComboBox
            // 
            this.deviceComboBox.DataBindings.Add(new Binding("SelectedValue", this.scriptCommandBindingSource, "Device", true, DataSourceUpdateMode.OnPropertyChanged));
            this.deviceComboBox.FormattingEnabled = true;
            this.deviceComboBox.Location = new Point(72, 32);
            this.deviceComboBox.Name = "deviceComboBox";
            this.deviceComboBox.Size = new Size(408, 21);
            this.deviceComboBox.TabIndex = 1;
            // 
            // scriptCommandBindingSource
            // 
            this.scriptCommandBindingSource.DataSource = typeof(ScriptCommand);
            // 
            // actionParametersStringTextBox
            // 
            this.actionParametersStringTextBox.DataBindings.Add(new Binding("Text", this.scriptCommandBindingSource, "ActionParametersString", true, DataSourceUpdateMode.OnPropertyChanged));
            this.actionParametersStringTextBox.Location = new Point(72, 80);
            this.actionParametersStringTextBox.Name = "actionParametersStringTextBox";
            this.actionParametersStringTextBox.Size = new Size(408, 20);
            this.actionParametersStringTextBox.TabIndex = 3;
            // 
            // actionTypeComboBox
            // 
            this.actionTypeComboBox.DataBindings.Add(new Binding("Text", this.scriptCommandBindingSource, "ActionTypeString", true, DataSourceUpdateMode.OnPropertyChanged));
            this.actionTypeComboBox.FormattingEnabled = true;
            this.actionTypeComboBox.Location = new Point(72, 56);
            this.actionTypeComboBox.Name = "actionTypeComboBox";
            this.actionTypeComboBox.Size = new Size(408, 21);
            this.actionTypeComboBox.TabIndex = 2;
            this.actionTypeComboBox.SelectedIndexChanged += new EventHandler(this.actionTypeComboBox_SelectedIndexChanged);
            // 
            // timeTextBox
            // 
            this.timeTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.timeTextBox.DataBindings.Add(new Binding("Text", this.scriptCommandBindingSource, "Time", true, DataSourceUpdateMode.OnPropertyChanged));
            this.timeTextBox.Location = new Point(72, 9);
            this.timeTextBox.Name = "timeTextBox";
            this.timeTextBox.Size = new Size(148, 20);
            this.timeTextBox.TabIndex = 0;
            // 
            // addOrSaveButton
            // 
            this.addOrSaveButton.Location = new Point(413, 106);
            this.addOrSaveButton.Name = "addOrSaveButton";
            this.addOrSaveButton.Size = new Size(67, 23);
            this.addOrSaveButton.TabIndex = 4;
            this.addOrSaveButton.Text = "Add";
            this.addOrSaveButton.UseVisualStyleBackColor = true;
            this.addOrSaveButton.Click += new EventHandler(this.addOrSaveButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Location = new Point(267, 106);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new Size(67, 23);
            this.removeButton.TabIndex = 22;
            this.removeButton.TabStop = false;
            this.removeButton.Text = "Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Visible = false;
            // 
            // gasComboBox
            // 
            this.gasComboBox.FormattingEnabled = true;
            this.gasComboBox.Location = new Point(72, 80);
            this.gasComboBox.Name = "gasComboBox";
            this.gasComboBox.Size = new Size(121, 21);
            this.gasComboBox.TabIndex = 21;
            this.gasComboBox.Visible = false;
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(340, 106);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(67, 23);
            this.cancelButton.TabIndex = 20;
            this.cancelButton.TabStop = false;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.Controls.Add(this.removeButton);
            this.panel2.Controls.Add(this.timeLabel);
            this.panel2.Controls.Add(this.gasComboBox);
            this.panel2.Controls.Add(this.actionParametersStringTextBox);
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Controls.Add(this.actionParametersStringLabel);
            this.panel2.Controls.Add(this.actionTypeLabel);
            this.panel2.Controls.Add(this.addOrSaveButton);
            this.panel2.Controls.Add(this.deviceComboBox);
            this.panel2.Controls.Add(this.timeTextBox);
            this.panel2.Controls.Add(this.actionTypeComboBox);
            this.panel2.Controls.Add(this.deviceLabel);
            this.panel2.Location = new Point(6, 239);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(513, 155);
            this.panel2.TabIndex = 23;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.listView1);
            this.panel1.Location = new Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(516, 230);
            this.panel1.TabIndex = 24;
            // 
            // ScriptCommandContol
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "ScriptCommandContol";
            this.Size = new Size(522, 397);
            ((ISupportInitialize)(this.scriptCommandBindingSource)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
