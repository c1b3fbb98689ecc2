/*
 * Converts measurements and scales into named units. Mass and volumetric flow conversions also
 * take the current gas, while pressure and temperature conversions do not. Temperature has no
 * Scale overload.
 */
namespace Cyvira.Devices
{
    public interface IMeasurementConverter
    {
        Measurement ConvertMassFlowTo(Measurement reading, string units, string currentGas);


        Scale ConvertMassFlowTo(Scale reading, string units, string currentGas);

        Measurement ConvertPressureTo(Measurement reading, string units);

        Scale ConvertPressureTo(Scale scale, string units);

        Measurement ConvertVolumetricFlowTo(Measurement reading, string units, string currentGas);

        Scale ConvertVolumetricFlowTo(Scale reading, string units, string currentGas);

        Measurement ConvertTemperatureTo(Measurement reading, string units);
    }
}
