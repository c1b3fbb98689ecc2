using System;
using Cyvira.Devices.Common.Extensions;

namespace Cyvira.Devices
{
    public static class DeviceFamilyExtensions
    {
        /// <summary>
        /// Gets the MainMeasuremnt property of the DeviceFamilyDescriptionAttribute for the DeviceFamily.
        /// </summary>
        /// <param name="deviceFamily"></param>
        /// <returns>The MeasurementType (a.k.a. MesaurmentType) of the DeviceFamily.</returns>
        public static MeasurementType MeasurementType( this DeviceFamily deviceFamily )
        {
            // Reads the attribute placed on this enum member; a member without the attribute gets
            // whatever GetAttributeValue returns in that case.
            return deviceFamily.GetAttributeValue<DeviceFamilyDescriptionAttrubute,MeasurementType>(
                    x => x.MainMeasurementType );
        }

        /// <summary>
        /// Gets the Family property of the DeviceFamilyDescriptionAttribute for the DeviceFamily.
        /// </summary>
        /// <param name="deviceFamily"></param>
        /// <returns>The Family (or ProductFamily) member of the DeviceFamily.</returns>
        public static ProductFamily ProductFamily( this DeviceFamily deviceFamily )
        {
            return deviceFamily.GetAttributeValue<DeviceFamilyDescriptionAttrubute,ProductFamily>( x => x.Family );
        }

        /// <summary>
        /// Returns the closest representable DeviceFamily member that is a parent (or identical) to the
        /// original member. For example, EGP returns GP, which returns G, which returns G (and is thus
        /// equal to the original member).
        /// </summary>
        /// <param name="family"></param>
        /// <returns></returns>
        public static DeviceFamily ClosestRepresentableFamily( this DeviceFamily family )
        {
            // Non-negative values are the representable families; negative ones are walked back to
            // a parent by name below.
            if ((int) family >= 0)
                // We already have a representable family
                return family;

            // The name of the member is the starting point, so the search depends on parent
            // families being name prefixes of their children.
            string fam = family.ToString();

            // Trim 'E' for Electronic.
            if (fam.StartsWith("E"))
                fam = fam.Substring(1);

            // Find a representable family by tring to trim the end character if an error occurrs
            while (fam.Length >= 1)
            {
                // Enum.TryParse also accepts numeric strings and comma lists, so any such name
                // would parse too. A negative member found this way is not representable either.
                DeviceFamily result;
                if (Enum.TryParse(fam, out result) && (int) result >= 0)
                    return result;
                
                // Dropping one trailing character per pass tries ever shorter prefixes, so "GP" is
                // tried before "G".
                fam = fam.RemoveLastCharacter();
            }

            // We were not able to find a representable type
            throw new NullReferenceException( $"There is no representable device type for {family.ToString()}." );
        }
    }
}
