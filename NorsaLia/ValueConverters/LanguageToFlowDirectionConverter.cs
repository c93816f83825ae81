/*
 * Sets a view's text direction from a Language's isRTF flag. Any other value, null included, gives
 * MatchParent, so the view inherits its parent's direction.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using NorsaLia.Models;

namespace NorsaLia.ValueConverters
{
    public class LanguageToFlowDirectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Language language)
            {
                return language.isRTF ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            }

            return FlowDirection.MatchParent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
