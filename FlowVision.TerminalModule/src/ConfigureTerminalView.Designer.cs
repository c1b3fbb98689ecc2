namespace FlowVision.TerminalModule
{
	partial class ConfigureTerminalView
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label portLabel;
		private System.Windows.Forms.ComboBox portBox;
		private System.Windows.Forms.Label baudLabel;
		private System.Windows.Forms.ComboBox baudBox;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button cancelButton;

		private void InitializeComponent()
		{
			this.portLabel = new System.Windows.Forms.Label();
			this.portBox = new System.Windows.Forms.ComboBox();
			this.baudLabel = new System.Windows.Forms.Label();
			this.baudBox = new System.Windows.Forms.ComboBox();
			this.saveButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// portLabel
			// 
			this.portLabel.AutoSize = true;
			this.portLabel.Location = new System.Drawing.Point(12, 15);
			this.portLabel.Name = "portLabel";
			this.portLabel.Text = "Port";
			// 
			// portBox
			// 
			this.portBox.Location = new System.Drawing.Point(80, 12);
			this.portBox.Name = "portBox";
			this.portBox.Size = new System.Drawing.Size(200, 21);
			this.portBox.TabIndex = 0;
			// 
			// baudLabel
			// 
			this.baudLabel.AutoSize = true;
			this.baudLabel.Location = new System.Drawing.Point(12, 45);
			this.baudLabel.Name = "baudLabel";
			this.baudLabel.Text = "Baud rate";
			// 
			// baudBox
			// 
			this.baudBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.baudBox.Items.AddRange(new object[] { "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
			this.baudBox.Location = new System.Drawing.Point(80, 42);
			this.baudBox.Name = "baudBox";
			this.baudBox.Size = new System.Drawing.Size(200, 21);
			this.baudBox.TabIndex = 1;
			this.baudBox.SelectedItem = "19200";
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(124, 80);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(75, 23);
			this.saveButton.TabIndex = 2;
			this.saveButton.Text = "Save";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(205, 80);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// ConfigureTerminalView
			// 
			this.Controls.Add(this.portLabel);
			this.Controls.Add(this.portBox);
			this.Controls.Add(this.baudLabel);
			this.Controls.Add(this.baudBox);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.cancelButton);
			this.Name = "ConfigureTerminalView";
			this.Size = new System.Drawing.Size(300, 120);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
