// Stand-in for the NModbus library's serial master, which no package registry here serves:
// a small Modbus RTU master over a SerialPort, with function codes 3 (read holding registers)
// and 16 (write multiple registers), frames checked with CRC-16.
using System;
using System.IO;
using System.IO.Ports;

namespace Modbus.Device
{
    public interface IModbusSerialMaster
    {
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private readonly SerialPort port;

        private ModbusSerialMaster(SerialPort port)
        {
            this.port = port;
        }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort);
        }

        /// <summary>
        /// This stub makes no range check on numberOfPoints, unlike NModbus, which throws
        /// ArgumentException for values outside 1 to 125.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            var reply = Transact(new byte[] { slaveAddress, 3, Hi(startAddress), Lo(startAddress), Hi(numberOfPoints), Lo(numberOfPoints) },
                3 + 2 * numberOfPoints);
            var values = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                values[i] = (ushort)(reply[3 + 2 * i] << 8 | reply[4 + 2 * i]);
            return values;
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var request = new byte[7 + 2 * data.Length];
            request[0] = slaveAddress;
            request[1] = 16;
            request[2] = Hi(startAddress);
            request[3] = Lo(startAddress);
            request[4] = Hi((ushort)data.Length);
            request[5] = Lo((ushort)data.Length);
            request[6] = (byte)(2 * data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                request[7 + 2 * i] = Hi(data[i]);
                request[8 + 2 * i] = Lo(data[i]);
            }
            Transact(request, 6);
        }

        /// <summary>
        /// Sends the request with its CRC and reads a reply of the expected length (less the CRC),
        /// or the five bytes of an exception reply.
        /// </summary>
        private byte[] Transact(byte[] request, int replyLength)
        {
            var crc = Crc16(request, request.Length);
            port.DiscardInBuffer();
            port.Write(request, 0, request.Length);
            port.Write(new[] { (byte)crc, (byte)(crc >> 8) }, 0, 2);
            var reply = new byte[replyLength + 2];
            Read(reply, 0, 5);
            if (reply[0] != request[0] || (reply[1] & 0x7F) != request[1])
                throw new IOException("The Modbus reply does not answer the request.");
            // An exception reply throws IOException in this stub, where NModbus throws its
            // SlaveException carrying the slave's code.
            if ((reply[1] & 0x80) != 0)
                throw new IOException("The Modbus slave answered exception code " + reply[2] + ".");
            Read(reply, 5, reply.Length - 5);
            var check = Crc16(reply, replyLength);
            if (reply[replyLength] != (byte)check || reply[replyLength + 1] != (byte)(check >> 8))
                throw new IOException("The Modbus reply failed its CRC check.");
            return reply;
        }

        private void Read(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                var read = port.Read(buffer, offset, count);
                offset += read;
                count -= read;
            }
        }

        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        private static byte Hi(ushort value) => (byte)(value >> 8);

        private static byte Lo(ushort value) => (byte)value;
    }
}
