/*
 * Turns device reads into text commands for the serial transport inherited from
 * SerialCommunicationProvider. Each command is the device identifier, a suffix and a carriage
 * return. Commands expecting one line go through TransactData, and commands expecting lists go
 * through TransactDataAll. Numeric replies pass through SplitAtEquals, which takes the text from
 * character 10 up to the next space, and are then parsed as int, float or decimal. The ReadAddress
 * variants, ReadAddressAsDecimal and the two list reads rethrow failures as a plain Exception,
 * keeping the cause as the inner exception. Query and TryReadAddress absorb transport errors
 * instead.
 */
using System;
using System.Globalization;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using Cyvira.Devices.Common.Events;

namespace Cyvira.Devices.CommunicationProviders
{
    /// <summary>
    /// The COM Port provider.
    /// </summary>
    [Synchronization]
    public class LowLevelDeviceCommunicationProvider : SerialCommunicationProvider, ILowLevelDeviceCommunicationProvider
    {
        /// <summary>
        /// The initialize new instance of ComPort.
        /// </summary>
        /// <param name="portNumber">
        ///     The port number.
        /// </param>
        /// <param name="useMonitor">A value indicating whether or not to use communication monitoring</param>
        public LowLevelDeviceCommunicationProvider(int portNumber, bool useMonitor) : this(portNumber, 19200, useMonitor)
        {

        }

        /// <summary>
        /// Exposes the inherited Port itself, so assigning a new port redirects every later
        /// transaction; the setter neither opens nor closes either port.
        /// </summary>
        public System.IO.Ports.SerialPort SerialPort
        {
            get { return this.Port; }
            set { this.Port=value; }
        }

        /// <summary>
        /// The initialize new instance of ComPort.
        /// </summary>
        /// <param name="portNumber">
        ///     The port number.
        /// </param>
        /// <param name="baud">
        /// The baud rate
        /// </param>
        /// <param name="useMonitor">A value indicating whether or not to use communication monitoring</param>
        public LowLevelDeviceCommunicationProvider(int portNumber, int baud, bool useMonitor) : base("COM" + portNumber, baud, useMonitor)
        {
        }

        /// <summary>
        /// Raised by Query only after a successful exchange, with the raw reply including the
        /// newline TransactData appends.
        /// </summary>
        public event EventHandler<EventArgs<string>> OnQueryComplete;

        public int ReadAddress(string deviceIdentifier, int address)
        {
            try
            {
                var response = TransactData(deviceIdentifier + "$$R" + address + "\r");
                // Address 92 is parsed as a float and the cast truncates toward zero, so "12.9"
                // gives 12; every other address must reply with a whole number, parsed with the
                // current culture.
                if (address == 92)
                {
                    return (int)float.Parse(SplitAtEquals(response), CultureInfo.InvariantCulture);
                }
                else
                {
                    return int.Parse(SplitAtEquals(response));
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to read address " + address + " on the device " + deviceIdentifier + ".", ex);
            }
        }

        public String ReadGasList(string deviceIdentifier)
        {
            try
            {
                // TransactDataAll keeps reading lines until a read times out or an empty line
                // arrives, so unless the device sends an empty line this call ends only after a
                // timeout; it returns the lines joined with the port's newline.
                return TransactDataAll(deviceIdentifier + "??G*\r");
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to retrieve gas list on device", ex);
            }
        }

        public String ReadGasMenuList(string deviceIdentifier)
        {
            try
            {
                // Same multi-line collection as ReadGasList, with a different command suffix.
                return TransactDataAll(deviceIdentifier + "QGVM\r");
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to retrieve gas menu list on device", ex);
            }
        }

        public Decimal ReadAddressAsDecimal(string deviceIdentifier, int address)
        {
            try
            {
                var response = TransactData(deviceIdentifier + "$$R" + address + "\r");
                // Keeps the fractional part, always uses the invariant culture and has no special
                // case for address 92.
                return Decimal.Parse(SplitAtEquals(response), CultureInfo.InvariantCulture);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to read address " + address + " on the device " + deviceIdentifier + ".", ex);
            }
        }

        /// <summary>
        /// The read address.
        /// </summary>
        /// <param name="deviceIdentifier">
        /// The address.
        /// </param>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="delay">
        /// The delay.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int ReadAddress(string deviceIdentifier, int address, int delay)
        {
            try
            {
                var response = TransactData(deviceIdentifier + "$$R" + address + "\r");
                // The pause comes after the reply and before parsing, so it holds the caller and
                // delays any next command, not this exchange.
                Thread.Sleep(delay);
                if (address == 92)
                {
                    return (int)float.Parse(SplitAtEquals(response), CultureInfo.InvariantCulture);
                }
                return int.Parse(SplitAtEquals(response));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to read address " + address + " on the device " + deviceIdentifier + ".", ex);
            }
        }

        /// <summary>
        /// The query.
        /// </summary>
        /// <param name="deviceIdentifier">
        /// The device identifier.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string Query(string deviceIdentifier)
        {
            // A failed transaction leaves this empty string as the return value instead of
            // throwing.
            string response = "";
            bool success = true;
            try
            {
                response = TransactData(deviceIdentifier + "\r");
            }
            catch
            {
                success = false;
            }

            if (success)
            {
                if (this.OnQueryComplete != null)
                {
                    try
                    {
                        // Subscriber exceptions are swallowed so the reply is still returned.
                        this.OnQueryComplete.Invoke(this, new EventArgs<string>(response));
                    }
                    catch
                    {

                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Retries only when the transport throws; a reply that fails to parse is not retried but
        /// reaches the outer catch and is rethrown wrapped. With numberOfAttempts of zero or less
        /// no command is sent, and the method returns false with -1.
        /// </summary>
        public bool TryReadAddress(string deviceIdentifier, int address, out int valueResponse, int numberOfAttempts = 2)
        {
            try
            {
                var attemptCounter = 0;
                while (attemptCounter < numberOfAttempts)
                {
                    attemptCounter++;
                    string response = "";
                    bool success = true;
                    try
                    {
                        response = TransactData(deviceIdentifier + "$$R" + address + "\r");
                    }
                    catch
                    {
                        success = false;
                    }
                    if (success)
                    {
                        if (address == 92)
                        {
                            valueResponse = (int)float.Parse(SplitAtEquals(response), CultureInfo.InvariantCulture);
                            return true;
                        }
                        else
                        {
                            valueResponse = int.Parse(SplitAtEquals(response));
                            return true;
                        }
                    }
                }

                valueResponse = -1;
                return false;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to read address " + address + " on the device " + deviceIdentifier + ".", ex);
            }
        }

        /// <summary>
        /// Looks for no equals sign: it assumes the value starts at character 10 and runs to the
        /// next space, or else to the end minus the final character, the carriage return
        /// TransactData appends.
        /// </summary>
        private static string SplitAtEquals(string toSplit)
        {
            try
            {
                int pos = toSplit.IndexOf(" ", 10, StringComparison.Ordinal);
                // For "0123456789742 x\r" the space is at 13, giving Substring(10, 3) = "742"; for
                // "0123456789742\r" there is no space, so the length is 14 - 1 - 10 = 3 and the
                // result is again "742".
                return toSplit.Substring(10, pos == - 1 ? toSplit.Length - 1 - 10 : pos - 10);
            }
            catch(System.Exception ex)
            {
                // Replies of 10 characters or fewer make IndexOf or Substring throw, reported here
                // with the whole reply.
                throw new System.InvalidOperationException("Unable to split \"" + toSplit + "\" at the equals sign.", ex);
            }
        } 
    }
}
