/*
 * Binds one series to one device and turns its events into ChartPoint events. The Device setter
 * moves the four subscriptions from the old device to the new one; polls pick the value named by
 * Reading and raise it as text, while flow prover measurements are only queued for the view to
 * take. Reset sets the context points are posted to and empties the queue.
 */
using System;
using System.Collections.Immutable;
using System.Drawing;
using System.Runtime.Serialization;
using System.Threading;
using Cyvira.Devices;
using Cyvira.Devices.Common.Events;

namespace FlowVision.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// One curve of a chart: one reading of one device. Each poll of the device raises
    /// OnPointsUpdated with that reading on the thread that last called Reset (the view's).
    /// </summary>
    [DataContract]
    public class ChartSeries
    {
        private IDeviceExtended device;
        private SynchronizationContext ui;
        /// <summary>
        /// Null stands for an empty queue; the property below hides that.
        /// </summary>
        private ImmutableQueue<Tuple<double, int, int>> measurements;

        public event EventHandler<EventArgs<ChartPoint>> OnPointsUpdated;

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public int LineArgb { get; set; }

        /// <summary>
        /// Kept as an ARGB int so the colour is serialized; LineColor only converts.
        /// </summary>
        public Color LineColor { get => Color.FromArgb(LineArgb); set => LineArgb = value.ToArgb(); }

        [DataMember]
        public MeasurementType Reading { get; set; } = MeasurementType.MassFlow;

        /// <summary>
        /// The RepositoryKey of the device, kept across runs.
        /// </summary>
        [DataMember]
        public string DeviceKey { get; set; }

        public IDeviceExtended Device
        {
            get => device;
            set
            {
                // Unhooking the old device first means a series never gets readings from two
                // devices.
                if (device != null)
                {
                    device.OnPollCompleted -= OnPoll;
                    device.FPPollCompleted -= OnPoll;
                    device.FPMeasurementCompleted -= OnMeasurement;
                    device.OnDeviceOnlineChanged -= OnOnline;
                }
                device = value;
                // Null leaves DeviceKey as it was, so Chart.Rebuild can still match the device
                // later.
                if (value == null)
                    return;
                DeviceKey = value.RepositoryKey;
                value.OnPollCompleted += OnPoll;
                value.FPPollCompleted += OnPoll;
                value.FPMeasurementCompleted += OnMeasurement;
                value.OnDeviceOnlineChanged += OnOnline;
            }
        }

        /// <summary>
        /// Completed measurements not drawn yet: amount, then start and end TickCount.
        /// </summary>
        public ImmutableQueue<Tuple<double, int, int>> MeasurementsAmountAndDuration
        {
            // Enqueue returns a new queue rather than changing this one, so OnMeasurement stores
            // the result back.
            get => measurements ?? ImmutableQueue<Tuple<double, int, int>>.Empty;
            set => measurements = value;
        }

        internal Action OnlineChanged { get; set; }

        /// <summary>
        /// Drops queued measurements; later points are raised on the calling thread's context.
        /// </summary>
        public void Reset()
        {
            ui = SynchronizationContext.Current;
            measurements = null;
        }

        public override string ToString() => Caption;

        private void OnOnline(object sender, EventArgs<bool> e) => OnlineChanged?.Invoke();

        private void OnPoll(object sender, EventArgs<DataFrame> e)
        {
            var f = e.Data;
            // A Reading with no branch here falls back to MassFlow; a reading the frame lacks
            // (null) raises nothing.
            var m = Reading == MeasurementType.Pressure ? f.Pressure : Reading == MeasurementType.Temperature ? f.Temperature
                : Reading == MeasurementType.VolumetricFlow ? f.VolumetricFlow : Reading == MeasurementType.SetPoint ? f.SetPoint
                : Reading == MeasurementType.Total ? f.Total : f.MassFlow;
            if (m != null)
                Raise(m.Reading.ToString());
        }

        private void OnPoll(FPDataFrame f) => Raise(Read(f).ToString());

        private void OnMeasurement(FPDataFrame f, int start, int end) =>
            MeasurementsAmountAndDuration = MeasurementsAmountAndDuration.Enqueue(Tuple.Create(Read(f), start, end));

        /// <summary>
        /// Pressure reads AbsolutePressure; SetPoint, Total and any other reading fall back to
        /// MassFlow for these frames.
        /// </summary>
        private double Read(FPDataFrame f) =>
            Reading == MeasurementType.Pressure ? f.AbsolutePressure : Reading == MeasurementType.Temperature ? f.Temperature
            : Reading == MeasurementType.VolumetricFlow ? f.VolumetricFlow : f.MassFlow;

        private void Raise(string value)
        {
            var args = new EventArgs<ChartPoint>(new ChartPoint { YValue = value });
            // With no captured context, before Reset or when Reset ran on a thread without one,
            // handlers run on the device's event thread.
            if (ui == null)
                OnPointsUpdated?.Invoke(this, args);
            else if (OnPointsUpdated != null)
                ui.Post(_ => OnPointsUpdated?.Invoke(this, args), null);
        }
    }
}
