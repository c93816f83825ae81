/*
 * Code-behind for a page that shows one calendar day. It creates its view model, loads either
 * today's entry or a given calendar and date, and passes button, week-day and date-picker events
 * to view-model calls. Most navigation calls return a success flag. A false result shows a
 * not-found alert and then asks the view model to update the calendar. The default constructor
 * also subscribes to a resume message, so that when the app returns on another day the user is
 * offered today's entry. The lastOpen field carries state between page creation and that handler.
 */
using System;
using System.Threading.Tasks;
using NorsaLia.Helpers;
using NorsaLia.Resources;
using NorsaLia.Services;
using NorsaLia.ViewModels;
using NorsaLia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorsaLia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarDayPage : ContentPage
    {
        CalendarDayPageViewModel viewModel;

        /// <summary>
        /// Both constructors must call this first, because it creates the named controls and the
        /// view model that every handler reads.
        /// </summary>
        void Init() {
            this.InitializeComponent();
            BindingContext = viewModel = new CalendarDayPageViewModel();
        }

        public CalendarDayPage()
        {
            Init();
            // StartDefault is async void and is not awaited, so the constructor returns before the
            // day has loaded.
            StartDefault();
            // Only this default path adds the resume listener. A page opened on a specific
            // calendar never offers to jump to today.
            AddNextDayListener();
        }

        public CalendarDayPage(int calendarId, DateTime date)
        {
            Init();
            StartWithCalendar(calendarId, date);
        }

        /// <summary>
        /// Set when the page is created and reset on each resume. Only DayOfYear is compared, so
        /// resuming on the same day number in another year counts as the same day.
        /// </summary>
        DateTime lastOpen = DateTime.Now;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Speech output is stopped only when the garbage collector finalizes the page, so it has
        /// no fixed time.
        /// </summary>
        ~CalendarDayPage() {
            FunctionsService.StopReading();
        }

        public async void StartDefault() {
            viewModel.LoadResult = await viewModel.InitDefaultToday();
            CalendarDayScrollView.ScrollToAsync(0, 0, false);
        }

        public async void StartWithCalendar(int calendarId, DateTime date) {
            bool result = await viewModel.InitManually(calendarId, date);
            // With navigateBack set to true, the alert pops this page if the navigation stack has
            // entries. LoadResult is assigned only after the alert is dismissed.
            if (!result)
            {
                await ShowAlertCalendarNotFound(false, true);
            }
            viewModel.LoadResult = result;
        }

        private void Settings_Clicked(object sender, EventArgs e)
        {
            SettingsPage page = new SettingsPage();
            Navigation.PushAsync(page);
        }



        private async void OpenTodayClicked(object sender, EventArgs e)
        {
            if (!await viewModel.OpenToday())
            {
                await ShowAlertCalendarDayNotFound();
            }
        }

        private async void NextDayClicked(object sender, EventArgs e)
        {
            if (!await viewModel.OpenNextDay())
            {
                await ShowAlertCalendarDayNotFound();
            }
        }

        private async void PreviousDayClicked(object sender, EventArgs e)
        {
            if (!await viewModel.OpenPreviousDay())
            {
                await ShowAlertCalendarDayNotFound();
            }
        }

        private async void NextDayBottomClicked(object sender, EventArgs e) {
            // The scroll is not awaited, so it runs alongside the day load started by the
            // top-button handler.
            CalendarDayScrollView.ScrollToAsync(0, 100, true);
            NextDayClicked(null, null);
        }

        private async void PreviousDayBottomClicked(object sender, EventArgs e)
        {
            CalendarDayScrollView.ScrollToAsync(0, 100, true);
            PreviousDayClicked(null, null);
        }

        private async void ScrollUpClicked(object sender, EventArgs e)
        {
            CalendarDayScrollView.ScrollToAsync(0, 0, true);
        }


        private async void WeekDayClicked(object sender, WeekDayClickedEventArgs eventArgs) {
            if (!await viewModel.LoadCalendarDay(eventArgs.Date)) {
                await ShowAlertCalendarDayNotFound();
            }
        }



        private async void ShowCalendarDayNotesListClicked(object sender, EventArgs e) {
            CalendarDayNotesListPage page = new CalendarDayNotesListPage();
            await Navigation.PushAsync(page);
        }

        private async void ShowDatePickerClicked(object sender, EventArgs e) {
            var days = await viewModel.GetFirstAndLastCalendarDays();
            // The picker opens only when exactly two entries come back, the first and the last.
            // Those bound its range.
            if (days != null && days.Length == 2) {
                CalendarDatePicker.MinimumDate = days[0].GetDate;
                CalendarDatePicker.MaximumDate = days[1].GetDate;
                // The picker opens on the entry currently shown (today when none is), so setting
                // its Date does not load another day before the user picks one.
                CalendarDatePicker.Date = viewModel.CalendarDay?.GetDate ?? DateTime.Now;
                CalendarDatePicker.Focus();
            }
        }

        private async void NoteClicked(object sender, EventArgs e) {
            await viewModel.ToggleNote();
        }

        private async void SpeechOutput_Clicked(object sender, EventArgs e)
        {
            // Reading needs the calendar's language code. Without it the button does nothing.
            if(viewModel.CalendarDay != null && viewModel.Calendar != null && viewModel.Calendar.lang != null) {
                await FunctionsService.StartStopReadingAsync(await HtmlTextHelper.GetTextFromSheetHtmlAsync(viewModel.CalendarDay, false), sender as Button, viewModel.Calendar.lang.code);
            }
        }

        private async void ShareButton_Clicked(object sender, EventArgs e)
        {
            if (viewModel.CalendarDay != null)
            {
                // The shared text is the day sheet's plain text, then a blank line, then the
                // online link built from the calendar id and the day's date.
                await FunctionsService.ShowShareMenu(await HtmlTextHelper.GetTextFromSheetHtmlAsync(viewModel.CalendarDay, true) + Environment.NewLine + Environment.NewLine + FunctionsService.GetCalendarOnlineURL(viewModel.Calendar.id, viewModel.CalendarDay.GetDate), this);
            }
        }

        private async void UpdateCalendar_Clicked(object sender, EventArgs e)
        {
            await viewModel.TryUpdateCalendar(true);
        }

        private async void Event_DateSelected(object sender, EventArgs e) {
            // The load is skipped when the picked date equals the shown entry's date, such as when
            // the handler above sets Date before opening the picker.
            if (viewModel.CalendarDay != null && CalendarDatePicker?.Date != viewModel.CalendarDay?.GetDate) {
                await viewModel.LoadCalendarDay(CalendarDatePicker.Date);
            }
        }

        private void AddNextDayListener()
        {
            MessagingCenter.Subscribe<string>(this, Constants.Msg_OnResume, async (message) => {
                if (viewModel.Calendar == null || viewModel.CalendarDay == null) {
                    return;
                }
                // Example: the page was last active on day 100 and resumes on day 101 while
                // showing day 100's entry, so the dialog appears. If day 101 is already shown, no
                // dialog appears. lastOpen is updated either way.
                if (lastOpen.DayOfYear != DateTime.Now.DayOfYear) {
                    if (viewModel.CalendarDay.GetDate.DayOfYear != DateTime.Now.DayOfYear) {
                        if (await DisplayAlert(AppResources.CalendarDay_DialogOpenTodayTitle, AppResources.CalendarDay_DialogOpenTodayBody, AppResources.CalendarDay_DialogOpenTodayYes, AppResources.CalendarDay_DialogOpenTodayNo)) {
                            await viewModel.LoadCalendarDay(DateTime.Now);
                        }
                    }
                }
                lastOpen = DateTime.Now;
            });
        }

        private async Task ShowAlertCalendarNotFound(bool openCalendarList, bool navigateBack) {
            await DisplayAlert(AppResources.CalendarDay_DialogNotFoundHeader, AppResources.CalendarDay_DialogNotFoundBody, AppResources.Dialog_OK);
            // Navigating back takes priority. The calendar list is opened only when there is no
            // pop.
            if (navigateBack && Navigation.NavigationStack.Count > 0) {
                await Navigation.PopAsync();
            } else if (openCalendarList) {
                OpenCalendarsListPage();
            }
        }

        private async Task ShowAlertCalendarDayNotFound() {
            await DisplayAlert(AppResources.CalendarDay_DialogNotFoundHeader, AppResources.CalendarDay_DialogNotFoundBody, AppResources.Dialog_OK);
            // Every not-found day alert is followed by a forced calendar update.
            await viewModel.TryUpdateCalendar(true);
        }

        private void OpenCalendarsListPage() {
            // Looks two parents up for a TabbedPage. It switches tabs only while the first child
            // is current, moving to the second.
            TabbedPage tp = base.Parent.Parent as TabbedPage;
            if (tp.CurrentPage == tp.Children[0]) {
                tp.CurrentPage = tp.Children[1];
            }
        }
    }
}
