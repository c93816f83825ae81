using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorsaLia.ValueConverters
{
    /// <summary>
    /// Maps null to TrueObject and anything else to FalseObject. ConvertBack uses the same mapping,
    /// so it does not reverse Convert.
    /// </summary>
    public class NullToObjectConverter<T> : IValueConverter
    {
        public T TrueObject { get; set; }

        public T FalseObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value == null) ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value == null) ? TrueObject : FalseObject;
        }
    }

}
