namespace Cyvira.Devices
{
    /// <summary>
    /// Provides the unit table and the gas density table used by the converters.
    /// </summary>
    public interface IUnitProvider
    {
        /// <summary>
        /// The read unit rows from db.
        /// </summary>
        /// <returns>
        /// The <see cref="UnitList"/>.
        /// </returns>
        UnitList GetUnits();

        /// <summary>
        /// The read density unit rows from db.
        /// </summary>
        /// <returns>
        /// The <see cref="DensityUnitList"/>.
        /// </returns>
        DensityUnitList GetGasDesities();
    }
}
