/*
 * Shows and saves the daily notification settings (an on/off flag and a time of day) through
 * Xamarin.Essentials Preferences, and keeps the view model's status text in step. OnAppearing asks
 * for notification permission on every appearance but reads the stored values only once. The
 * toggle handler does nothing until that first load is done, so events before then cannot
 * overwrite stored values. Changing either setting saves it and then reschedules or deletes the
 * notifications.
 */
using NorsaLia.Helpers;
using NorsaLia.Resources;
using NorsaLia.Services;
using NorsaLia.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorsaLia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        SettingsPageViewModel viewModel;
        /// <summary>
        /// Set after the first load, and never cleared.
        /// </summary>
        private bool HasAppeared { get; set; }

        public SettingsPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new SettingsPageViewModel();
            Title = AppResources.Sett_PageTitle;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            NotificationService.AskForPermission();
            if (!HasAppeared)
            {
                viewModel.NotificStatus = Preferences.Get(Constants.Sett_NotificStatus, true);
                // Defaults to 8 hours when nothing is stored; the time handler stores
                // TimeSpan.ToString(), for example "07:30:00", which Parse reads back.
                viewModel.NotificTime = TimeSpan.Parse(Preferences.Get(Constants.Sett_NotificTime, "08:00:00"));
                if (viewModel.NotificStatus)
                {
                    viewModel.NotificInfo = AppResources.Notific_IsOn;
                }
                else
                {
                    viewModel.NotificInfo = AppResources.Notific_IsOff;
                }
                HasAppeared = true;
            }
        }

        private async void Toggle_Clicked(object sender, EventArgs e)
        {
            if (HasAppeared)
            {
                viewModel.IsBusy = true;
                Preferences.Set(Constants.Sett_NotificStatus, viewModel.NotificStatus);
                if (viewModel.NotificStatus)
                {
                    viewModel.NotificInfo = AppResources.Notific_IsOn;
                    await NotificationService.SetNewNotificationsDefaultAsync();
                }
                else
                {
                    viewModel.NotificInfo = AppResources.Notific_IsOff;
                    NotificationService.DeleteAll();
                }
                viewModel.IsBusy = false;
            }
        }

        private async void TimePicker_Unfocused(object sender, EventArgs e)
        {
            viewModel.IsBusy = true;
            // Saved when the picker loses focus, not on each change, so notifications are
            // rescheduled once per edit.
            Preferences.Set(Constants.Sett_NotificTime, viewModel.NotificTime.ToString());
            await NotificationService.SetNewNotificationsDefaultAsync();
            viewModel.IsBusy = false;
        }
    }
}
