/*
 * Contract for checking whether a device identifier answers on a given low-level provider.
 */
using Cyvira.Devices.CommunicationProviders;

namespace Cyvira.Devices
{
    public interface IDeviceCOMChecker
    {
        bool CheckForDeviceOnCOMPort(ILowLevelDeviceCommunicationProvider comPort, string deviceIdentifier);
    }
}
