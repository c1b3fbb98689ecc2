/*
 * Holds a reading's full scale and converts it between object and text. ToString and ConvertFrom
 * share the layout "number space unit" and use invariant-culture numbers, so text written by one
 * parses in the other.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Cyvira.Devices
{
    /// <summary>
    /// The full scale of a reading: its range, unit label and decimal places.
    /// </summary>
    public class Scale
    {
        public Scale(decimal range, string units, int decimalPlaces)
        {
            Range = range;
            Units = units;
            DecimalPlaces = decimalPlaces;
        }

        public decimal Range { get; private set; }

        public string Units { get; private set; }

        public int DecimalPlaces { get; private set; }

        public override string ToString()
        {
            // Range 100 with DecimalPlaces 2 and Units "SCCM" gives "100.00 SCCM", with the range
            // rounded to DecimalPlaces digits.
            return Range.ToString("F" + DecimalPlaces, CultureInfo.InvariantCulture) + " " + Units;
        }
    }

    /// <summary>
    /// Turns a scale into text such as "100.00 SCCM" and back.
    /// </summary>
    public class ScaleTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);
            // Splitting only at the first space keeps a unit label that contains spaces whole.
            var parts = text.Trim().Split(new[] { ' ' }, 2);
            var number = parts[0];
            var dot = number.IndexOf('.');
            // Decimal places are counted from the typed digits: in "100.50 SCCM" the point is at
            // index 3 of six characters, giving 2, and "25 LPM" gives 0. The culture argument is
            // ignored, and text with no number makes decimal.Parse throw.
            return new Scale(decimal.Parse(number, CultureInfo.InvariantCulture), parts.Length > 1 ? parts[1].Trim() : "",
                dot < 0 ? 0 : number.Length - dot - 1);
        }
    }
}
