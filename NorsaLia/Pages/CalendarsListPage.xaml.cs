/*
 * Displays the list of calendar products and lets the user open, download, update or delete a
 * calendar's days, or open its web or store page. Each row button's handler takes the Product
 * bound to the button and passes it to a shared helper. Download and update share the view model's
 * IsBusy flag, so only one runs at a time, and the list is dimmed while they run. Installed
 * calendars open by resetting the day page in the first tab of the parent TabbedPage. On the first
 * appearance the list is loaded, and on the app's first launch the user may be offered one
 * calendar in the current language.
 */
using FFImageLoading.Forms;
using NorsaLia.Helpers;
using NorsaLia.Models;
using NorsaLia.Resources;
using NorsaLia.ValueConverters;
using NorsaLia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorsaLia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarsListPage : ContentPage
    {
        /// <summary>
        /// Set only after the first list load finishes, so later appearances of the page do not
        /// reload the list.
        /// </summary>
        private bool HasAppeared { get; set; }
        /// <summary>
        /// The page's BindingContext; the list, busy flag and online store all come from here.
        /// </summary>
        private CalendarsListPageViewModel viewModel;

        public CalendarsListPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new CalendarsListPageViewModel();
            Title = AppResources.Tab_Calendars;

            // The view model is set before the switch, so if setting IsToggled raises Toggled,
            // SwitchHandle_Toggled sees equal values and skips its save and refresh.
            viewModel.ShowAllCalendars = Preferences.Get(Constants.Sett_CalendarListShowOnlyMy, false);
            MyCalendarsSwitch.IsToggled = viewModel.ShowAllCalendars;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (HasAppeared == false)
            {
                await RefreshCalendarList();
                HasAppeared = true;
                // Not awaited, so OnAppearing returns while the suggestion dialog may still be
                // open.
                CheckAndShowCalendarHintAsync();
            }
        }

        private async void OpenCalendar_Clicked(object sender, EventArgs e)
        {
            // Each row's buttons are bound to that row's Product; the other click handlers read it
            // the same way.
            Product clickedCalendar = (Product)((Button)sender).BindingContext;
            await OpenCalendarFromList(clickedCalendar);
        }

        private async void UpdateCalendar_Clicked(object sender, EventArgs e)
        {
            Product calendar = (Product)((Button)sender).BindingContext;
            await UpdateCalendar(calendar);
        }

        private async void UpdateCalendars_Clicked(object sender, EventArgs e)
        {
            await RefreshCalendarList();
        }

        private async void OpenCalendarOnline_Clicked(object sender, EventArgs e)
        {
            Product calendar = (Product)((Button)sender).BindingContext;
            await OpenCalendarOnline(calendar);
        }

        private async void OpenStoreOnline_Clicked(object sender, EventArgs e)
        {
            Product calendar = (Product)((Button)sender).BindingContext;
            await OpenStoreOnline(calendar);
        }

        private async void DeleteCalendar_Clicked(object sender, EventArgs e)
        {
            Product calendar = (Product)((Button)sender).BindingContext;
            await DeleteCalendar(calendar);
        }

        private async void SwitchHandle_Toggled(object sender, ToggledEventArgs e)
        {
            // Acts only on a real change, so echoing the current value writes no preference and
            // does no reload.
            if (e.Value != viewModel.ShowAllCalendars)
            {
                viewModel.ShowAllCalendars = e.Value;
                Preferences.Set(Constants.Sett_CalendarListShowOnlyMy, e.Value);
                await RefreshCalendarList();
            }
        }

        // --------------------------
        // Common methods
        // --------------------------

        private void ShowCalendarListViewBusy(bool isBusy)
        {
            // While busy, the list is disabled and drawn at half opacity so row buttons cannot
            // start another download or update.
            if (isBusy == false)
            {
                CalendarsListView.IsEnabled = true;
                CalendarsListView.Opacity = 1;
            }
            else
            {
                CalendarsListView.IsEnabled = false;
                CalendarsListView.Opacity = 0.5;
            }
        }

        private async Task CheckAndShowCalendarHintAsync()
        {
            // Runs only on the app's first launch ever and only when a resource culture has been
            // set.
            if (VersionTracking.IsFirstLaunchEver && AppResources.Culture != null)
            {
                string currentLangCode = AppResources.Culture.TwoLetterISOLanguageName;

                foreach (Product calendar in viewModel.Calendars)
                {
                    // Matches by substring: with the culture's two-letter code "de", any lang.code
                    // containing "de" qualifies. Installed calendars and calendars without a
                    // language are skipped.
                    if (calendar.IsInstalled == false && calendar.lang != null && calendar.lang.code.Contains(currentLangCode))
                    {
                        bool install = await DisplayAlert(
                           AppResources.Calendars_DialogSuggestionHeader,
                           AppResources.Calendars_DialogSuggestionBody1 + " \"" + calendar.title + "\"." + Environment.NewLine + AppResources.Calendars_DialogSuggestionBody2,
                           AppResources.Calendars_DialogSuggestionInstall,
                           AppResources.Calendars_DialogSuggestionLater);

                        // At most one calendar is offered. Accepting downloads it and returns, and
                        // declining breaks out of the loop.
                        if (install)
                        {
                            await DownloadCalendar(calendar);
                            return;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        private async Task RefreshCalendarList()
        {
            await viewModel.LoadCalendars();

            // Scrolls to the top only when there is an item at index 0.
            if (viewModel.Calendars.Count() > 0)
            {
                CalendarsListView.ScrollTo(0, position: ScrollToPosition.Start, animate: false);
            }
        }

        private async Task OpenCalendarFromList(Product calendar, bool switchToView = true)
        {
            if (calendar == null)
            {
                return;
            }

            if (calendar.IsInstalled)
            {
                // Remembers this calendar as the last one opened.
                Preferences.Set(Constants.Sett_LastCalendarId, calendar.id);

                // Get Parent TabbedPage + Navigate to first page
                TabbedPage parent = Parent.Parent as TabbedPage;
                ((parent.Children[0] as NavigationPage).RootPage as CalendarDayPage).StartDefault();

                // The tab switch happens only when the second tab is the current one and
                // switchToView is true.
                if (switchToView == true && parent.CurrentPage == parent.Children[1])
                {
                    parent.CurrentPage = parent.Children[0];
                }
            }
            else
            {
                // A calendar that is not installed is downloaded first. DownloadCalendar marks it
                // installed before calling back here, so the two calls do not loop.
                await DownloadCalendar(calendar);
            }
        }

        private async Task DownloadCalendar(Product calendar)
        {
            // The IsBusy guard stops a second download or update from starting while one is still
            // running.
            if (viewModel.IsBusy || calendar == null)
            {
                return;
            }

            // Show Busy
            ShowCalendarListViewBusy(true);
            // IsBusy stays true through the dialog and the navigation below, and is only cleared
            // after them.
            viewModel.IsBusy = true;

            // Load Calendar
            IEnumerable<CalendarDay> newDays = await viewModel.OnlineStore.GetCalendarDaysAsync(calendar.id, 750);

            // Check & Save days
            if (newDays.Count() > 1)
            {
                // A result needs more than one day to count. With zero or one day the calendar is
                // not installed, and its online page opens instead.
                await App.Database.InsertOrReplaceAllCalendarDays(newDays);

                // The installed flag and update time are persisted, so the list shows the calendar
                // as installed after the refresh below.
                calendar.IsInstalled = true;
                calendar.LastLocalCalendarUpdate = DateTime.Now;
                await App.Database.UpdateCalendarWithChildrenAsync(calendar);

                await DisplayAlert(
                    AppResources.Calendars_DialogUpdateHeader,
                    AppResources.Calendars_DialogUpdateBody,
                    AppResources.Dialog_OK);

                await OpenCalendarFromList(calendar);
            }
            else
            {
                await OpenCalendarOnline(calendar);
            }

            // Hide Busy
            viewModel.IsBusy = false;
            ShowCalendarListViewBusy(false);

            // Reloads the list so the row's state matches the database.
            await RefreshCalendarList();
        }

        private async Task UpdateCalendar(Product calendar)
        {
            // Same guard and busy handling as DownloadCalendar, but it requests 366 instead of 750
            // and does not reload the list afterwards.
            if (viewModel.IsBusy || calendar == null)
            {
                return;
            }

            // Show Busy
            ShowCalendarListViewBusy(true);
            viewModel.IsBusy = true;

            // Load Calendar
            IEnumerable<CalendarDay> newDays = await viewModel.OnlineStore.GetCalendarDaysAsync(calendar.id, 366);

            // Check & Save days
            if (newDays.Count() > 1)
            {
                // Writes the fetched days for this calendar id; the installed flag is left
                // unchanged.
                await App.Database.UpdateNewCalendarDays(newDays, calendar.id);

                await DisplayAlert(
                    AppResources.Calendars_DialogUpdateHeader,
                    AppResources.Calendars_DialogUpdateBody,
                    AppResources.Dialog_OK);
            }
            else
            {
                // With one day or fewer, the calendar's online page opens instead of a local
                // update.
                await OpenCalendarOnline(calendar);
            }

            // Hide Busy
            viewModel.IsBusy = false;
            ShowCalendarListViewBusy(false);
        }

        private async Task DeleteCalendar(Product calendar)
        {
            if (calendar == null)
            {
                return;
            }

            // Removes the stored days for this id, then reloads the list from the view model.
            await App.Database.DeleteAllCalendarDaysAsync(calendar.id);
            await RefreshCalendarList();
        }

        public async Task OpenCalendarOnline(Product calendar)
        {
            if (calendar == null)
            {
                return;
            }

            // The URL comes only from the calendar id.
            String url = Services.FunctionsService.GetCalendarOnlineURL(calendar.id);

            // Opens in the system's preferred in-app browser with its title hidden. The toolbar
            // takes the app's "GlobalColorPrimary" resource, which must exist as a Color or the
            // lookup or cast throws.
            await Xamarin.Essentials.Browser.OpenAsync(url, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Hide,
                PreferredToolbarColor = (Color)Application.Current.Resources["GlobalColorPrimary"],
                PreferredControlColor = Color.White
            });
        }

        public async Task OpenStoreOnline(Product calendar)
        {
            if (calendar == null)
            {
                return;
            }

            // Plain concatenation with no separator added: a base ending in "/shop/" and
            // item_number "A12" give "/shop/A12".
            String storeShopUrl = string.Format("{0}{1}", Constants.ApiCalendarStoreUrl, calendar.item_number);

            await Xamarin.Essentials.Browser.OpenAsync(storeShopUrl, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Hide,
                PreferredToolbarColor = (Color)Application.Current.Resources["GlobalColorPrimary"],
                PreferredControlColor = Color.White
            });
        }
    }
}
