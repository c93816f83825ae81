/*
 * Sets up the app at launch: it loads the shared styles, applies the device culture to resource
 * strings on iOS and Android, registers the store service and shows the tab page. On start and
 * resume it resets notification defaults. Resume also asks for permission and broadcasts a
 * message.
 */
using System;
using System.IO;
using System.Globalization;

using Xamarin.Forms;

using NorsaLia.Localization;
using NorsaLia.Resources;
using NorsaLia.Pages;
using NorsaLia.Services;
using NorsaLia.Helpers;

namespace NorsaLia
{

    public partial class App : Application
    {

        #region Variables

        /// <summary>
        /// Backing field for Database, which stays null until the property is first read.
        /// </summary>
        static LocalDatabase database;

        #endregion

        public App()
        {
            // Global Style
            InitializeComponent();

            // Init language and localization
            InitLocalization();

            // Register Online Store Service
            DependencyService.Register<OnlineStore>();

            // The Main Page
            MainPage = new MainTabsPage();
        }

        #region Override methodes

        protected override void OnStart()
        {
            NotificationService.SetNewNotificationsDefaultAsync();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            NotificationService.SetNewNotificationsDefaultAsync();

            NotificationService.AskForPermission();

            // The sender is an empty string, so only subscribers registered for a string sender
            // with this message key receive it.
            MessagingCenter.Send<string>(string.Empty, Constants.Msg_OnResume);
        }

        #endregion

        #region Methodes

        void InitLocalization()
        {
            // init language and localization
            if ((Device.RuntimePlatform == Device.iOS) ||
                (Device.RuntimePlatform == Device.Android))
            {
                // Other platforms keep the default resource culture.
                CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                AppResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
            }
        }

        #endregion

        #region Properties

        public static LocalDatabase Database
        {
            get
            {
                if (database == null)
                {
                    // Built on first access and reused afterwards.
                    database = new LocalDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalDatabase.db3"));
                }
                return database;
            }
        }

        #endregion

    }
}
