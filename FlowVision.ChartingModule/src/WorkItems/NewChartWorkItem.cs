using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace FlowVision.ChartingModule.WorkItems
{
    /// <summary>
    /// Holds the editor of a new chart (chart null) or of an existing one.
    /// </summary>
    public class NewChartWorkItem : WorkItem
    {
        private NewChartView _view;

        public void Show(IWorkspace workspace, Chart chart)
        {
            // The editor's presenter finds the chart by this key; "" means a new chart.
            State["ChartName"] = chart != null ? chart.WorkItemIdentifier : "";
            if (_view != null && _view.IsDisposed)
            {
                Items.Remove(_view);
                _view = null;
            }
            _view = _view ?? Items.AddNew<NewChartView>();
            workspace.Show(_view);
        }
    }
}
