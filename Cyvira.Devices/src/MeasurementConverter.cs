/*
 * Converts flow, pressure and temperature readings between units by going through one pivot per
 * quantity: SLPM for flow, the PSI family for pressure and degrees Celsius for temperature.
 * Multipliers and gas densities come from the IUnitProvider passed in, while mass flow labels use
 * fixed factors to and from grams per minute. A mass flow becomes SLPM by dividing grams per
 * minute by the gas density in g/l, so those conversions need the gas name. Results built with the
 * two-argument Measurement constructor are rounded to 5 places.
 */
namespace Cyvira.Devices
{
    using System;
    using System.Linq;

    /// <summary>
    ///     The measurement conversion utility.
    /// </summary>
    public class MeasurementConverter : IMeasurementConverter
    {
        /// <summary>
        /// Labels listed here take the mass path through grams per minute even when the unit
        /// provider also knows them; the check is an exact, case-sensitive match.
        /// </summary>
        private static readonly string[] DensityUnits = new string[]
        {
            "Grams/S",
            "g/s",
            "Grams/M",
            "g/m",
            "Grams/H",
            "g/h",
            "Kg/M",
            "kg/h",
            "Kg/H",
            "kg/h",
            "Lbs/M",
            "lb/m",
            "Lbs/H",
            "lb/h",
            "mg/M",
            "mg/m",
            "Kg/M",
            "kg/m",
            "Kg/H",
            "kg/h",
            "mg/S",
            "mg/s",
            "oz/s",
            "oz/m"
        };

        /// <summary>
        /// The provider is stored once and passed to the static helpers, which call GetUnits or
        /// GetGasDesities on every conversion.
        /// </summary>
        public MeasurementConverter(IUnitProvider conversionUnitProvider)
        {
            ConversionUnitProvider = conversionUnitProvider;
        }

        private IUnitProvider ConversionUnitProvider { get; set; }

        /// <summary>
        ///     Converts mass flow to another supported unit of measurement.
        ///     Returns the same unit as passed in if the units are the same.
        /// </summary>
        /// <param name="reading">Flow reading</param>
        /// <param name="units">Units to convert the flow reading to</param>
        /// <returns>Converted measurement</returns>
        public Measurement ConvertMassFlowTo(Measurement reading, string units, string currentGas)
        {
            // An empty or null target returns the reading unchanged here, whereas the Scale
            // overloads throw for it.
            if (reading.Units == units || string.IsNullOrEmpty(units))
            {
                return reading;
            }

            // Converts to SLPM and back out: 10 g/m of a gas with density 2.0 becomes 5 SLPM, then
            // 5 x 2.0 / 60 = 0.16667 labelled "Grams/S" when the target is g/s.
            return FromSLPM(ToSLPM(reading, currentGas, ConversionUnitProvider), units, currentGas, ConversionUnitProvider);
        }

        public Scale ConvertMassFlowTo(Scale scale, string units, string currentGas)
        {
            if (string.IsNullOrEmpty(units))
            {
                throw new ArgumentNullException("No units to convert to were passed.");
            }

            // The range goes through the two-argument Measurement constructor and is rounded to 5
            // places, while the returned Scale keeps the original DecimalPlaces.
            var convertedMeasure = ConvertMassFlowTo(new Measurement(scale.Range, scale.Units), units, currentGas);
            return new Scale(convertedMeasure.Reading, convertedMeasure.Units, scale.DecimalPlaces);
        }

        /// <summary>
        ///     Converts volumetric flow to another supported unit of measurement.
        ///     Returns the same unit as passed in if the units are the same.
        /// </summary>
        /// <param name="reading">Flow reading</param>
        /// <param name="units">Units to convert the flow reading to</param>
        /// <returns>Converted measurement</returns>
        public Measurement ConvertVolumetricFlowTo(Measurement reading, string units, string currentGas)
        {
            // Volumetric and mass conversions share one path, since ToSLPM and FromSLPM pick the
            // route from the unit label itself.
            return ConvertMassFlowTo(reading, units, currentGas);
        }

        public Scale ConvertVolumetricFlowTo(Scale scale, string units, string currentGas)
        {
            if (string.IsNullOrEmpty(units))
            {
                throw new ArgumentNullException("No units to convert to were passed.");
            }

            var convertedMeasure = ConvertVolumetricFlowTo(new Measurement(scale.Range, scale.Units), units, currentGas);
            return new Scale(convertedMeasure.Reading, convertedMeasure.Units, scale.DecimalPlaces);
        }

        /// <summary>
        ///     Converts pressure to another supported unit of measurement.
        ///     Returns the same unit as passed in if the units are the same.
        /// </summary>
        /// <param name="reading">Pressure reading</param>
        /// <param name="units">Units to convert the pressure reading to</param>
        /// <returns>Converted measurement</returns>
        public Measurement ConvertPressureTo(Measurement reading, string units)
        {
            // Unlike the flow overload, a missing target throws, and it does so before the
            // same-unit check.
            if (string.IsNullOrEmpty(units))
            {
                throw new ArgumentNullException("No units to convert to were passed.");
            }

            if (reading.Units == units)
            {
                return reading;
            }

            // Pressure goes to the PSI family and back; a reading already labelled PSI, PSIG, PSIA
            // or PSID skips the first multiplication.
            return FromPSI(ToPSI(reading, ConversionUnitProvider), units, ConversionUnitProvider);
        }

        public Scale ConvertPressureTo(Scale scale, string units)
        {
            if (string.IsNullOrEmpty(units))
            {
                throw new ArgumentNullException("No units to convert to were passed.");
            }

            var convertedMeasure = ConvertPressureTo(new Measurement(scale.Range, scale.Units), units);
            return new Scale(convertedMeasure.Reading, convertedMeasure.Units, scale.DecimalPlaces);
        }

        /// <summary>
        ///     Converts temperature to another supported unit of measurement.
        ///     Returns the same unit as passed in if the units are the same.
        /// </summary>
        /// <param name="reading">Temperature reading</param>
        /// <param name="units">Units to convert the temperature reading to</param>
        /// <returns>Converted measurement</returns>
        public Measurement ConvertTemperatureTo(Measurement reading, string units)
        {
            // There is no same-unit shortcut: 212 °F becomes (212 - 32) x 0.5556 = 100.008, stored
            // as 100.01 °C, and comes back as 1.8 x 100.01 + 32 = 212.018 °F.
            return FromDegreesC(ToDegreesC(reading).Reading, units);
        }

        private static Measurement ToSLPM(Measurement reading, string gas, IUnitProvider conversionUnitProvider)
        {
            if (reading.Units == "SLPM")
            {
                return reading;
            }

            // A known label that is not in the mass list is treated as volumetric and scaled by
            // its ToStandardMultiplier; anything else falls through to the mass path.
            var unit = conversionUnitProvider.GetUnits().FindByLabel(reading.Units);
            if (unit != null)
            {
                // This is a volumetric flow rate unit, just convert them
                if (!DensityUnits.Contains(reading.Units))
                {
                    return new Measurement(reading.Reading * unit.ToStandardMultiplier, "SLPM");
                }
            }

            // Unknown labels fail inside ConvertToGramsPerMinute, before the density lookup is
            // reached.
            var gramsPerMinute = ConvertToGramsPerMinute(reading);
            var gasDensity = conversionUnitProvider.GetGasDesities().FindByGas(gas);
            if (gasDensity == null)
            {
                throw new Exception($"The density for the gas {gas} is not in the table.");
            }

            // Grams per minute divided by g/l gives the SLPM value: 30 g/m at density 1.5 gives 20
            // SLPM after the 5-place rounding.
            return new Measurement(gramsPerMinute.Reading * (1.0M / (decimal)gasDensity.Density), "SLPM");
        }

        private static Measurement FromSLPM(Measurement reading, string convertTo, string gas, IUnitProvider conversionUnitProvider)
        {
            if (reading.Units == convertTo)
            {
                return reading;
            }

            // The target label picks the route the same way ToSLPM picks it for the source label.
            var unit = conversionUnitProvider.GetUnits().FindByLabel(convertTo);
            if (unit != null)
            {
                // This is a volumetric flow rate, so just convert it.
                if (!DensityUnits.Contains(convertTo))
                {
                    // Volumetric targets divide by the same multiplier that ToSLPM multiplies by,
                    // so a round trip returns the reading up to the 5-place rounding.
                    return new Measurement(reading.Reading * (1.0M / unit.ToStandardMultiplier), convertTo);
                }
            }

            var gasDensity = conversionUnitProvider.GetGasDesities().FindByGas(gas);
            if (gasDensity == null)
            {
                throw new Exception($"The density for the gas {gas} is not in the table.");
            }

            // SLPM times density gives grams per minute, which ConvertFromGramsPerMinute scales to
            // the target; an unrecognised target throws there.
            var gramsPerMinute = reading.Reading * (decimal)gasDensity.Density;
            return ConvertFromGramsPerMinute(gramsPerMinute, convertTo);
        }

        private static Measurement ConvertToGramsPerMinute(Measurement reading)
        {
            // Each unit accepts two spellings and every result is labelled "Grams/M"; per-second
            // rates multiply by 60, per-hour rates divide by 60, milligrams divide by 1000 and
            // kilograms multiply by 1000.
            switch (reading.Units)
            {
                case "Grams/S":
                case "g/s":
                    return new Measurement(reading.Reading * 60.0M, "Grams/M");
                case "Grams/M":
                case "g/m":
                    return new Measurement(reading.Reading, "Grams/M");
                case "Grams/H":
                case "g/h":
                    return new Measurement(reading.Reading / 60.0M, "Grams/M");
                case "Kg/M":
                case "kg/m":
                    return new Measurement(reading.Reading * 1000.0M, "Grams/M");
                case "Kg/H":
                case "kg/h":
                    return new Measurement(reading.Reading * 1000.0M / 60.0M, "Grams/M");
                case "Lbs/M":
                case "lb/m":
                    return new Measurement(reading.Reading * 453.59237M, "Grams/M");
                case "Lbs/H":
                case "lb/h":
                    return new Measurement(reading.Reading * 453.59237M / 60.0M, "Grams/M");
                case "mg/M":
                case "mg/m":
                    return new Measurement(reading.Reading / 1000.0M, "Grams/M");
                case "mg/S":
                case "mg/s":
                    return new Measurement((reading.Reading / 1000.0M) * 60.0M, "Grams/M");
                case "oz/s":
                    return new Measurement(reading.Reading * 1700.97M, "Grams/M");
                case "oz/m":
                    return new Measurement(reading.Reading * 28.3495M, "Grams/M");
                default:
                    // Any other label, null included, throws here.
                    throw new NullReferenceException("Unable to convert " + reading + " to Grams/M");
            }
        }

        private static Measurement ConvertFromGramsPerMinute(decimal reading, string toUnits)
        {
            // Reverses ConvertToGramsPerMinute; the result carries the first spelling of its case,
            // so asking for "g/s" yields a Measurement labelled "Grams/S".
            switch (toUnits)
            {
                case "Grams/S":
                case "g/s":
                    return new Measurement(reading / 60.0M, "Grams/S");
                case "Grams/M":
                case "g/m":
                    return new Measurement(reading, "Grams/M");
                case "Grams/H":
                case "g/h":
                    return new Measurement(reading * 60.0M, "Grams/H");
                case "Kg/M":
                case "kg/m":
                    return new Measurement(reading / 1000.0M, "Kg/M");
                case "Kg/H":
                case "kg/h":
                    // For example 120 g/m becomes 120 x 0.001 x 60 = 7.2 Kg/H.
                    return new Measurement(reading * 0.001M * 60.0M, "Kg/H");
                case "Lbs/M":
                case "lb/m":
                    return new Measurement(reading * 0.002204622621848775807229738M, "Lbs/M");
                case "Lbs/H":
                case "lb/h":
                    return new Measurement(reading * 0.002204622621848775807229738M * 60.0M, "Lbs/H");
                case "mg/M":
                case "mg/m":
                    return new Measurement(reading * 1000.0M, "mg/M");
                case "mg/S":
                case "mg/s":
                    return new Measurement(reading * 1000.0M / 60.0M, "mg/S");
                case "oz/s":
                    return new Measurement(reading / 1700.97M, "oz/s");
                case "oz/m":
                    return new Measurement(reading / 28.3495M, "oz/m");
                default:
                    throw new Exception("The units " + toUnits + " are not recognized.");
            }
        }

        private static Measurement ToPSI(Measurement reading, IUnitProvider conversionUnitProvider)
        {
            // All four PSI labels count as already at the pivot and keep their own label.
            if (reading.Units == "PSI" || reading.Units == "PSIG" || reading.Units == "PSIA" || reading.Units == "PSID")
            {
                return reading;
            }

            var unit = conversionUnitProvider.GetUnits().FindByLabel(reading.Units);
            if (unit != null)
            {
                // Every other known label is scaled to the pivot and labelled PSIA.
                return new Measurement(reading.Reading * unit.ToStandardMultiplier, "PSIA");
            }
            throw new Exception("Cannot convert " + reading.Units + " to PSI. The units are not recognized.");
        }

        private static Measurement FromPSI(Measurement reading, string convertTo, IUnitProvider conversionUnitProvider)
        {
            if (reading.Units == convertTo)
            {
                return reading;
            }

            // The equality check runs before this mapping, so a PSIA reading requested as PSI is
            // divided by the PSIA multiplier instead of being returned, and the result is labelled
            // PSIA.
            if (convertTo == "PSI")
            {
                convertTo = "PSIA";
            }

            var unit = conversionUnitProvider.GetUnits().FindByLabel(convertTo);
            if (unit != null)
            {
                return new Measurement(reading.Reading * (1.0M / unit.ToStandardMultiplier), convertTo);
            }

            // A target label missing from the unit list throws.
            throw new Exception("Cannot convert " + reading.Units + " to PSI. The units are not recognized.");
        }

        private static Measurement ToDegreesC(Measurement reading)
        {
            // Labels match case-insensitively; the bare degree sign and the ordinal-indicator form
            // "ºc" both count as Celsius, and Celsius readings are returned untouched.
            switch (reading.Units.ToLower())
            {
                case "centigrade":
                case "°c":
                case "c":
                case "°":
                case "ºc":
                    return reading;
                case "fahrenheit":
                case "°f":
                case "f":
                    // Fahrenheit uses the factor 0.5556 and is rounded to 2 places, so 100 °F
                    // gives 68 x 0.5556 = 37.7808, stored as 37.78.
                    return new Measurement((reading.Reading - 32.00M) * 0.5556M, "°C", 2);
                case "kelvin":
                case "°k":
                case "k":
                    return new Measurement(reading.Reading - 273.15M, "°K");
                default:
                    throw new ArgumentException("Unknown temperature units " + reading.Units.ToLower() + ".");
            }
        }

        private static Measurement FromDegreesC(decimal reading, string units)
        {
            // Accepts the same spellings as ToDegreesC except the bare degree sign, which throws
            // here.
            switch (units.ToLower())
            {
                case "c":
                case "°c":
                case "centigrade":
                case "ºc":
                    return new Measurement(reading, "°C");
                case "f":
                case "°f":
                case "fahrenheit":
                    // For example 37.78 °C gives 1.8 x 37.78 + 32 = 100.004 °F.
                    return new Measurement((((9M / 5M) * reading) + 32), "°F");
                case "k":
                case "°k":
                case "kelvin":
                    return new Measurement(reading + 273.15M, "°K");
                default:
                    throw new ArgumentException("Unknown temperature units " + units.ToLower() + ".");
            }
        }
    }
}
