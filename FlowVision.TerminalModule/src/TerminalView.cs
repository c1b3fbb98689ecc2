using System;
using System.Drawing;
using System.Windows.Forms;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.TerminalModule.Properties;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;

namespace FlowVision.TerminalModule
{
	/// <summary>
	/// A console on a terminal: each line typed is sent to the terminal's port, ended by a
	/// carriage return, and the reply lines are shown below it.
	/// </summary>
	[SmartPart]
	public class TerminalView : UserControl, ISmartPartInfoProvider
	{
		private readonly TextBox output = new TextBox { Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
		private readonly TextBox input = new TextBox { Dock = DockStyle.Fill };
		private readonly Button sendButton = new Button { Text = "Send", Dock = DockStyle.Right };

		public TerminalView()
		{
			var bottom = new Panel { Dock = DockStyle.Bottom, Height = 24 };
			bottom.Controls.Add(input);
			bottom.Controls.Add(sendButton);
			Controls.Add(output);
			Controls.Add(bottom);
			Size = new Size(500, 350);
			sendButton.Click += (s, e) => SendInput();
			input.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; SendInput(); } };
		}

		public Terminal Terminal { get; set; }

		public string Output => output.Text;

		private void SendInput()
		{
			var line = input.Text;
			input.Clear();
			Send(line);
		}

		/// <summary>
		/// Sends the line and shows the replies, or the error when none came.
		/// </summary>
		public void Send(string line)
		{
			string reply;
			try
			{
				var provider = Terminal?.CommunicationProvider ?? throw new InvalidOperationException("The terminal's port is closed.");
				reply = provider.TransactDataAll(line + "\r").Replace("\r", Environment.NewLine);
			}
			catch (Exception ex)
			{
				reply = "! " + ex.Message + Environment.NewLine;
			}
			output.AppendText("> " + line + Environment.NewLine + reply);
		}

		public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
		{
			var title = "Terminal - " + Terminal?.Name;
			return new WindowSmartPartInfo { Title = title, Description = title, Width = 500, Height = 350, Icon = Resources.terminal_icon };
		}
	}
}
