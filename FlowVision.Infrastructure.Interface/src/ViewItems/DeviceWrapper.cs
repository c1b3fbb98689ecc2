using System.ComponentModel;
using Cyvira.Devices;
using Cyvira.Devices.Common.Events;

namespace FlowVision.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// A found device as the views show it; raises "IsOnline" when the device goes on or off line.
    /// </summary>
    public class DeviceWrapper : INotifyPropertyChanged
    {
        public DeviceWrapper(IDeviceExtended device)
        {
            InternalDevice = device;
            device.OnDeviceOnlineChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOnline)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IDeviceExtended InternalDevice { get; }

        public bool IsOnline => InternalDevice.IsOnline;

        public string Name => InternalDevice.RepositoryKey;

        public override string ToString() => Name;
    }
}
