/*
 * Backs the settings page with three read-only commands created once in the constructor: rating
 * the app in its platform store, opening the system settings page for the app, and opening
 * Constants.ApiGDPRUrl in a browser. It also exposes notification text, an on/off status and a
 * time as bindable properties. These only store values and raise change notifications through
 * SetProperty; nothing in this class reads them.
 */
using System;
using System.Windows.Input;

using Xamarin.Essentials;

using NorsaLia.Helpers;
using NorsaLia.Resources;

using Xamarin.Forms;

namespace NorsaLia.ViewModels
{
    public class SettingsPageViewModel: BaseViewModel
    {
        #region Properties

        #region Commands

        /// <summary>
        /// Gets the rate app command.
        /// </summary>
        public ICommand RateApp { get; }

        /// <summary>
        /// Gets the open settings command.
        /// </summary>
        public ICommand OpenSettings { get; }

        /// <summary>
        /// Gets the open the DSE command.
        /// </summary>
        public ICommand OpenDSE { get; }

        #endregion Commands

        /// <summary>
        /// <see cref="NotificInfo"/>
        /// </summary>
        private string notificInfo;
        /// <summary>
        /// Gets or sets notification info about next notification.
        /// </summary>
        public string NotificInfo
        {
            get { return notificInfo; }
            set { SetProperty(ref notificInfo, value); }
        }

        /// <summary>
        /// <see cref="NotificStatus"/>
        /// </summary>
        private bool notificStatus;
        /// <summary>
        /// Gets or sets notification status.
        /// </summary>
        public bool NotificStatus
        {
            get { return notificStatus; }
            set { SetProperty(ref notificStatus, value); }
        }

        /// <summary>
        /// <see cref="NotificTime"/>
        /// </summary>
        private TimeSpan notificTime;
        /// <summary>
        /// Gets or sets notification timespan.
        /// </summary>
        public TimeSpan NotificTime
        {
            get { return notificTime; }
            set { SetProperty(ref notificTime, value); }
        }
        #endregion

        public SettingsPageViewModel()
        {
            // The info text starts as an empty string rather than null.
            notificInfo = string.Empty;

            RateApp = new Command(OpenAppStore);
            OpenSettings = new Command(OpenAppSettings);

            // Opens the link in the system-preferred browser with the title hidden. The cast on
            // the toolbar colour needs the app resources to hold a Color under
            // GlobalColorPrimaryDark, otherwise the lookup or cast throws when the command runs.
            OpenDSE = new Command(async () => 
            {
                await Browser.OpenAsync(Constants.ApiGDPRUrl, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Hide,
                    PreferredToolbarColor = (Color)Application.Current.Resources["GlobalColorPrimaryDark"],
                    PreferredControlColor = Color.White
                });
            });
        }

        private void OpenAppStore(object obj)
        {
            // Opens whatever link GetAppStoreURL picks for the current platform.
            Device.OpenUri(new Uri(GetAppStoreURL()));
        }

        /// <summary>
        /// Picks the store page by Device.RuntimePlatform. iOS gets a fixed link, and Android
        /// appends AppInfo.PackageName as the id query value, so a package named a.b ends in
        /// id=a.b. Any other platform gets an empty string.
        /// </summary>
        public string GetAppStoreURL()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                return "https://itunes.apple.com/de/app/id1245748635";
            }
            else if (Device.RuntimePlatform == "Android")
            {
                return "https://play.google.com/store/apps/details?id=" + AppInfo.PackageName;
            }
            else
            {
                return "";
            }
        }

        private void OpenAppSettings()
        {
            // Opens the operating system's settings page for this app.
            AppInfo.ShowSettingsUI();
        }
    }
}
