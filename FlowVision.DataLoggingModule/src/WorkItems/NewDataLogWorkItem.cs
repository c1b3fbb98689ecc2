/*
 * Records the log's identifier, or an empty string when there is none, under "LogName" for the
 * presenter's lookup. It then shows a single reused view.
 */
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;
using FlowVision.Infrastructure.Interface.ViewItems;

namespace FlowVision.DataLoggingModule.WorkItems
{
	public class NewDataLogWorkItem : WorkItem
	{
		NewDataLogView _mainView;

		public void Show(IWorkspace parentWorkspace, LogWrapper log)
		{
			State["LogName"] = log != null ? log.WorkItemIdentifier : "";

			if (_mainView == null)
			{
				_mainView = Items.AddNew<NewDataLogView>();
			}

			// A disposed view cannot be shown again, so it is removed and replaced.
			if (_mainView.IsDisposed)
			{
				Items.Remove(_mainView);
				_mainView = Items.AddNew<NewDataLogView>();
			}

			parentWorkspace.Show(_mainView);
		}
	}
}
