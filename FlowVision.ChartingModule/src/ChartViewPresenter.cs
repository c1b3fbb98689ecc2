/*
 * Gives a chart view the title, units, series and window details of one chart. The chart is looked
 * up lazily, by matching the work item's "ChartName" state entry against each factory chart's
 * WorkItemIdentifier.
 */
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace FlowVision.ChartingModule
{
    public class ChartViewPresenter : Presenter<IChartView>
    {
        /// <summary>
        /// Assigned only in GetSmartPartInfo; the other accessors use it without a null check, so
        /// they need that lookup to have run first.
        /// </summary>
        Chart Chart { get; set; }

        public string GetChartTitle()
        {
            return this.Chart.Name;
        }

        public string GetChartingUnits()
        {
            return this.Chart.ChartingUnits;
        }

        public void ResetChart()
        {
            this.Chart.ResetSeries();
        }

        public List<ChartSeries> GetChartSeries()
        {
            return this.Chart.ChartSeries;
        }

        public void OnCloseView(Form owner)
        {
            this.CloseView();
        }

        internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            if (this.Chart == null && this.WorkItem != null)
            {
                this.Chart = ViewItemFactory.Factory.Charts.FirstOrDefault(d => d.WorkItemIdentifier == this.WorkItem.State["ChartName"].ToString());
            }

            // Window info is sized 620 by 417, matching the chart control. Any other info type is
            // built with its parameterless constructor and gets only a title and description.
            if (smartPartInfoType == typeof(WindowSmartPartInfo))
            {
                var wInfo = new WindowSmartPartInfo();
                wInfo.Width = 620;
                wInfo.Height = 417;
                wInfo.Icon = FlowVision.ChartingModule.Properties.Resources.chart_icon;
                wInfo.Description = wInfo.Title = this.Chart.Name;
                return wInfo;
            }

            var info = (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
            info.Description = info.Title = this.Chart.Name;
            return info;
        }
    }
}
