using System.Drawing;
using System.Windows.Forms;

namespace FlowVision.DataLoggingModule
{
    partial class NewDataLogView
    {
        private System.ComponentModel.IContainer components = null;
        private Label nameLabel, typeLabel, devicesLabel, startLabel, folderLabel, fileLabel, extensionLabel, delimiterLabel, fpFileLabel;
        private TextBox nameBox, folderBox, fileBox, extensionBox, delimiterBox, fpFileBox;
        private CheckBox fpBox;
        private ComboBox typeCombo;
        private CheckedListBox devicesList;
        private RadioButton manualRadio, withApplicationRadio, bySizeRadio, byTimeRadio;
        private GroupBox textGroup, sinkGroup;
        private Panel splitPanel;
        private NumericUpDown splitValue;
        private PropertyGrid sinkGrid;
        private Button testButton, createTableButton, saveButton;

        private static Label NewLabel(string text, int x, int y) =>
            new Label { Text = text, Location = new Point(x, y + 3), AutoSize = true };

        private void InitializeComponent()
        {
            this.nameLabel = NewLabel("Name", 12, 12);
            this.nameBox = new TextBox { Name = "nameBox", Location = new Point(120, 12), Size = new Size(300, 20) };
            this.typeLabel = NewLabel("Log type", 12, 42);
            this.typeCombo = new ComboBox { Name = "typeCombo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 42), Size = new Size(300, 21) };
            this.devicesLabel = NewLabel("Devices", 12, 72);
            this.devicesList = new CheckedListBox { Name = "devicesList", CheckOnClick = true, Location = new Point(120, 72), Size = new Size(300, 94) };
            this.startLabel = NewLabel("Start", 12, 176);
            this.manualRadio = new RadioButton { Name = "manualRadio", Text = "Manually", Location = new Point(120, 176), AutoSize = true };
            this.withApplicationRadio = new RadioButton { Name = "withApplicationRadio", Text = "With the application", Location = new Point(240, 176), AutoSize = true };

            this.textGroup = new GroupBox { Name = "textGroup", Text = "Text file", Location = new Point(12, 206), Size = new Size(606, 190) };
            this.folderLabel = NewLabel("Folder", 10, 22);
            this.folderBox = new TextBox { Name = "folderBox", Location = new Point(108, 22), Size = new Size(480, 20) };
            this.fileLabel = NewLabel("File name", 10, 52);
            this.fileBox = new TextBox { Name = "fileBox", Location = new Point(108, 52), Size = new Size(200, 20) };
            this.extensionLabel = NewLabel("Extension", 10, 82);
            this.extensionBox = new TextBox { Name = "extensionBox", Location = new Point(108, 82), Size = new Size(80, 20) };
            this.delimiterLabel = NewLabel("Delimiter", 10, 112);
            this.delimiterBox = new TextBox { Name = "delimiterBox", Location = new Point(108, 112), Size = new Size(80, 20) };
            this.fpBox = new CheckBox { Name = "fpBox", Text = "Flow prover layout, with a measurement file", Location = new Point(240, 82), AutoSize = true };
            this.fpFileLabel = NewLabel("Measurement file", 240, 112);
            this.fpFileBox = new TextBox { Name = "fpFileBox", Location = new Point(370, 112), Size = new Size(218, 20), Enabled = false };
            this.splitPanel = new Panel { Name = "splitPanel", Location = new Point(6, 140), Size = new Size(590, 40) };
            this.bySizeRadio = new RadioButton { Name = "bySizeRadio", Text = "Split by size (KB)", Location = new Point(4, 10), AutoSize = true };
            this.byTimeRadio = new RadioButton { Name = "byTimeRadio", Text = "Split by time (minutes)", Location = new Point(160, 10), AutoSize = true };
            this.splitValue = new NumericUpDown { Name = "splitValue", Minimum = 1, Maximum = 10000000, Location = new Point(340, 8), Size = new Size(100, 20) };
            this.splitPanel.Controls.AddRange(new Control[] { this.bySizeRadio, this.byTimeRadio, this.splitValue });
            this.textGroup.Controls.AddRange(new Control[] { this.folderLabel, this.folderBox, this.fileLabel, this.fileBox,
                this.extensionLabel, this.extensionBox, this.delimiterLabel, this.delimiterBox, this.fpBox, this.fpFileLabel, this.fpFileBox, this.splitPanel });

            this.sinkGroup = new GroupBox { Name = "sinkGroup", Text = "Database", Location = new Point(12, 206), Size = new Size(606, 370), Visible = false };
            this.sinkGrid = new PropertyGrid { Name = "sinkGrid", ToolbarVisible = false, Location = new Point(10, 20), Size = new Size(586, 306) };
            this.testButton = new Button { Name = "testButton", Text = "Test Connection", Location = new Point(10, 334), Size = new Size(120, 26) };
            this.createTableButton = new Button { Name = "createTableButton", Text = "Create Table", Location = new Point(140, 334), Size = new Size(120, 26) };
            this.sinkGroup.Controls.AddRange(new Control[] { this.sinkGrid, this.testButton, this.createTableButton });

            this.saveButton = new Button { Name = "saveButton", Text = "Save", Location = new Point(518, 594), Size = new Size(100, 26) };

            this.SuspendLayout();
            this.AutoScroll = true;
            this.Controls.AddRange(new Control[] { this.nameLabel, this.nameBox, this.typeLabel, this.typeCombo, this.devicesLabel,
                this.devicesList, this.startLabel, this.manualRadio, this.withApplicationRadio, this.textGroup, this.sinkGroup, this.saveButton });
            this.Name = "NewDataLogView";
            this.Size = new Size(630, 640);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
