using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace FlowVision.TerminalModule.WorkItems
{
	public class NewTerminalWorkItem : WorkItem
	{
		ConfigureTerminalView _view;

		/// <summary>
		/// Shows the configure view for the terminal, or for a new one when it is null.
		/// "TerminalName" is set first, because the presenter reads it.
		/// </summary>
		public void Show(IWorkspace parentWorkspace, Terminal terminal)
		{
			State["TerminalName"] = terminal != null ? terminal.WorkItemIdentifier : "";

			// A closed window disposes its view, so a new one is built then.
			if (_view == null || _view.IsDisposed)
			{
				if (_view != null)
					Items.Remove(_view);
				_view = Items.AddNew<ConfigureTerminalView>();
			}

			parentWorkspace.Show(_view);
		}
	}
}
