/*
 * Holds one gas's physical constants, calibration coefficients and the two menu entries that list
 * it, as a data contract whose DisplayName attributes give each property a column heading. The
 * full constructor fills every property, while the short one sets only the number and the short
 * name. Two gases are equal when their runtime type, number and short name match, and the hash is
 * built from the same two values, so instances can key dictionaries and sets.
 * GetFormatedGasProperties joins the numeric and name fields into one space-separated line.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    [DataContract]
    [KnownType(typeof(GasMenu))]
    public class Gas
    {
        /// <summary>
        /// Every argument is stored unchanged and nothing is range-checked, so a null name or a
        /// negative slope is kept as given.
        /// </summary>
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
        /// Every other property keeps its default: the long name and both menus are null and the
        /// numbers are zero. Equality, hashing and ToString still work, because they read only the
        /// number and the short name.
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
        /// Only the number and the short name count, compared with ordinal, case-sensitive string
        /// equality. Two gases that differ only in viscosity, coefficients or menus are equal.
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

            // The runtime types must match exactly, so a subclass instance never equals a plain
            // Gas, even with the same number and name.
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
                // The gas number is multiplied by 397 before the XOR with the name hash, and
                // unchecked lets that product wrap instead of throwing. For example, gas 5 with a
                // null name hashes to 1985.
                return (GasNumber * 397) ^ (ShortGasName != null ? ShortGasName.GetHashCode() : 0);
            }
        }
        #endregion Equality

        public override string ToString()
        {
            // Returns null for a gas built with a null short name.
            return ShortGasName;
        }

        public string GetFormatedGasProperties()
        {
            // Fields appear in a fixed order, from the number to the temperature-pressure
            // coefficient, and the menus are left out. The doubles are formatted with the current
            // culture, so their decimal separator follows the thread's culture. A null long name
            // leaves two adjacent spaces.
            return string.Format(GasNumber.ToString() + " " + ShortGasName + " " + LongGasName + " " + AbsoluteViscosity.ToString() + " " + Compressibility.ToString() + " " + MolecularWeight.ToString()
                + " " + PerfectAdjustment.ToString() + " " + PressureSlope.ToString() + " " + TemperatureSlope.ToString() + " " + PressureTemperatureCoefficient.ToString() + " " + TemperaturePressureCoefficient.ToString());
        }
    }
}
