/*
 * Maps MeasurementType values to and from text using the ParameterTypeDescription attribute on
 * each enum member.
 */
namespace Cyvira.Devices
{
    using System;

    public static class ParameterTypeExtension
    {
        public static string GetDescription(this MeasurementType p)
        {
            // Reflects on the member named by the value and takes its first
            // ParameterTypeDescription; a member without one throws IndexOutOfRangeException.
            return ((ParameterTypeDescription)p.GetType().GetMember(p.ToString())[0]
                .GetCustomAttributes(typeof(ParameterTypeDescription), inherit: false)[0]).Description;
        }

        public static MeasurementType GetEnumValueFromDescription(this string value)
        {
            foreach (var enumItem in Enum.GetValues(typeof(MeasurementType)))
            {
                // Member names are tried first, ignoring case; descriptions are tried afterwards
                // and must match exactly.
                if (value.ToUpper() == Enum.GetName(typeof(MeasurementType), enumItem).ToUpper())
                {
                    return (MeasurementType)enumItem;
                }
            }

            foreach (var enumItem in Enum.GetValues(typeof(MeasurementType)))
            {
                if (value == GetDescription((MeasurementType)enumItem))
                {
                    return (MeasurementType)enumItem;
                }
            }

            // Text matching no name and no description falls back to Pressure.
            return MeasurementType.Pressure;
        }
    }
}
