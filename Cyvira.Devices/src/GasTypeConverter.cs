/*
 * Converts strings into Gas objects so gases can be read back from text.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Cyvira.Devices
{
    /// <summary>
    /// Allows for the serialization of gasses.
    /// </summary>
    public class GasTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
        {
            return sourceType == typeof( string ) || base.CanConvertFrom( context, sourceType );
        }

        public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
        {
            try
            {
                // A null value or a failing Gas constructor throws here and is caught.
                return new Gas( -1, value.ToString() );
            }
            catch { }
            // Fallback after that failure; the base converter decides what happens next.
            return base.ConvertFrom( context, culture, value );
        }
    }
}
