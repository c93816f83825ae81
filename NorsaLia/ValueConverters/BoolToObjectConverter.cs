/*
 * Picks one of two configured values from a bound bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorsaLia.ValueConverters
{
    /// <summary>
    /// Maps true to TrueObject and false to FalseObject.
    /// </summary>
    public class BoolToObjectConverter<T> : IValueConverter
    {
        public T TrueObject { get; set; }

        public T FalseObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, false or any non-bool value yields FalseObject.
            return (value is bool b && b) ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back gives true only for a value equal to TrueObject; anything else gives
            // false.
            return Equals(value, TrueObject);
        }
    }
}
