/*
 * Holds one serial port's number and display name; ToString returns the name, so lists of ports
 * display it.
 */
namespace Cyvira.Devices.CommunicationProviders
{
    public class COMPort {
        public string PortName { get; set; }
        public int PortNumber { get; set; }
        public COMPort(int portNumber, string portName)
        {
            PortNumber = portNumber;
            PortName = portName;
        }

        public override string ToString()
        {
            return PortName;
        }
    }
}
