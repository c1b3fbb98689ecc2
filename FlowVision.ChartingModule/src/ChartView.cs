/*
 * Shows a live line chart of one chart's series inside a composite UI workspace. OnLoad builds one
 * rolling curve per series and subscribes to each series' point event. Each event adds a point
 * timed in seconds since load, draws any queued measurement segments and scrolls the time axis. A
 * pause checkbox drops incoming points while it is checked. Disposal, including the self-disposal
 * after a failed update, removes the handlers and asks the presenter to close the view.
 */
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;

namespace FlowVision.ChartingModule
{
    [SmartPart]
    public class ChartView : UserControl, IChartView, ISmartPartInfoProvider
    {
        /// <summary>
        /// Capacity of each curve's rolling list; once it is full the oldest points are
        /// overwritten. Being static, a change affects every view loaded afterwards.
        /// </summary>
        public static int ChartPointHistory = 1000;
        /// <summary>
        /// Environment.TickCount taken in OnLoad; every X value is the milliseconds since then
        /// divided by 1000.
        /// </summary>
        private int tickStart;

        private ChartViewPresenter _presenter;
        
        /// <summary>
        /// While true, the point handler returns at once, so points that arrive during a pause are
        /// lost rather than buffered.
        /// </summary>
        private bool Paused { get; set; } = false;

        /// <summary>
        /// The object builder creates a new presenter and assigns it here. The setter links it back
        /// to this view, and OnLoad and the Disposed handler both depend on it being set.
        /// </summary>
        [CreateNew]
        public ChartViewPresenter Presenter
        {
            set
            {
                this._presenter = value;
                this._presenter.View = this;
            }
        }

        public ChartView()
        {
            InitializeComponent();
            // Removes each handler added in OnLoad, so series stop calling into a disposed
            // control, then asks the presenter to close the view.
            Disposed += (o, ex) =>
            {
                foreach(var series in this._presenter.GetChartSeries())
                {
                    series.OnPointsUpdated -= Series_OnPointsUpdated;
                }
                this._presenter.OnCloseView(this.FindForm());
            };
        }
        protected override void OnLoad(EventArgs e)
        {
            this._presenter.ResetChart();
            GraphPane myPane = zedGraphControl1.GraphPane;
            myPane.Title.Text = this._presenter.GetChartTitle();
            myPane.XAxis.Title.Text = $"Time, Seconds";
            myPane.YAxis.Title.Text = this._presenter.GetChartingUnits();
            foreach (var series in this._presenter.GetChartSeries())
            {
                RollingPointPairList list = new RollingPointPairList(ChartPointHistory);
                LineItem curve = myPane.AddCurve(series.Caption, list, series.LineColor, SymbolType.None);
                // The series is kept in Tag so the point handler can find this curve by reference
                // comparison with the event sender.
                curve.Tag = series;
                series.OnPointsUpdated += Series_OnPointsUpdated;

            }   


            this.tickStart = Environment.TickCount;
            _presenter.OnViewReady();
            base.OnLoad(e);
        }

        private void Series_OnPointsUpdated(object sender, Cyvira.Devices.Common.Events.EventArgs<FlowVision.Infrastructure.Interface.ViewItems.ChartPoint> e)
        {
            if (this.Paused)
            {
                return;
            }

            try
            {

                if (this.zedGraphControl1.GraphPane.CurveList.Count <= 0)
                    return;
                // Points from a series with no matching curve are ignored.
                if (!(this.zedGraphControl1.GraphPane.CurveList.FirstOrDefault(s => s.Tag == sender) is LineItem curve))
                    return;
                if (!(curve.Points is IPointListEdit list))
                    return;
                int now = Environment.TickCount;
                double time = (now - this.tickStart) / 1000.0;
                // YValue is parsed as a double; text that does not parse throws and reaches the
                // catch below, which closes the chart.
                list.Add(time, Double.Parse(e.Data.YValue));
                var series = sender as Infrastructure.Interface.ViewItems.ChartSeries;
                if (series != null)
                {
                    // Each queued entry holds an amount plus start and end tick counts. It is
                    // drawn as a horizontal segment at that amount with a circle at each end,
                    // timed like the points. Dequeue returns the shortened queue, which is stored
                    // back until the queue is empty.
                    while (!series.MeasurementsAmountAndDuration.IsEmpty)
                    {
                        Tuple<double, int, int> amountAndDuration = null;
                        series.MeasurementsAmountAndDuration = series.MeasurementsAmountAndDuration.Dequeue(out amountAndDuration);
                        double amount = amountAndDuration.Item1;
                        double timeStart = (amountAndDuration.Item2 - this.tickStart) / 1000.0;
                        double timeEnd = (amountAndDuration.Item3 - this.tickStart) / 1000.0;
                        PointObj pointStart = new PointObj(timeStart, amount, 10, 10, SymbolType.Circle, series.LineColor);
                        LineObj line = new LineObj(series.LineColor, timeStart, amount, timeEnd, amount);
                        PointObj pointEnd = new PointObj(timeEnd, amount, 10, 10, SymbolType.Circle, series.LineColor);
                        this.zedGraphControl1.GraphPane.GraphObjList.Add(pointStart);
                        this.zedGraphControl1.GraphPane.GraphObjList.Add(line);
                        this.zedGraphControl1.GraphPane.GraphObjList.Add(pointEnd);
                    }
                }

                var scale = this.zedGraphControl1.GraphPane.XAxis.Scale;

                // When the newest time comes within one major step of the right edge, the axis is
                // moved to end one step past it and shows 30 seconds. For example, Max 40, step 5
                // and time 36 give Max 41 and Min 11.
                if (time > scale.Max - scale.MajorStep)
                {
                    scale.Max = time + scale.MajorStep;
                    scale.Min = scale.Max - 30.0;
                }
                this.zedGraphControl1.AxisChange();
                this.zedGraphControl1.Invalidate();

            }
            catch (Exception ex)
            {
                // Any failure during an update is shown and logged, then the control disposes
                // itself, which runs the Disposed handler and closes the view.
                Cyvira.Infrastructure.Exceptions.ExceptionViewer.GlobalExceptionViewer.Show("Unable to update the chart. Closing chart.", ex);
                Cyvira.Infrastructure.DebugLogger.Log("Failed to update points on chart, closing chart:", ex);
                base.Dispose();
                return;
            }
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            return this._presenter.GetSmartPartInfo(smartPartInfoType);
        }

        private void pauseCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.Paused = this.pauseCheckBox.Checked;
        }



        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(this._presenter != null)
                {
                    this._presenter.Dispose();
                }
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.zedGraphControl1 = new ZedGraph.ZedGraphControl();
            this.pauseCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // zedGraphControl1
            // 
            this.zedGraphControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.zedGraphControl1.Location = new System.Drawing.Point(0, 0);
            this.zedGraphControl1.Name = "zedGraphControl1";
            this.zedGraphControl1.ScrollGrace = 0D;
            this.zedGraphControl1.ScrollMaxX = 0D;
            this.zedGraphControl1.ScrollMaxY = 0D;
            this.zedGraphControl1.ScrollMaxY2 = 0D;
            this.zedGraphControl1.ScrollMinX = 0D;
            this.zedGraphControl1.ScrollMinY = 0D;
            this.zedGraphControl1.ScrollMinY2 = 0D;
            this.zedGraphControl1.Size = new System.Drawing.Size(620, 417);
            this.zedGraphControl1.TabIndex = 0;
            // 
            // pauseCheckBox
            // 
            this.pauseCheckBox.AutoSize = true;
            this.pauseCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pauseCheckBox.Location = new System.Drawing.Point(442, 13);
            this.pauseCheckBox.Name = "pauseCheckBox";
            this.pauseCheckBox.Size = new System.Drawing.Size(144, 22);
            this.pauseCheckBox.TabIndex = 1;
            this.pauseCheckBox.Text = "Pause Chart Data";
            this.pauseCheckBox.UseVisualStyleBackColor = true;
            this.pauseCheckBox.CheckedChanged += new System.EventHandler(this.pauseCheckBox_CheckedChanged);
            // 
            // ChartView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pauseCheckBox);
            this.Controls.Add(this.zedGraphControl1);
            this.Name = "ChartView";
            this.Size = new System.Drawing.Size(610, 420);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private ZedGraphControl zedGraphControl1;
        private CheckBox pauseCheckBox;


    }
}
