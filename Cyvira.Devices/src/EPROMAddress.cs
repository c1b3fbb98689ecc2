/*
 * Models one EPROM cell as a location/value pair that serializes through data contracts. It raises
 * PropertyChanged only when the value actually changes. It supports bit tests and merging masked
 * bits into the stored value. Error and target-value objects are built from strings and attached
 * to the address. Equality and hashing use both location and value.
 */
using Cyvira.Devices.Common;
using Cyvira.Devices.Common.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization;
using static System.TimeZone;

namespace Cyvira.Devices
{
    [DataContract]
    public class EPROMAddress :  INotifyPropertyChanged
    {
        public EPROMAddress(int location, int value)
        {
            Location = location;
            Value = value;
        }
        [DataMember]
        public int Location { get; set; }
        [DataMember]
        public int Value
        {
            get => _Value;
            set
            {
                // Skipping equal assignments means rewriting the same value notifies no listeners.
                if (_Value != value)
                {
                    _Value = value;
                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        private int _Value
        {
            get; set;
        }

        public EPROMAddressError Error { get; private set; }
        public EPROMAddressTargetValue TargetValue { get; private set; }
        public EPROMAddressAudit Audit { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetError(string error)
        {
            // Each call replaces any earlier error object; SetTargetValue behaves the same way.
            this.Error = new EPROMAddressError(this, error);
        }

        public void SetTargetValue(string value)
        {
            this.TargetValue = new EPROMAddressTargetValue(this, value);
        }

        public override string ToString()
        {
            return $"Address {Location} = {Value}";
        }

        /// <summary>
        /// True only when every bit of value is set; with Value 6, 2 gives true but 3 gives false.
        /// </summary>
        public bool BitIsSet(int value)
        {
            return (this.Value & value) == value;
        }

        public void IntegrateValue(int value, int mask)
        {
            // integrate value to existing address
            int inverted = ~mask;
            // Clears the masked bits before adding; Value 0xF3, mask 0x0F, value 0x05 gives
            // updated 0xF0, then 0xF5.
            int updated = this & inverted;
            Value = updated + value;
        }

        public override int GetHashCode()
        {
            // Built from the same fields Equals compares, so changing Value alters the hash of an
            // address already stored in a hashed collection.
            return (Location.ToString() + " = " + Value.ToString()).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is EPROMAddress address))
                return false;
            else
                return address.Location == this.Location && address.Value == this.Value;
        }

        public static int operator &(EPROMAddress address, int mask) => address.Value & mask;

        /// <summary>
        /// Compares only Value and ignores Location, unlike Equals.
        /// </summary>
        public static bool operator ==(EPROMAddress address, int x) => address.Value == x;

        public static bool operator !=(EPROMAddress address, int x) => address.Value != x;
    }
}
