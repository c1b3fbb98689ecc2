/*
 * Reads and writes numbered device registers through the communication provider and keeps a local
 * copy of them in Addresses. GetAddress fills that copy on a miss by reading the register from the
 * device. The two setters change the cached entry first and then send the same value to the
 * device, so callers see the new value without reading it again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cyvira.Infrastructure;

namespace Cyvira.Devices
{
    public partial class Device
    {
        /// <summary>
        /// Removes the handler that the constructor and LoadPostSerialization attach, so later
        /// replies are no longer parsed into this device's frames.
        /// </summary>
        public void Dispose()
        {
            LowLevelDeviceCommunicationProvider.OnQueryComplete -= LowLeveQueryComplete;
        }

        /// <summary>
        /// Sends the same request and makes the same check as ReadAddress, but parses the value as
        /// a decimal with the invariant culture. ReadAddress routes register 92 here and truncates
        /// the result to an int.
        /// </summary>
        public virtual decimal ReadAddressAsDecimal(int location)
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");
            Exception error = null;
            // Up to five attempts. Each failure is logged and kept, and only the last one is
            // thrown, wrapping its cause.
            for (var x = 0; x < 5; x++)
            {
                try
                {
                    var response = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "$$R" + location.ToString() + "\r");
                    // Only letters, digits and punctuation are kept, so spaces and control
                    // characters in the reply cannot break the prefix check.
                    var audit = "";
                    response.ToCharArray().ToList().ForEach(c =>
                    {
                        if (Char.IsLetterOrDigit(c) || Char.IsPunctuation(c))
                            audit += c.ToString();
                    });
                    // The reply must start with the identifier and the location padded to three
                    // digits, for example "A092" for device "A" and register 92.
                    var validation = DeviceIdentifier + location.ToString("000");
                    if (!audit.StartsWith(validation))
                        throw new FormatException("Cannot read address " + location.ToString() + ". The response from the device appears to be invalid (" + response + ")."); 
                    return decimal.Parse(SplitAtEquals(response), CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    DebugLogger.Log("Failed to read address(" + location.ToString() + "): ", ex);
                    error = new Exception("Unable to read address " + location.ToString(), ex);
                }
            }
            if (error != null)
                throw error;
            throw new Exception("Cannot lock");
        }
        #region Helper functions
        protected virtual EPROMAddress GetAddress(int location, bool forceNew = false)
        {
            // forceNew drops the cached entry so the register is read again, as
            // ReadAnalogInputVolts does for register 7.
            if (forceNew)
                Addresses.Remove(location);
            if (!Addresses.Contains(location))
            {
                Addresses.Add(new EPROMAddress(location, ReadAddress(location)));
            }
            return Addresses[location];
        }
        protected virtual void WriteAddress(EPROMAddress address)
        {
            WriteAddress(address.Location, address.Value);
        }

        /// <summary>
        /// Integrates a value into a EPROM address overwritting, but not validation the value being changed.
        /// </summary>
        /// <param name="location">The EPROM address to write.</param>
        /// <param name="integrateValue">The value to integrate into the EPROM address.</param>
        /// <param name="bitMask">The bitmask.</param>
        protected virtual void IntegrateIntoAddress(int location, int integrateValue, int bitMask)
        {
            EPROMAddress address = GetAddress(location);
            // Overwrite the address value in memory
            address.IntegrateValue(integrateValue, bitMask);
           // Write the address to the device where it will be overwritten there as well
           WriteAddress(location, address.Value);
        }

        /// <summary>
        /// Replaces the whole register value, where IntegrateIntoAddress changes only the bits
        /// under its mask.
        /// </summary>
        protected virtual void SetAddress(int location, int addressValue)
        {
            EPROMAddress address = GetAddress(location);
            address.Value = addressValue;
            WriteAddress(location, address.Value);
        }

        public override string ToString()
        {
            return DeviceIdentifier;
        }
        #endregion

    }
}
