using System;

namespace Cyvira.Devices.Common.Attributes
{
    /// <summary>
    /// Names a device register that a property reads or writes.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class AddressedAttribute : Attribute
    {
        public AddressedAttribute(int address)
        {
            Address = address;
        }

        public int Address { get; private set; }
    }

    /// <summary>
    /// Names the bit of a register that a property stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class BitSetValueAttribute : Attribute
    {
        public BitSetValueAttribute(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }
    }
}
