/*
 * Detects a device by sending its identifier through the low-level provider and checking that the
 * reply echoes it back.
 */
namespace Cyvira.Devices
{
    using Cyvira.Devices.CommunicationProviders;

    public class StandardDeviceCOMChecker : IDeviceCOMChecker
    {
        public bool CheckForDeviceOnCOMPort(ILowLevelDeviceCommunicationProvider comPort, string deviceIdentifier)
        {
            try
            {
                var rawResult = comPort.Query(deviceIdentifier);
                // The reply must start with the identifier followed by a space, as in "A 1.0" for
                // identifier "A"; any exception from the query yields false.
                if (!string.IsNullOrEmpty(rawResult) && rawResult.Length > 3 && rawResult.StartsWith(deviceIdentifier + " "))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
