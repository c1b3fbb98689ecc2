/*
 * Lists the machine's serial ports as COMPort objects, each pairing the port number with a device
 * name looked up through WMI. GetPorts keeps only names SerialPort reports that start with COM and
 * end in an integer, then asks GetCOMPortDescription for each label. That lookup falls back to the
 * bare COM name when nothing matches or anything throws, so a port is never skipped for lack of a
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;

namespace Cyvira.Devices.CommunicationProviders
{
    public class COMPortFactory : ICOMPortFactory
    {
        public List<COMPort> GetPorts()
        {
            var ports = new List<COMPort>();
            foreach (var port in SerialPort.GetPortNames().Where(p => p.StartsWith("COM")))
            {
                var portNumber = -1;
                // Replace removes every "COM" in the name, so "COM7" parses to 7; a name whose
                // remainder is not an integer is skipped.
                if (int.TryParse(port.Replace("COM", ""), out portNumber))
                {
                    ports.Add(new COMPort(portNumber, GetCOMPortDescription(portNumber)));
                }
            }
            return ports;
        }

        private string GetCOMPortDescription(int portNumber)
        {
            try
            {
                // The LIKE pattern ends at the closing bracket, so COM1 does not match "(COM10)".
                // The first match wins.
                using (var searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity Where Name Like '%(COM" + portNumber.ToString() + ")%' "))
                using (var found = searcher.Get())
                {
                    foreach (var device in found)
                    {
                        using (device)
                        {
                            return device["Name"].ToString();
                        }
                    }
                }
                return "COM" + portNumber.ToString();
            }
            catch
            {
                return "COM" + portNumber.ToString();
            }
        }
    }
}
