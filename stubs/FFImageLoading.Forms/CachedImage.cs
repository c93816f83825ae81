// Stand-in for FFImageLoading.Forms (not served here): CachedImage is a plain Xamarin.Forms Image
// that keeps its loading settings and loads nothing itself, as the image renderer would.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public enum LoadingPriority
    {
        Lowest,
        Low,
        Normal,
        High,
        Highest
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public FFImageLoading.Work.LoadingPriority LoadingPriority { get; set; }
        public double DownsampleHeight { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
        public bool FadeAnimationEnabled { get; set; }
        public bool FadeAnimationForCachedImages { get; set; }
        public TimeSpan CacheDuration { get; set; }
    }
}
