/*
 * Platform contract for reading and setting the app culture, resolved by TranslateExtension on iOS
 * and Android.
 */
using System.Globalization;

namespace NorsaLia.Localization
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
