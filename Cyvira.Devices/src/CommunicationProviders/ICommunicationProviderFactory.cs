using System.Collections.Generic;

namespace Cyvira.Devices.CommunicationProviders
{
    /// <summary>
    /// Contract for communication provider factories.
    /// </summary>
    public interface ICommunicationProviderFactory
    {
        /// <summary>
        /// The providers this factory exposes as a read-only sequence. Each provider has its own Id
        /// and Name. A provider can be obtained by its string id through GetProviderById, or by COM
        /// port number through GetProvider, with or without a baud rate.
        /// </summary>
        IEnumerable<ILowLevelDeviceCommunicationProvider> Providers { get; }

        /// <summary>
        /// Gets a communication provider for the specified COM port identifier to use.
        /// </summary>
        /// <param name="portNumber">The identifier of the COM port.</param>
        /// <returns>A communications provider to talk to the device.</returns>
        ILowLevelDeviceCommunicationProvider GetProvider(int portNumber);

        /// <summary>
        /// Gets a communication provider for the specified COM port identifier and baud rate to use.
        /// </summary>
        /// <param name="portNumber">The identifier of the COM port.</param>
        /// <param name="baudRate">The baud rate of the serial port.</param>
        /// <returns>A communications provider to talk to the device.</returns>
        ILowLevelDeviceCommunicationProvider GetProvider(int portNumber, int baudRate);

        /// <summary>
        /// Gets a communication provider for the specified communication provider id to use.
        /// </summary>
        /// <param name="id">The identifier of the communication provider to get.</param>
        /// <returns>A communications provider to talk to the device.</returns>
        ILowLevelDeviceCommunicationProvider GetProviderById(string id);

        /// <summary>
        /// Closes the provider's port and drops it from Providers.
        /// </summary>
        void RemoveProvider(ILowLevelDeviceCommunicationProvider provider);
    }
}
