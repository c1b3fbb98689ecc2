/*
 * Describes a unit by address value, label, measurement types and a multiplier to the standard
 * unit.
 */
namespace Cyvira.Devices
{
    public interface IUnit
    {
        int AddressValue { get; set; }

        string Label { get; set; }

        MeasurementType ParameterType { get; set; }

        MeasurementType? SubType { get; set; }

        MeasurementType? SecondarySubType { get; set; }

        MeasurementType[] ParamterTypes { get; set; }

        decimal ToStandardMultiplier { get; set; }
    }
}
