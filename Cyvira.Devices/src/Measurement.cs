/*
 * Holds a decimal reading with its unit label and a count of decimal places, and turns it into
 * display text. The integer constructor rounds the reading and builds the private format string,
 * and the two-argument constructor calls it with 5 places. The bool and parameterless constructors
 * leave the format unset, so formatting falls back to the decimal's own text.
 */
namespace Cyvira.Devices
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class Measurement
    {
        public Measurement(decimal reading, string units)
            : this(reading, units, 5)
        {
        }

        /// <summary>
        /// Counts digits after the dot without rounding: 1.250m prints as "1.250" and gives 3,
        /// while a whole number has no second part and keeps the default 5.
        /// </summary>
        public Measurement(decimal reading, string units, bool determineDecimalPlaces)
        {
            int decimals = 5;

            if (determineDecimalPlaces)
            {
                // The reading is printed with the invariant culture, so the separator is a dot.
                var split = reading.ToString(CultureInfo.InvariantCulture).Split('.');

                if (split.Count() == 2)
                {
                    decimals = split[1].Length;
                }
            }

            this.Reading = reading;
            this.Units = units;
            this.Decimals = decimals;
        }

        public Measurement(decimal reading, string units, int decimals)
        {
            // Math.Round uses banker's rounding by default, so 2.125 to 2 places gives 2.12; a
            // count outside 0 to 28 throws.
            this.Reading = Math.Round(reading, decimals);
            this.Units = units;
            this.Decimals = decimals;

            // Build the format
            this.Format = "0";
            // Zero places gives "0" and 3 places gives "0.000", which pads and rounds the output
            // to exactly that many digits.
            if (decimals > 0)
            {
                // Add the decimal point
                this.Format += ".";

                // Add the 0 decimals
                for(int x = 0; x < decimals; x++)
                {
                    this.Format += "0";
                }
            }
        }

        public static Measurement CreateAutoMeasurement(decimal reading, string units)
        {
            var split = reading.ToString(CultureInfo.InvariantCulture).Split('.');

            // Joining everything after the first dot yields the fractional digits, or an empty
            // string for whole numbers, so 4.50m gives 2 places and 7m gives 0.
            return new Measurement(reading, units, string.Join("", split.Skip(1)).Length);
        }

        public Measurement()
        {
        }

        /// <summary>
        ///     Gets or sets unique ID of the measurement. This is for Enitity POCO's.
        /// </summary>
        public int Id { get; set; }

        [Required]
        public decimal Reading { get; set; }

        [Required]
        public string Units { get; set; }

        public int Decimals { get; set; }

        private string Format { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1}", GetFormattedReading(), this.Units);
        }

        public string GetFormattedReading(IFormatProvider provider = null)
        {
            // A null provider means the current culture is used.
            if (!string.IsNullOrEmpty(this.Format))
            {
                return this.Reading.ToString(this.Format, provider);
            }

            return this.Reading.ToString(provider);
        }

        public string GetFormattedReadingWithSignificantDigits()
        {
            if (string.IsNullOrEmpty(this.Format))
            {
                return this.Reading.ToString();
            }

            // Two sections put an explicit sign on the text: with format "0.00", 1.5 gives "+1.50"
            // and -1.5 gives "-1.50", and zero falls into the first section as "+0.00".
            return this.Reading.ToString("+" + this.Format + ";-" + this.Format);
        }
        
        public Measurement FlipMeasurementSign()
        {
            return new Measurement(decimal.Negate(this.Reading), this.Units, Decimals);
        }

        public Measurement MakeMeasurementZero()
        {
            return new Measurement(0.00m, this.Units, Decimals);
        }

        /// <summary>
        ///     Parses a string into a measurement.
        /// </summary>
        /// <param name="value">Measurement with reading and units space separated</param>
        /// <returns>Parsed measurement.</returns>
        /// <example>80.0 PSIA</example>
        public static Measurement Parse(string value)
        {
            // All spaces are removed first, so "80.0 PSIA" becomes "80.0PSIA" and yields reading
            // 80.0, 1 place and unit "PSIA".
            string withoutSpaces = value.Replace(" ", "").Trim();

            Regex regex = new Regex(@"[-+]?[0-9]*\.?[0-9]+");
            Match match = regex.Match(withoutSpaces);
            int decimals = 0;

            if (match.Success)
            {
                var reading = match.Value;
                var readingDecimal = decimal.Parse(reading, CultureInfo.InvariantCulture);

                var split = reading.Split('.');

                if (split.Count() == 2)
                {
                    decimals = split[1].Length;
                }

                // The unit is whatever text remains once every occurrence of the matched number
                // text is removed.
                string unit = withoutSpaces.Replace(reading, "");

                // Convert F or C to degrees F and degrees C
                if (unit == "F" || unit == "C")
                {
                    unit = "°" + unit;
                }

                return new Measurement(readingDecimal, unit, decimals);
            }

            // Text containing no number gives null rather than an exception.
            return null;
        }
    }
}
