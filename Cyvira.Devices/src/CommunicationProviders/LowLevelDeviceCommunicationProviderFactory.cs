using Cyvira.Devices.CommunicationProviders;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;

namespace Cyvira.Devices.CommunicationProviders
{
    /// <summary>
    /// Hands out one provider per COM port number, shared across all factory instances through a
    /// static list.
    /// </summary>
    public class LowLevelDeviceCommunicationProviderFactory : ICommunicationProviderFactory, ICOMPortFactory
    {
        public event Action<Tuple<string, string>> Monitor;

        public LowLevelDeviceCommunicationProviderFactory(bool useMonitor)
        {
            this.UseMonitor = useMonitor;

            // The list is static, so only the first factory creates it, and every later factory
            // shares the same providers.
            if (UsedProviders == null)
            {
                UsedProviders = new List<LowLevelDeviceCommunicationProvider>();
            }
        }

        private static List<LowLevelDeviceCommunicationProvider> UsedProviders { get; set; }

        public IEnumerable<ILowLevelDeviceCommunicationProvider> Providers => UsedProviders;

        /// <summary>
        /// The use monitor.
        /// </summary>
        private bool UseMonitor { get; }

        /// <summary>
        /// Gets or sets the serial timeout ms.
        /// </summary>
        public int SerialTimeoutMS { get; set; } = 500;

        /// <summary>
        /// The provider.
        /// </summary>
        /// <param name="provider">
        /// The provider.
        /// </param>
        private LowLevelDeviceCommunicationProvider AddProvider(LowLevelDeviceCommunicationProvider provider)
        {
            // Forwards traffic seen by each provider to this factory's Monitor subscribers. A
            // cached provider is wired only to the factory that created it.
            provider.Monitor += data => this.Monitor?.Invoke(data);
            UsedProviders.Add(provider);
            // The timeout is applied only when a provider is created. Changing SerialTimeoutMS
            // later does not affect providers that already exist.
            provider.TransactionTimeoutMS = this.SerialTimeoutMS;

            return provider;
        }

        /// <summary>
        /// The get provider.
        /// </summary>
        /// <param name="portNumber">
        /// The port number.
        /// </param>
        /// <returns>
        /// The <see cref="ILowLevelDeviceCommunicationProvider"/>.
        /// </returns>
        public ILowLevelDeviceCommunicationProvider GetProvider(int portNumber)
        {
            lock (UsedProviders)
            {
                var selectedProvider = UsedProviders.FirstOrDefault(p => p.PortNumber == portNumber);

                if (selectedProvider == null)
                {
                    return this.AddProvider(new LowLevelDeviceCommunicationProvider(portNumber, this.UseMonitor));
                }
                else
                {
                    // Reusing a port requires the standard settings of 19200 baud with 8N1. A port
                    // opened at a different rate through another overload makes this call throw.
                    if (!selectedProvider.HasStandardSettings)
                    {
                        throw new InvalidOperationException("The port is already open with different settings.");
                    }
                    return selectedProvider;
                }
            }
        }

        /// <summary>
        /// The get provider.
        /// </summary>
        /// <param name="portNumber">
        /// The port number.
        /// </param>
        /// <param name="baudRate">
        /// The baud rate.
        /// </param>
        /// <returns>
        /// The <see cref="ILowLevelDeviceCommunicationProvider"/>.
        /// </returns>
        public ILowLevelDeviceCommunicationProvider GetProvider(int portNumber, int baudRate)
        {
            lock (UsedProviders)
            {
                var selectedProvider = UsedProviders.FirstOrDefault(p => p.PortNumber == portNumber);

                if (selectedProvider == null)
                {
                    return this.AddProvider(new LowLevelDeviceCommunicationProvider(portNumber, baudRate, this.UseMonitor));
                }
                else
                {
                    // The PortNumber comparison is always false here because of the lookup above,
                    // so only a baud mismatch matters. A mismatch reconfigures the shared port for
                    // every user of it.
                    if (selectedProvider.PortNumber != portNumber || selectedProvider.BaudRate != baudRate)
                    {
                        selectedProvider.ChangeBaudRate(baudRate);
                    }

                    return selectedProvider;
                }
            }
        }

        /// <summary>
        /// The get provider by id.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="ILowLevelDeviceCommunicationProvider"/>.
        /// </returns>
        /// <exception cref="Exception">
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// </exception>
        /// <exception cref="Exception">
        /// </exception>
        public ILowLevelDeviceCommunicationProvider GetProviderById(string id)
        {
            // The id has the form "COM<n>-<baud>", as produced by SerialCommunicationProvider.Id,
            // for example "COM3-19200". Like the GetProvider overloads, this lookup locks the
            // shared list.
            try
            {
                var idPieces = id.Split(new char[] { '-' });
                var portNumber = int.Parse(idPieces[0].Replace("COM", ""));
                var baudRate = int.Parse(idPieces[1]);

                lock (UsedProviders)
                {
                    var selectedProvider = UsedProviders.FirstOrDefault(p => p.PortNumber == portNumber);

                    if (selectedProvider == null)
                    {
                        return this.AddProvider(new LowLevelDeviceCommunicationProvider(portNumber, baudRate, this.UseMonitor));
                    }
                    else
                    {
                        if (selectedProvider.BaudRate != baudRate)
                        {
                            throw new InvalidOperationException("The port is already open with a different baud rate setting.");
                        }
                        return selectedProvider;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("There was an error retrieving the communication provider.", ex);
            }
        }

        public void RemoveProvider(ILowLevelDeviceCommunicationProvider provider)
        {
            lock (UsedProviders)
            {
                UsedProviders.Remove(provider as LowLevelDeviceCommunicationProvider);
            }
            provider?.Dispose();
        }

        /// <summary>
        /// The get ports.
        /// </summary>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        public List<COMPort> GetPorts()
        {
            var toReturn = new List<COMPort>();

            // Names such as "COM3" are kept. Names without a numeric suffix are dropped by the
            // parse below.
            string[] ports = SerialPort.GetPortNames().Where(p => p.StartsWith("COM")).ToArray();
            foreach (string port in ports)
            {
                int portNumber;
                if (int.TryParse(port.Replace("COM", ""), out portNumber))
                {
                    toReturn.Add(new COMPort(portNumber, GetCOMPortDescription(portNumber)));
                }
            }

            return toReturn;
        }

        /// <summary>
        /// The get com port description.
        /// </summary>
        /// <param name="portNumber">
        /// The port number.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string GetCOMPortDescription(int portNumber)
        {
            try
            {
                // Looks for a Plug and Play device whose WMI name contains "(COMn)", so COM1 does
                // not match COM10.
                using (var searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity Where Name Like '%(COM" + portNumber + ")%' "))
                using (var found = searcher.Get())
                {
                    foreach (ManagementBaseObject queryObj in found)
                    {
                        using (queryObj)
                        {
                            // Returns the first match only.
                            return queryObj["Name"].ToString();
                        }
                    }
                }
            }
            catch { }

            // Used when WMI fails or finds nothing.
            return "COM" + portNumber;
        }
    }
}
