using System.Collections.Generic;

namespace Cyvira.Devices.CommunicationProviders
{
    /// <summary>
    /// Abstraction of COMPort.GetPorts
    /// </summary>
    public interface ICOMPortFactory
    {
        /// <summary>
        /// Gets a list of port identifiers.
        /// </summary>
        /// <returns>A list of port identifiers</returns>
        List<COMPort> GetPorts();
    }
}
