using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace FlowVision.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// A live chart of one or more device readings, kept across runs; its series are bound to the
    /// loaded devices again by Rebuild. Raises "IsOnline" when a series' device goes on or off line.
    /// </summary>
    [DataContract]
    public class Chart : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string WorkItemIdentifier { get; private set; } = "Chart-" + Guid.NewGuid();

        /// <summary>
        /// The y-axis units.
        /// </summary>
        [DataMember]
        public string ChartingUnits { get; set; }

        [DataMember]
        public List<ChartSeries> ChartSeries { get; set; } = new List<ChartSeries>();

        public bool IsOnline => ChartSeries.Count > 0 && ChartSeries.All(s => s.Device != null && s.Device.IsOnline);

        /// <summary>
        /// Readies the series for a view being built on the calling (UI) thread.
        /// </summary>
        public void ResetSeries() => ChartSeries.ForEach(s => s.Reset());

        /// <summary>
        /// Binds each series to the device whose RepositoryKey it keeps; null when none matches.
        /// </summary>
        public void Rebuild(List<DeviceWrapper> devices)
        {
            foreach (var series in ChartSeries)
            {
                series.OnlineChanged = () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOnline)));
                series.Device = devices.FirstOrDefault(d => d.InternalDevice.RepositoryKey == series.DeviceKey)?.InternalDevice;
            }
        }

        public override string ToString() => Name + (IsOnline ? "" : " (offline)");
    }
}
