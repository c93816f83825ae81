/*
 * A WebView subclass with no members of its own; the constructor only calls the base.
 */
using Xamarin.Forms;

namespace NorsaLia.Helpers
{
    public class CustomWebView : WebView
    {
        public CustomWebView() : base()
        {
        }
    }
}
