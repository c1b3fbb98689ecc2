/*
 * Form for creating or editing a chart, driven by a presenter that the object builder injects
 * through the Presenter setter. On load it fills the device, reading and colour lists, copies the
 * chart's series into the list box, and then tells the presenter the view is ready. Add and Remove
 * change only that list. Save passes the trimmed name, the units and the list to the presenter,
 * and Cancel and disposal also go through it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cyvira.Devices;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace FlowVision.ChartingModule
{
    /// <summary>
    /// The chart editor: name, y-axis units and the series (device, reading, caption, colour).
    /// </summary>
    [SmartPart]
    public class NewChartView : UserControl, ISmartPartInfoProvider
    {
        /// <summary>
        /// Reading options in display order; OnLoad selects the first one, MassFlow.
        /// </summary>
        private static readonly MeasurementType[] Readings =
        {
            MeasurementType.MassFlow, MeasurementType.VolumetricFlow, MeasurementType.Pressure,
            MeasurementType.Temperature, MeasurementType.SetPoint, MeasurementType.Total
        };

        /// <summary>
        /// Colour names resolved by Color.FromName; Add cycles through them by series count.
        /// </summary>
        private static readonly string[] Colours = { "Red", "Blue", "Green", "Orange", "Purple", "Black" };

        private NewChartViewPresenter _presenter;

        [CreateNew]
        public NewChartViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }

        public NewChartView()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            deviceCombo.Items.AddRange(_presenter.GetDevices().ToArray());
            readingCombo.Items.AddRange(Readings.Cast<object>().ToArray());
            colourCombo.Items.AddRange(Colours);
            // The device list may be empty, so only it is guarded; the reading and colour lists
            // always have items.
            if (deviceCombo.Items.Count > 0)
                deviceCombo.SelectedIndex = 0;
            readingCombo.SelectedIndex = 0;
            colourCombo.SelectedIndex = 0;
            // The series are edited as copies, so Cancel leaves the chart as it was.
            var chart = _presenter.GetChart();
            if (chart != null)
            {
                nameBox.Text = chart.Name;
                unitsBox.Text = chart.ChartingUnits;
                // The copies carry the device key but not the device; the presenter's SaveChart
                // binds them again.
                seriesList.Items.AddRange(chart.ChartSeries.Select(s => (object)new ChartSeries
                {
                    Caption = s.Caption, LineColor = s.LineColor, Reading = s.Reading, DeviceKey = s.DeviceKey
                }).ToArray());
            }
            _presenter.OnViewReady();
            base.OnLoad(e);
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType) => _presenter.GetSmartPartInfo(smartPartInfoType);

        private void addButton_Click(object sender, EventArgs e)
        {
            var device = deviceCombo.SelectedItem as DeviceWrapper;
            if (device == null)
                return;
            // The reading box is a drop-down list with index 0 set on load, so an item is always
            // selected here.
            var reading = (MeasurementType)readingCombo.SelectedItem;
            // A blank caption defaults to the device identifier followed by the reading, e.g.
            // "<identifier> Pressure".
            seriesList.Items.Add(new ChartSeries
            {
                DeviceKey = device.InternalDevice.RepositoryKey,
                Reading = reading,
                Caption = captionBox.Text.Trim().Length > 0 ? captionBox.Text.Trim() : device.InternalDevice.DeviceIdentifier + " " + reading,
                LineColor = Color.FromName(colourCombo.Text)
            });
            captionBox.Text = "";
            // Preselects the next colour. With 2 series the index is 2, Green; after the sixth
            // series, 6 % 6 = 0 goes back to Red.
            colourCombo.SelectedIndex = seriesList.Items.Count % Colours.Length;
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            if (seriesList.SelectedItem != null)
                seriesList.Items.Remove(seriesList.SelectedItem);
        }

        /// <summary>
        /// Every list item is a ChartSeries, added by OnLoad or Add, so the cast holds.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e) =>
            _presenter.SaveChart(nameBox.Text.Trim(), unitsBox.Text.Trim(), seriesList.Items.Cast<ChartSeries>().ToList());

        private void cancelButton_Click(object sender, EventArgs e) => _presenter.Cancel();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The view disposes its presenter together with its components.
                _presenter?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.nameLabel = new Label { Text = "Name", Location = new Point(12, 15), AutoSize = true };
            this.nameBox = new TextBox { Name = "nameBox", Location = new Point(90, 12), Size = new Size(318, 20) };
            this.unitsLabel = new Label { Text = "Units", Location = new Point(12, 41), AutoSize = true };
            this.unitsBox = new TextBox { Name = "unitsBox", Location = new Point(90, 38), Size = new Size(318, 20) };
            this.deviceLabel = new Label { Text = "Device", Location = new Point(12, 77), AutoSize = true };
            this.deviceCombo = new ComboBox { Name = "deviceCombo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 74), Size = new Size(318, 21) };
            this.readingLabel = new Label { Text = "Reading", Location = new Point(12, 104), AutoSize = true };
            this.readingCombo = new ComboBox { Name = "readingCombo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 101), Size = new Size(150, 21) };
            this.colourLabel = new Label { Text = "Colour", Location = new Point(250, 104), AutoSize = true };
            this.colourCombo = new ComboBox { Name = "colourCombo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(300, 101), Size = new Size(108, 21) };
            this.captionLabel = new Label { Text = "Caption", Location = new Point(12, 131), AutoSize = true };
            this.captionBox = new TextBox { Name = "captionBox", Location = new Point(90, 128), Size = new Size(318, 20) };
            this.addButton = new Button { Name = "addButton", Text = "Add Series", Location = new Point(90, 156), Size = new Size(100, 23) };
            this.removeButton = new Button { Name = "removeButton", Text = "Remove Series", Location = new Point(196, 156), Size = new Size(100, 23) };
            this.seriesList = new ListBox { Name = "seriesList", Location = new Point(12, 186), Size = new Size(396, 108), IntegralHeight = false };
            this.saveButton = new Button { Name = "saveButton", Text = "Save", Location = new Point(252, 304), Size = new Size(75, 23) };
            this.cancelButton = new Button { Name = "cancelButton", Text = "Cancel", Location = new Point(333, 304), Size = new Size(75, 23) };
            this.addButton.Click += new EventHandler(this.addButton_Click);
            this.removeButton.Click += new EventHandler(this.removeButton_Click);
            this.saveButton.Click += new EventHandler(this.saveButton_Click);
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            this.SuspendLayout();
            this.Controls.AddRange(new Control[]
            {
                nameLabel, nameBox, unitsLabel, unitsBox, deviceLabel, deviceCombo, readingLabel, readingCombo,
                colourLabel, colourCombo, captionLabel, captionBox, addButton, removeButton, seriesList, saveButton, cancelButton
            });
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "NewChartView";
            this.Size = new Size(420, 338);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Label nameLabel, unitsLabel, deviceLabel, readingLabel, colourLabel, captionLabel;
        private TextBox nameBox, unitsBox, captionBox;
        private ComboBox deviceCombo, readingCombo, colourCombo;
        private Button addButton, removeButton, saveButton, cancelButton;
        private ListBox seriesList;
    }
}
