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
                // Raises the event only on a real change. The backing value starts at 0, so
                // constructing with value 0 raises nothing.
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

        /// <summary>
        /// Each call replaces the previous error object rather than adding to it.
        /// </summary>
        public void SetError(string error)
        {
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
        /// True only when every bit of value is set. Example: with Value 6, BitIsSet(4) is true and
        /// BitIsSet(5) is false. A value of 0 is always true.
        /// </summary>
        public bool BitIsSet(int value)
        {
            return (this.Value & value) == value;
        }

        /// <summary>
        /// Clears the bits selected by mask, then adds value in their place. Example: Value 0xF3,
        /// mask 0x0F, value 0x05 gives 0xF0 + 0x05 = 0xF5. Because it adds rather than ORs, value
        /// is expected to use only bits inside mask.
        /// </summary>
        public void IntegrateValue(int value, int mask)
        {
            // integrate value to existing address
            int inverted = ~mask;
            // Uses the & operator below, so this is Value with the masked bits cleared.
            int updated = this & inverted;
            // Goes through the Value setter, so PropertyChanged fires only if the merged result
            // differs.
            Value = updated + value;
        }

        /// <summary>
        /// Built from the same Location and Value that Equals compares, so equal addresses hash
        /// alike. Setting Value changes the hash, so an instance must not be changed while it is a
        /// key in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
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
        /// Compares Value with an int and ignores Location. A null address throws
        /// NullReferenceException. Two EPROMAddress operands still compare by reference, because no
        /// overload takes two addresses.
        /// </summary>
        public static bool operator ==(EPROMAddress address, int x) => address.Value == x;

        public static bool operator !=(EPROMAddress address, int x) => address.Value != x;
    }

    [DataContract]
    public class GasMenu
    {
        private static readonly IEqualityComparer<GasMenu> SelectionComparerInstance = new SelectionEqualityComparer();

        public GasMenu(GasStub gasStub, int displayOrder)
        {
            Selection = gasStub;
            DisplayOrder = displayOrder;
        }

        /// <summary>
        /// DisplayOrder stays 0 here.
        /// </summary>
        public GasMenu(GasStub gasStub)
        {
            Selection = gasStub;
        }

        [DataMember]
        [DisplayName("SELECTION")]
        public GasStub Selection { get; protected set; }

        [DataMember]
        [DisplayName("DISPLAY ORDER")]
        public int DisplayOrder { get; protected set; }

        public override string ToString()
        {
            return string.Format(Selection.GetDescription());
        }

        public static IEqualityComparer<GasMenu> SelectionComparer => SelectionComparerInstance;

        /// <summary>
        /// Equality and hashing use Selection only, so entries that differ only in DisplayOrder
        /// count as the same menu entry.
        /// </summary>
        protected bool Equals(GasMenu other)
        {
            return Selection == other.Selection;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if(obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((GasMenu)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the numeric Selection, which matches Equals.
            return (int)Selection;
        }

        /// <summary>
        /// Gives the same result as Equals, but also accepts null operands on either side.
        /// </summary>
        private sealed class SelectionEqualityComparer : IEqualityComparer<GasMenu>
        {
            public bool Equals(GasMenu x, GasMenu y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null))
                {
                    return false;
                }

                if (ReferenceEquals(y, null))
                {
                    return false;
                }

                if (x.GetType() != y.GetType())
                {
                    return false;
                }
                return x.Selection == y.Selection;
            }

            public int GetHashCode(GasMenu obj)
            {
                return (int) obj.Selection;
            }
        }

    }

    [DataContract]
    public class GasMixture
    {
        public GasMixture()
        { }

        public GasMixture(string shortGasName, int gasNumber, GasMenuList gasMenuList, GasProperty gas1Properties, GasProperty gas2Properties, GasProperty gas3Properties = null, GasProperty gas4Properties = null, GasProperty gas5Properties = null)
        {
            GasName = shortGasName;
            GasNumber = gasNumber;
            GasMenuEntriesList = gasMenuList;
            Gas1Properties = gas1Properties;
            Gas2Properties = gas2Properties;
            Gas3Properties = gas3Properties;
            Gas4Properties = gas4Properties;
            Gas5Properties = gas5Properties;
        }

        [DataMember]
        [DisplayName("GAS NAME")]
        public string GasName { get; set; }

        [DataMember]
        [DisplayName("GAS #")]
        public int GasNumber { get; set; }

        [DataMember]
        [DisplayName("GAS MENU")]
        public GasMenuList GasMenuEntriesList { get; set; }

        [DataMember]
        [DisplayName("GAS 1")]
        public GasProperty Gas1Properties { get; set; }
        [DataMember]
        [DisplayName("GAS 2")]
        public GasProperty Gas2Properties { get; set; }
        [DataMember]
        [DisplayName("GAS 3")]
        public GasProperty Gas3Properties { get; set; }
        [DataMember]
        [DisplayName("GAS 4")]
        public GasProperty Gas4Properties { get; set; }
        [DataMember]
        [DisplayName("GAS 5")]
        public GasProperty Gas5Properties { get; set; }


        /// <summary>
        /// The mix size comes from which of gases 3 to 5 are null, checked from the top down. Gas 1
        /// and 2 must always be set, and the slots must be filled in order. For example, if gas 4
        /// is set while gas 3 is null, the 4-gas branch dereferences gas 3 and throws. Example:
        /// GasName "MIX1", GasNumber 12, 50% of gas 3 and 50% of gas 7 gives "MIX1 12 50 3 50 7".
        /// </summary>
        public string GetFormattedSerialCommand()
        {
            // The finished text is passed to string.Format as an argument, so a name containing {
            // or } is kept as it is. Fields are separated by spaces, so a name containing a space
            // shifts every field after it.
            if (Gas3Properties == null && Gas4Properties == null && Gas5Properties == null)
            {
                //Normal mix gas command (2-gas)
                return string.Format("{0}", this.GasName + " " + this.GasNumber.ToString() + " " + this.Gas1Properties.Percentage.ToString() + " " + this.Gas1Properties.Gas.GasNumber.ToString() + " " + this.Gas2Properties.Percentage.ToString() + " " + this.Gas2Properties.Gas.GasNumber.ToString());
            }
            else if (Gas4Properties == null && Gas5Properties == null)
            {
                //3-gas mix
                return string.Format("{0}", this.GasName + " " + this.GasNumber.ToString() + " " + this.Gas1Properties.Percentage.ToString() + " " + this.Gas1Properties.Gas.GasNumber.ToString() + " " + this.Gas2Properties.Percentage.ToString() + " " + this.Gas2Properties.Gas.GasNumber.ToString() + " " + this.Gas3Properties.Percentage.ToString() + " " + this.Gas3Properties.Gas.GasNumber.ToString());

            }
            else if (Gas5Properties == null)
            {
                //4-gas mix
                return string.Format("{0}", this.GasName + " " + this.GasNumber.ToString() + " " + this.Gas1Properties.Percentage.ToString() + " " + this.Gas1Properties.Gas.GasNumber.ToString() + " " + this.Gas2Properties.Percentage.ToString() + " " + this.Gas2Properties.Gas.GasNumber.ToString() + " " + this.Gas3Properties.Percentage.ToString() + " " + this.Gas3Properties.Gas.GasNumber.ToString() + " " + this.Gas4Properties.Percentage.ToString() + " " + this.Gas4Properties.Gas.GasNumber.ToString());

            }

            //5-gas mix
            return string.Format("{0}", this.GasName + " " + this.GasNumber.ToString() + " " + this.Gas1Properties.Percentage.ToString() + " " + this.Gas1Properties.Gas.GasNumber.ToString() + " " + this.Gas2Properties.Percentage.ToString() + " " + this.Gas2Properties.Gas.GasNumber.ToString() + " " + this.Gas3Properties.Percentage.ToString() + " " + this.Gas3Properties.Gas.GasNumber.ToString() + " " + this.Gas4Properties.Percentage.ToString() + " " + this.Gas4Properties.Gas.GasNumber.ToString() + " " + this.Gas5Properties.Percentage.ToString() + " " + this.Gas5Properties.Gas.GasNumber.ToString());

        }

        /// <summary>
        /// Identity is name plus number only. Two mixes with different gas compositions but the
        /// same name and number are equal.
        /// </summary>
        protected bool Equals(GasMixture other)
        {
            return string.Equals(GasName, other.GasName) && GasNumber == other.GasNumber;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GasMixture)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap instead of throwing. A null name hashes
                // as 0, in line with string.Equals treating two nulls as equal.
                return ((GasName != null ? GasName.GetHashCode() : 0) * 397) ^ GasNumber;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}", GasName);
        }
    }

    [CollectionDataContract]
    public class GasMixtureList : List<GasMixture>
    {
        public GasMixtureList()
        { }

        public GasMixtureList(IEnumerable<GasMixture> existing)
        {
            AddRange(existing);
        }

        /// <summary>
        /// Returns the first mixture whose name matches exactly, comparing case-sensitively, or
        /// null if none matches. Duplicate names are not rejected, so later ones are unreachable
        /// here.
        /// </summary>
        public GasMixture this[string name]
        {
            get
            {
                return this.FirstOrDefault(x => x.GasName == name);
            }
        }

        public void Add(string shortGasName, int gasNumber, GasMenuList gasMenuList, GasProperty gas1Properties, GasProperty gas2Properties, GasProperty gas3Properties = null, GasProperty gas4Properties = null, GasProperty gas5Properties = null)
        {
            base.Add(new GasMixture(shortGasName, gasNumber, gasMenuList, gas1Properties, gas2Properties, gas3Properties, gas4Properties, gas5Properties));
        }

        public GasMixture FindByShortGasName(string shortName)
        {
            return Find(x => x.GasName == shortName);
        }

        public GasMixture FindByGasNumber(int gasNumber)
        {
            // List.Find returns null when no mixture has this number. If several share the number,
            // the first one wins.
            return Find(x => x.GasNumber == gasNumber);
        }
    }

    [DataContract]
    [KnownType(typeof(GasMenu))]
    public class Gas
    {
        public Gas(int gasNumber, string shortGasName, string longGasName, double absViscosity, double compressibility, double molWeight, int perfectAdj, int pressSlope, int tempSlope, int pressTempCoef, int tempPressCoef, GasMenu primaryMenuLocation, GasMenu secondaryMenuLocation)
        {
            GasNumber = gasNumber;
            ShortGasName = shortGasName;
            LongGasName = longGasName;
            AbsoluteViscosity = absViscosity;
            Compressibility = compressibility;
            MolecularWeight = molWeight;
            PerfectAdjustment = perfectAdj;
            PressureSlope = pressSlope;
            TemperatureSlope = tempSlope;
            PrimaryMenu = primaryMenuLocation;
            SecondaryMenu = secondaryMenuLocation;
            PressureTemperatureCoefficient = pressTempCoef;
            TemperaturePressureCoefficient = tempPressCoef;
        }

        /// <summary>
        /// Every other property keeps its default: null for the names and menus, 0 for the numbers.
        /// </summary>
        public Gas(int gasNumber, string shortGasName)
        {
            GasNumber = gasNumber;
            ShortGasName = shortGasName;
        }

        [DataMember]
        [DisplayName("GAS #")]
        public int GasNumber { get; protected set; }

        [DataMember]
        [DisplayName("SHORT NAME")]
        public string ShortGasName { get; protected set; }

        [DataMember]
        [DisplayName("LONG NAME")]
        public string LongGasName { get; protected set; }

        [DataMember]
        [DisplayName("ABS. VISCOSITY")]
        public double AbsoluteViscosity { get; protected set; }

        [DataMember]
        [DisplayName("COMPRESSIBILITY")]
        public double Compressibility { get; protected set; }

        [DataMember]
        [DisplayName("MOL. WEIGHT")]
        public double MolecularWeight { get; protected set; }

        [DataMember]
        [DisplayName("PCCM ADJ.")]
        public int PerfectAdjustment { get; protected set; }

        [DataMember]
        [DisplayName("PRESS. SLOPE")]
        public int PressureSlope { get; protected set; }

        [DataMember]
        [DisplayName("TEMP. SLOPE")]
        public int TemperatureSlope { get; protected set; }

        [DataMember]
        [DisplayName("PRESS. TEMP. COEFF.")]
        public int PressureTemperatureCoefficient { get; protected set; }

        [DataMember]
        [DisplayName("TEMP. PRESS. COEFF.")]
        public int TemperaturePressureCoefficient { get; protected set; }

        [DataMember]
        [DisplayName("PRIMARY MENU")]
        public GasMenu PrimaryMenu { get; protected set; }

        [DataMember]
        [DisplayName("SECONDARY MENU")]
        public GasMenu SecondaryMenu { get; protected set; }


        #region Equality
        /// <summary>
        /// Identity is number plus short name. Physical properties and menus are ignored.
        /// </summary>
        protected bool Equals(Gas other)
        {
            return GasNumber == other.GasNumber && string.Equals(ShortGasName, other.ShortGasName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((Gas)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (GasNumber * 397) ^ (ShortGasName != null ? ShortGasName.GetHashCode() : 0);
            }
        }
        #endregion Equality

        public override string ToString()
        {
            return ShortGasName;
        }

        /// <summary>
        /// double.ToString uses the current culture, so the decimal separator can be a comma. A
        /// null LongGasName is added as empty text, which leaves two spaces side by side.
        /// </summary>
        public string GetFormatedGasProperties()
        {
            return string.Format(GasNumber.ToString() + " " + ShortGasName + " " + LongGasName + " " + AbsoluteViscosity.ToString() + " " + Compressibility.ToString() + " " + MolecularWeight.ToString()
                + " " + PerfectAdjustment.ToString() + " " + PressureSlope.ToString() + " " + TemperatureSlope.ToString() + " " + PressureTemperatureCoefficient.ToString() + " " + TemperaturePressureCoefficient.ToString());
        }
    }
}
