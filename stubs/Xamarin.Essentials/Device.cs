// The phone's stand-in for Xamarin.Essentials' device side: only the members NorsaLia calls, with
// the package's signatures. Each thing the device does prints one line on the phone's screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the phone's head sets up before the app starts: the main thread and the data folder.
    /// </summary>
    public static class Platform
    {
        internal static SynchronizationContext MainContext;
        internal static Thread MainThread;
        internal static string DataFolder;
        static int waiting;

        /// <summary>
        /// How many of the app's calls wait on the device now (speech), so the phone knows they
        /// are not work under way.
        /// </summary>
        public static int Waiting => Volatile.Read(ref waiting);

        internal static void Wait(int change) => Interlocked.Add(ref waiting, change);

        public static void Init(string dataFolder)
        {
            MainContext = SynchronizationContext.Current;
            MainThread = Thread.CurrentThread;
            DataFolder = dataFolder;
        }

        internal static void Print(string line) => Console.WriteLine("[phone] " + line);
    }

    public static class Preferences
    {
        static Dictionary<string, string> values;

        /// <summary>
        /// Values are kept as strings in a JSON file under the data folder, where the library uses
        /// the platform's own preference store. Platform.Init must set DataFolder first, because
        /// Path.Combine throws on null.
        /// </summary>
        static string FilePath => Path.Combine(Platform.DataFolder, "preferences.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static string Read(string key) => Values.TryGetValue(key, out var value) ? value : null;

        static void Write(string key, string value)
        {
            lock (Values)
            {
                Values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
            }
        }

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => Read(key) is string s ? bool.Parse(s) : defaultValue;
        public static int Get(string key, int defaultValue) => Read(key) is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value.ToString());
        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Called by the head at every start: the first start with a data folder is the first
        /// launch ever.
        /// </summary>
        public static void Track()
        {
            var marker = Path.Combine(Platform.DataFolder, "launched");
            IsFirstLaunchEver = !File.Exists(marker);
            File.WriteAllText(marker, DateTime.Now.ToString("o"));
        }

        public static bool IsFirstLaunchEver { get; private set; }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Thread.CurrentThread == Platform.MainThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Platform.MainContext.Post(_ => action(), null);
        }
    }

    public static class DeviceDisplay
    {
        static bool keepScreenOn;

        public static bool KeepScreenOn
        {
            get => keepScreenOn;
            set
            {
                keepScreenOn = value;
                // This only prints a line; the library keeps the device's screen awake.
                Platform.Print("keep screen on: " + (value ? "on" : "off"));
            }
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// This is a fixed value here; the library reads the installed app's package name.
        /// </summary>
        public static string PackageName => "com.companyname.norsalia";

        public static void ShowSettingsUI() => Platform.Print("settings opened: " + PackageName);
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Platform.Print("clipboard: " + text);
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string recipient)
        {
            Body = body;
            Recipients = string.IsNullOrEmpty(recipient) ? new List<string>() : new List<string> { recipient };
        }

        public string Body { get; set; }
        public List<string> Recipients { get; set; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            // Only the body is printed and the recipients are ignored; the library opens the
            // messaging app with both.
            Platform.Print("SMS: " + message.Body);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Platform.Print("e-mail: " + message.Subject + ": " + message.Body);
            return Task.CompletedTask;
        }
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Platform.Print("share (" + request.Title + "): " + request.Text);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public enum BrowserTitleMode
    {
        Default = 0,
        Show = 1,
        Hide = 2
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color? PreferredToolbarColor { get; set; }
        public System.Drawing.Color? PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            // The options are ignored and nothing opens; the library opens the address in a
            // browser styled by those options.
            Platform.Print("browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class Locale
    {
        public string Language { get; set; }
        public string Country { get; set; }
        public string Name { get; set; }
    }

    public class SpeechOptions
    {
        public Locale Locale { get; set; }
        public float? Pitch { get; set; }
        public float? Volume { get; set; }
    }

    public static class TextToSpeech
    {
        /// <summary>
        /// The phone speaks the languages of the machine's cultures.
        /// </summary>
        public static Task<IEnumerable<Locale>> GetLocalesAsync()
        {
            // Here a language counts as speakable whenever .NET knows a specific culture for it.
            // The library lists the voices installed on the device.
            var locales = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new Locale { Language = c.TwoLetterISOLanguageName, Country = new RegionInfo(c.Name).TwoLetterISORegionName, Name = c.DisplayName })
                .ToList();
            return Task.FromResult<IEnumerable<Locale>>(locales);
        }

        /// <summary>
        /// Speaking takes 60 ms a character, until then or until cancelled.
        /// </summary>
        public static async Task SpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            Platform.Print("speaking (" + options?.Locale?.Language + "): " + text.Trim());
            Platform.Wait(1);
            try
            {
                await Task.Delay(TimeSpan.FromMilliseconds(60 * text.Length), cancelToken).ConfigureAwait(false);
                Platform.Print("speech finished");
            }
            catch (TaskCanceledException)
            {
                Platform.Print("speech stopped");
            }
            finally
            {
                Platform.Wait(-1);
            }
        }
    }
}
