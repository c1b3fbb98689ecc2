using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace FlowVision.ChartingModule.WorkItems
{
    /// <summary>
    /// Holds the live window of one chart.
    /// </summary>
    public class ChartWorkItem : WorkItem
    {
        private ChartView _view;
        private IWorkspace _workspace;

        public void Show(IWorkspace workspace, Chart chart)
        {
            // The view's presenter finds its chart by this key.
            State["ChartName"] = chart.WorkItemIdentifier;
            // A closed window disposes its view, so a fresh one replaces it.
            if (_view != null && _view.IsDisposed)
            {
                Items.Remove(_view);
                _view = null;
            }
            _view = _view ?? Items.AddNew<ChartView>();
            _workspace = workspace;
            workspace.Show(_view);
        }

        public void Close()
        {
            if (_view != null && !_view.IsDisposed)
                _workspace.Close(_view);
        }
    }
}
