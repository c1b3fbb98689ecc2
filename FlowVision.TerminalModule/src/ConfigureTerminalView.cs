/*
 * Holds the terminal's port settings form. Its presenter is injected, fills the port list when the
 * view loads, and receives the chosen port, baud rate and hosting form on Save, or a cancel call.
 */
using System;
using System.Windows.Forms;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure.Exceptions;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace FlowVision.TerminalModule
{
	[SmartPart]
	public partial class ConfigureTerminalView : UserControl, IConfigureTerminalView, ISmartPartInfoProvider
	{
		private ConfigureTerminalViewPresenter _presenter;

		public ConfigureTerminalView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// [CreateNew] has the work item build a new presenter during build-up. Every member but
		/// Dispose uses _presenter without a null check, so it must be set before the view loads.
		/// </summary>
		[CreateNew]
		public ConfigureTerminalViewPresenter Presenter
		{
			set
			{
				_presenter = value;
				_presenter.View = this;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			// The listed ports are Windows "COM<n>" names; on other systems the list is empty and
			// the name is typed.
			foreach (var port in _presenter.GetCOMPorts())
				portBox.Items.Add(port);
			_presenter.OnViewReady();
			base.OnLoad(e);
		}

		public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
		{
			return _presenter.GetSmartPartInfo(smartPartInfoType);
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			// A listed port is saved as "COM<n>", a typed name as typed.
			var port = portBox.SelectedItem is COMPort p ? "COM" + p.PortNumber : portBox.Text.Trim();
			try
			{
				// int.Parse throws on a blank or non-numeric baud rate, and the catch below shows
				// that like any other save failure.
				_presenter.SaveDataProvider(port, int.Parse(baudBox.Text), FindForm());
			}
			catch (Exception ex)
			{
				ExceptionViewer.GlobalExceptionViewer.Show("Unable to save the terminal.", ex);
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			_presenter.Cancel();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The presenter is disposed along with the view.
				if (_presenter != null) _presenter.Dispose();
				if (components != null) components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
