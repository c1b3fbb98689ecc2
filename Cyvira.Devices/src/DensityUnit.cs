namespace Cyvira.Devices
{
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents a density unit (g/l)
    /// </summary>
    [DataContract]
    public class DensityUnit
    {
        /// <summary>
        /// Parameterless constructor for serialization; it starts with an empty gas name and a
        /// density of 1.
        /// </summary>
        public DensityUnit()
            : this(string.Empty, 1.0f)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DensityUnit" /> class.
        /// </summary>
        /// <param name="gas">Name of the gas</param>
        /// <param name="density">Density in g/l</param>
        public DensityUnit(string gas, float density)
        {
            // Density is a float and is cast to decimal at the point of use, so table values lose
            // float precision.
            Gas = gas;
            Density = density;
        }

        /// <summary>
        ///     Gets or sets the name of the gas.
        /// </summary>
        [DataMember]
        public string Gas { get; set; }

        /// <summary>
        ///     Gets or sets the density in g/l
        /// </summary>
        [DataMember]
        public float Density { get; set; }
    }
}
