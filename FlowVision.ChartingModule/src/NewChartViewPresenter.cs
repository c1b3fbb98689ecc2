/*
 * Backs the chart editor. It finds the chart named by the work item's ChartName state, supplies
 * the device list, and on save writes the edited fields into that chart or a new one. After saving
 * it publishes RefreshItems through the event broker and closes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;

namespace FlowVision.ChartingModule
{
    public class NewChartViewPresenter : Presenter<NewChartView>
    {
        [EventPublication("RefreshItems")]
        public event EventHandler<EventArgs> RefreshItems;

        /// <summary>
        /// The chart being edited; null for a new one.
        /// </summary>
        public Chart GetChart() => ViewItemFactory.Factory.Charts.FirstOrDefault(c => c.WorkItemIdentifier == (string)WorkItem.State["ChartName"]);

        public List<DeviceWrapper> GetDevices() => ViewItemFactory.Factory.Devices;

        /// <summary>
        /// Adds the chart or updates the edited one, binds its series to the devices and closes
        /// the editor.
        /// </summary>
        public void SaveChart(string name, string units, List<ChartSeries> series)
        {
            var chart = GetChart();
            if (chart == null)
                ViewItemFactory.Factory.Charts.Add(chart = new Chart());
            // The old series lose their device link before the edited list replaces them; Rebuild
            // then binds the new list to the factory's devices.
            chart.ChartSeries.ForEach(s => s.Device = null);
            chart.Name = name;
            chart.ChartingUnits = units;
            chart.ChartSeries = series;
            chart.Rebuild(ViewItemFactory.Factory.Devices);
            RefreshItems?.Invoke(this, EventArgs.Empty);
            CloseView();
        }

        public void Cancel() => CloseView();

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            var title = GetChart() == null ? "New Chart" : "Edit Chart " + GetChart().Name;
            // Window workspaces get the chart icon; any other info type is created through its
            // parameterless constructor.
            var info = smartPartInfoType == typeof(WindowSmartPartInfo)
                ? new WindowSmartPartInfo { Icon = Properties.Resources.chart_icon }
                : (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
            // Title and description are the same, e.g. "Edit Chart Flow" for a chart named Flow.
            info.Title = info.Description = title;
            return info;
        }
    }
}
