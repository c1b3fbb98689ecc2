namespace Cyvira.Devices
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Serialized as a plain list of density entries, read from the density file.
    /// </summary>
    [CollectionDataContract]
    public class DensityUnitList : List<DensityUnit>
    {
        /// <summary>
        ///     Finds the density unit for the supplied gas.
        /// </summary>
        /// <param name="gasName">Name of the gas</param>
        /// <returns>Unit with that gas</returns>
        public DensityUnit FindByGas(string gasName)
        {
            // Match is exact and case-sensitive; returns null when no entry has that name, and the
            // first entry on duplicates.
            return Find(p => p.Gas == gasName);
        }
    }
}
