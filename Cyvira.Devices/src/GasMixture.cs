/*
 * Describes a mixture of two to five component gases, each held as a GasProperty with a percentage
 * and a Gas, together with the mixture's own name, number and menu list. GetFormattedSerialCommand
 * turns the mixture into one space-separated command line that grows with the number of components
 * present. Equality and hashing use only the name and the number. The public setters allow the
 * object to be filled in after the parameterless constructor.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    [DataContract]
    public class GasMixture
    {
        /// <summary>
        /// Leaves every property at its default, so the components and the menu list stay null
        /// until they are set.
        /// </summary>
        public GasMixture()
        { }

        /// <summary>
        /// The third to fifth components default to null, which is how a two-gas mixture is
        /// expressed.
        /// </summary>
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
        /// The output is the name, then the number, then for each component its percentage followed
        /// by its gas's number, so k components give 2 + 2k fields and a three-gas mix gives eight.
        /// The branch is chosen by checking components 3 to 5 for null, and every branch reads Gas1
        /// and Gas2. Example: a mixture "MIX" numbered 240, made of gas 1 at p1 and gas 4 at p2,
        /// gives "MIX 240 p1 1 p2 4", with each percentage in its ToString form.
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
        /// Only the name (ordinal, case-sensitive) and the number decide equality; the component
        /// gases and their percentages are ignored.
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

            // The runtime types must match exactly, so a subclass instance never equals a plain
            // GasMixture.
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
                // The name hash is multiplied by 397 and XORed with the number, and unchecked lets
                // the product wrap. A null name contributes zero, so an unnamed mixture numbered 7
                // hashes to 7.
                return ((GasName != null ? GasName.GetHashCode() : 0) * 397) ^ GasNumber;
            }
        }

        public override string ToString()
        {
            // Returns an empty string when GasName is null, because Format writes a null argument
            // as empty text.
            return string.Format("{0}", GasName);
        }
    }
}
