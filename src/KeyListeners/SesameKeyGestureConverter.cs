/*
 * Lets the component-model type descriptor system build a SesameKeyGesture from a string through
 * its fromString factory, and turn a gesture back into a string through its ToString. Any other
 * source or destination type is passed on to the base TypeConverter.
 */
using System;
using System.ComponentModel;

namespace OpenSesameApp.KeyListeners
{
    public class SesameKeyGestureConverter : TypeConverter
    {
        /// <summary>
        /// Only string sources are advertised here.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                return SesameKeyGesture.fromString(value as string);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return (value as SesameKeyGesture).ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
