using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    /// <summary>
    /// A Gas Property is any gas, and its volumetric percentage in a mixture.
    /// </summary>
    public class GasProperty
    {
        public GasProperty( Gas gas, double gasPercentage )
        {
            Gas = gas;
            Percentage = gasPercentage;
        }

        /// <summary>
        /// Leaves Gas null, which ToString below would dereference.
        /// </summary>
        public GasProperty() { }

        /// <summary>
        /// The volumetric percentage present.
        /// </summary>
        [DataMember]
        public double Percentage { get; set; }

        /// <summary>
        /// The actual gas.
        /// </summary>
        [DataMember]
        public Gas Gas { get; set; }

        public override string ToString()
        {
            // Example: a gas with short name "N2" at 80 gives "N2 : 80%".
            return $"{Gas.ShortGasName} : {Percentage}%";
        }
    }
}
