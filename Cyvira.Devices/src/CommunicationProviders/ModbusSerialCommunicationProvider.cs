using System;
using System.IO.Ports;
using System.Threading;
using Modbus.Device;

namespace Cyvira.Devices.CommunicationProviders
{
    /// <summary>
    /// This class is a provider, similar to SerialComPortProvider, but for communication with PCS.  Uses Modbus over RS-485
    /// design to be used with NModbus4 assembly.
    /// </summary>
    public class ModbusSerialCommunicationProvider : IDisposable
    {
        /// <summary>
        /// Backing modbus supplied class
        /// </summary>
        private readonly IModbusSerialMaster _modbusSerialMaster;

        /// <summary>
        /// The port the modbus master talks through, closed by Dispose.
        /// </summary>
        private readonly SerialPort _port;
        
        /// <summary>
        /// Setup modbus with existing serial port.  Remember baud rate, etc. is setup outside this provider.
        /// </summary>
        /// <param name="port">Physical port object</param>
        public ModbusSerialCommunicationProvider(SerialPort port)
        {
            // Opens the port passed in only if it is closed, and leaves its line settings as the
            // caller configured them.
            if (!port.IsOpen)
                port.Open();

            _port = port;
            _modbusSerialMaster = ModbusSerialMaster.CreateRtu(port);
            LockObject = new object();
        }
        /// <summary>
        /// Setup modbus just with a port name.  Other things like baud rate, etc. will be assumed a default.
        /// </summary>
        /// <param name="portName">e.g. COM1</param>
        public ModbusSerialCommunicationProvider(string portName) : this(portName, 19200, 8, Parity.None, StopBits.One)
        {
        }
        /// <summary>
        /// Setup customized modbus port.
        /// </summary>
        /// <param name="portName">e.g. COM1</param>
        /// <param name="baudRate">e.g. 19200</param>
        /// <param name="dataBits">e.g. 8</param>
        /// <param name="parity">e.g. none</param>
        /// <param name="stopBits">e.g. one</param>
        public ModbusSerialCommunicationProvider(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits)
        {
            LockObject = new object();

            _port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            _port.Open();
            _modbusSerialMaster = ModbusSerialMaster.CreateRtu(_port);
        }

        /// <summary>
        /// Object used to serialize access to the modbus master.
        /// </summary>
        private object LockObject { get; set; }

        /// <summary>
        /// Read several holding registers.
        /// </summary>
        /// <param name="slaveId">Slave ID the device</param>
        /// <param name="registerLocation">Location of the first register</param>
        /// <param name="numberOfRegisters">Number of registers to read</param>
        /// <returns>values read from the registers</returns>
        public ushort[] ReadRegisters(byte slaveId, ushort registerLocation, ushort numberOfRegisters)
        {
            // Register locations are 1-based, while the protocol address is 0-based, so location 1
            // maps to address 0. A location of 0 makes Convert.ToUInt16 throw OverflowException.
            var location = System.Convert.ToUInt16(registerLocation - 1);

            // All reads and writes on this instance share one lock, so only one request is on the
            // bus at a time.
            lock (LockObject)
            {
                return _modbusSerialMaster.ReadHoldingRegisters(slaveId, location, numberOfRegisters);
            }
        }

        /// <summary>
        /// Read a single holding register.
        /// </summary>
        /// <param name="slaveId">Slave ID the device</param>
        /// <param name="registerLocation">Location of register</param>
        /// <returns>value read from the register</returns>
        public ushort[] ReadRegister(byte slaveId, ushort registerLocation)
        {
            var location = System.Convert.ToUInt16(registerLocation - 1);

            lock (LockObject)
            {
                return _modbusSerialMaster.ReadHoldingRegisters(slaveId, location, 1);
            }
        }

        /// <summary>
        /// Write a single register.
        /// </summary>
        /// <param name="slaveId">Slave ID the device</param>
        /// <param name="registerLocation">Location of register</param>
        /// <param name="value">Value to set</param>
        /// <returns>new value read back from the register</returns>
        public ushort[] WriteRegister(byte slaveId, ushort registerLocation, ushort value)
        {
            var location = System.Convert.ToUInt16(registerLocation - 1);
            ushort[] myValues = { value };

            lock (LockObject)
            {
                // Writes one register using the multiple-register write function rather than the
                // single-register one.
                _modbusSerialMaster.WriteMultipleRegisters(slaveId, location, myValues);
            }

            // Short pause before reading the value back. The read-back takes the lock again, so
            // another caller can run between the write and the read.
            Thread.Sleep(20);
            return ReadRegister(slaveId, registerLocation);
        }

        /// <summary>
        /// Closes the port, as the serial providers do.
        /// </summary>
        public void Dispose()
        {
            lock (LockObject)
            {
                if (_port.IsOpen)
                {
                    _port.Close();
                }
            }
        }
    }
}
