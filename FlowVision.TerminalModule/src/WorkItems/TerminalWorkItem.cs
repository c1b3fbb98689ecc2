/*
 * Shows one console window per work item for the terminal with the given identifier, building a
 * new view after a closed window has disposed the old one.
 */
using System.Linq;
using FlowVision.Infrastructure.Interface;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace FlowVision.TerminalModule.WorkItems
{
	public class TerminalWorkItem : WorkItem
	{
		TerminalView _view;

		/// <summary>
		/// Shows the console of the terminal with this work item identifier.
		/// </summary>
		public void Show(IWorkspace parentWorkspace, string id)
		{
			State["TerminalName"] = id;

			if (_view == null || _view.IsDisposed)
			{
				if (_view != null)
					Items.Remove(_view);
				_view = Items.AddNew<TerminalView>();
				// The terminal is looked up only when a view is built. An unknown id leaves it
				// null, and each send then reports the port as closed.
				_view.Terminal = ViewItemFactory.Factory.Terminals.FirstOrDefault(t => t.WorkItemIdentifier == id);
			}

			parentWorkspace.Show(_view);
		}
	}
}
