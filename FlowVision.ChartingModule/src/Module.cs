/*
 * Registers the charts module. On load it adds a controlled work item whose controller lists the
 * factory's charts and opens, adds or edits them in the main workspace. The controller refreshes
 * the list when a chart's IsOnline changes. Before items are populated, it rebuilds charts whose
 * series lack a device.
 */
using FlowVision.ChartingModule.WorkItems;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace FlowVision.ChartingModule
{
    public class Module : Microsoft.Practices.CompositeUI.ModuleInit
    {
        private readonly WorkItem _rootWorkItem;

        [InjectionConstructor]
        public Module([ServiceDependency] WorkItem rootWorkItem)
        {
            this._rootWorkItem = rootWorkItem;
        }

        public override void Load()
        {
            base.Load();
            this._rootWorkItem.WorkItems.AddNew<ControlledWorkItem<ModuleController>>().Controller.Run();
        }
    }

    public class ModuleController : BasicModuleController<Chart>
    {
        /// <summary>
        /// Items is always the factory's live chart list; the setter discards anything assigned to
        /// it.
        /// </summary>
        public override List<Chart> Items { get => ViewItemFactory.Factory.Charts; protected set { } }

        public ModuleController()
            : base("Charts", "Charts")
        {
            WindowTitle = "Charts";
            WindowIcon = Properties.Resources.chart;
            WindowId = Guid.Parse("bb2558cb-8b88-4c5b-8671-dc47b03afdaf");
        }

        public override void Run()
        {
            // Each chart's PropertyChanged is hooked before base.Run; only IsOnline changes lead
            // to a refresh.
            Items.ForEach(i => i.PropertyChanged += OnPropertyChanged);
            base.Run();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOnline")
            {
                OnItemsRefreshing();
            }
        }

        protected override void OnItemSelected(Chart item)
        {
            // One ChartWorkItem per chart, keyed by its WorkItemIdentifier, is created on first
            // selection and reused afterwards.
            var chartWorkItem = WorkItem.Items.Get<ChartWorkItem>(item.WorkItemIdentifier);
            if (chartWorkItem == null)
            {
                chartWorkItem = WorkItem.Items.AddNew<ChartWorkItem>(item.WorkItemIdentifier);
            }
            chartWorkItem.Show(WorkItem.Workspaces["MainWorkspace"], item);
        }

        protected override void OnItemAdding()
        {
            // A single work item keyed "NewChart" serves every add request.
            var newChartWorkItem = WorkItem.Items.Get<NewChartWorkItem>("NewChart");
            if (newChartWorkItem == null)
            {
                newChartWorkItem = WorkItem.Items.AddNew<NewChartWorkItem>("NewChart");
            }
            newChartWorkItem.Show(WorkItem.Workspaces["MainWorkspace"], null);
        }

        protected override void OnItemEditing(Chart item)
        {
            // An edit item that already exists for this chart name is terminated, so each edit
            // starts fresh. After the editor is shown, any open view of the chart is closed.
            var editWorkItem = WorkItem.Items.Get<NewChartWorkItem>("ModifyChart" + item.Name);
            if (editWorkItem != null)
            {
                editWorkItem.Terminate();
            }
            editWorkItem = WorkItem.Items.AddNew<NewChartWorkItem>("ModifyChart" + item.Name);
            editWorkItem.Show(WorkItem.Workspaces["MainWorkspace"], item);
            WorkItem.Items.Get<ChartWorkItem>(item.WorkItemIdentifier)?.Close();
        }

        protected override void CreateAndPopulateItems()
        {
            // A chart with any series whose Device is null is rebuilt against the factory's device
            // list before the base populates items.
            foreach (var chart in Items.Where(d => d.ChartSeries.Any(s => s.Device == null)))
            {
                chart.Rebuild(ViewItemFactory.Factory.Devices);
            }

            base.CreateAndPopulateItems();
        }
    }
}
