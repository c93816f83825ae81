// The phone's stand-in for Xamarin.Forms' Android platform: main thread, platform services,
// device info and system resources.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// The main thread's queue. Async void methods (the app's handlers) count as operations while
    /// they run.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int operations;

        public Action AfterWork { get; set; }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>
        /// Runs the queued work until the app is idle: nothing queued, no handler running but those
        /// that wait for the person or the device, and a quiet moment on the thread pool too.
        /// </summary>
        public void RunUntilIdle(Func<int> waiting)
        {
            var quiet = TimeSpan.FromMilliseconds(250);
            var deadline = DateTime.Now.AddSeconds(60);
            var lastWork = DateTime.Now;
            long poolDone = ThreadPool.CompletedWorkItemCount;
            while (DateTime.Now < deadline)
            {
                if (queue.TryTake(out var work, 20))
                {
                    try
                    {
                        work.callback(work.state);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("[phone] app error: " + ex);
                    }
                    AfterWork?.Invoke();
                    lastWork = DateTime.Now;
                    continue;
                }
                if (ThreadPool.CompletedWorkItemCount != poolDone || ThreadPool.PendingWorkItemCount > 0)
                {
                    poolDone = ThreadPool.CompletedWorkItemCount;
                    lastWork = DateTime.Now;
                    continue;
                }
                if (Volatile.Read(ref operations) <= waiting() && DateTime.Now - lastWork >= quiet)
                    return;
            }
        }
    }

    public class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        readonly Thread mainThread = Thread.CurrentThread;
        static readonly HttpClient http = new HttpClient();

        public PlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;
        /// <summary>
        /// Always light here, where the Android platform reports the system's dark or light
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new StillTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        /// <summary>
        /// Every name gives Color.Default here; on Android a known platform color name gives that
        /// color.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
        /// <summary>
        /// The address is only printed here; on Android it is handed to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[phone] open: " + uri);
        public void QuitApplication() => Environment.Exit(0);
        /// <summary>
        /// Every view measures zero by zero here, where Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Header: return 14;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        /// <summary>
        /// Nothing is drawn, so animations get no frames.
        /// </summary>
        class StillTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }

    /// <summary>
    /// The app's own storage: a folder in its data folder.
    /// </summary>
    public class AppStore : IIsolatedStorageFile
    {
        static string PathOf(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "store", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(PathOf(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(PathOf(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(PathOf(path), mode, access, share));
    }

    public class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed screen of 1080 by 1920 pixels at scale 3, which is 360 by 640 units; the Android
        /// head reads these from the device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the device styles that Android supplies, such as the title and
        /// body text styles, are not found here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
