using System;
using System.Collections.Generic;
using System.Linq;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure.Exceptions;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;

namespace FlowVision.Shell
{
    /// <summary>
    /// When a terminal is added, looks for devices A to Z on each port not looked at yet, adds
    /// those found to the view items and tells the lists to refresh.
    /// </summary>
    public class DeviceFinder
    {
        private readonly ShellForm shell;
        private readonly DeviceFactory devices;
        private readonly ICommunicationProviderFactory providers;
        private readonly HashSet<ILowLevelDeviceCommunicationProvider> searched;

        public DeviceFinder(ShellForm shell, DeviceFactory devices, ICommunicationProviderFactory providers)
        {
            this.shell = shell;
            this.devices = devices;
            this.providers = providers;
            // The ports open at start hold the saved devices already.
            searched = new HashSet<ILowLevelDeviceCommunicationProvider>(providers.Providers);
        }

        [EventPublication("RefreshItems", PublicationScope.Global)]
        public event EventHandler<DataEventArgs<string>> RefreshItems;

        /// <summary>
        /// Runs in the background: a port without a device takes the reply timeout for each letter.
        /// </summary>
        [EventSubscription("DataProvidersUpdated", ThreadOption.Background)]
        public void OnDataProvidersUpdated(object sender, DataEventArgs<string> e)
        {
            List<ILowLevelDeviceCommunicationProvider> ports;
            lock (searched)
                ports = providers.Providers.ToList().Where(searched.Add).ToList();
            var checker = new StandardDeviceCOMChecker();
            var found = new List<IDeviceExtended>();
            foreach (var port in ports)
            {
                shell.ShowStatus("Looking for devices on " + port.Name);
                for (var id = 'A'; id <= 'Z' && !shell.IsDisposed; id++)
                {
                    if (!checker.CheckForDeviceOnCOMPort(port, id.ToString()))
                        continue;
                    try
                    {
                        found.Add(devices.GetDevice(id.ToString(), int.Parse(port.Name.Replace("COM", "")), port.SerialPort.BaudRate));
                    }
                    catch (Exception ex)
                    {
                        ExceptionViewer.GlobalExceptionViewer.Log("Unable to load device " + id + " on " + port.Name + ".", ex);
                    }
                }
                shell.ShowStatus(found.Count + " device(s) found on " + port.Name);
            }
            shell.OnUi(() =>
            {
                var items = ViewItemFactory.Factory.Devices;
                items.AddRange(found.Where(d => !items.Any(w => w.InternalDevice == d)).Select(d => new DeviceWrapper(d)));
                RefreshItems?.Invoke(this, new DataEventArgs<string>(""));
            });
        }
    }
}
