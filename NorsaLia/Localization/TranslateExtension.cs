/*
 * XAML markup extension that looks up its Text key in the AppResources resource set for the device
 * culture. It returns the translated string, the key itself when no entry exists, or an empty
 * string for a null key.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorsaLia.Localization
{
    // You exclude the 'Extension' suffix when using in Xaml markup
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Stays null on other platforms, where ResourceManager falls back to the current UI
        /// culture.
        /// </summary>
        readonly CultureInfo ci;
        private const string ResourceId = "NorsaLia.Resources.AppResources";

        public string Text { get; set; }

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                // An ILocalize implementation must be registered with DependencyService on these
                // platforms.
                var strLoc = DependencyService.Get<ILocalize>();
                ci = strLoc.GetCurrentCultureInfo();
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return string.Empty;
            }

            // The shared lazy ResourceManager is created on the first lookup and reused by every
            // instance.
            string translation = ResMgr.Value.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }

            return translation;
        }
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));
    }
}
