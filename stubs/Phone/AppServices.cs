// The phone's stand-in for the platform services that NorsaLia's Android head registers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NorsaLia.Localization;
using NorsaLia.Services;

namespace Phone
{
    /// <summary>
    /// The device culture is the machine's UI culture (LANG).
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = ci;
        }
    }

    public class LocalNotification : ILocalNotification
    {
        public record Notification(string Title, string Body, string Subtitle, DateTime FireDate, int Id);

        readonly Dictionary<int, Notification> scheduled = new Dictionary<int, Notification>();

        public void Show(string title, string body, string subtitle, DateTime fireDate, int id)
        {
            lock (scheduled)
                scheduled[id] = new Notification(title, body, subtitle, fireDate, id);
        }

        public void DeleteAll()
        {
            lock (scheduled)
                scheduled.Clear();
        }

        public void AskForPermission()
        {
        }

        public List<Notification> ByTime()
        {
            lock (scheduled)
                return scheduled.Values.OrderBy(n => n.FireDate).ToList();
        }
    }

    public class AudioFunctions : IAudioFunctions
    {
        public bool AudioOnBackground { get; private set; }

        public void SetAudioOnBackground(bool isEnabled) => AudioOnBackground = isEnabled;
    }
}
