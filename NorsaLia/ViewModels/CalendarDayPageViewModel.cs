using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using Xamarin.Essentials;

using NorsaLia.Models;
using NorsaLia.Helpers;
using NorsaLia.Resources;

namespace NorsaLia.ViewModels
{
    /// <summary>
    /// Holds the calendar and the day being shown, formats the header in the calendar's own
    /// language, and refreshes stale calendars.
    /// </summary>
    public class CalendarDayPageViewModel: BaseViewModel
    {
        #region Properties

        /// <summary>
        /// <see cref="DayHeader"/>
        /// </summary>
        private string _dayHeader;
        /// <summary>
        /// Gets or sets the text in the header of the calendarday.
        /// </summary>
        public string DayHeader
        {
            get => _dayHeader;
            set => SetProperty(ref _dayHeader, value);
        }

        /// <summary>
        /// <see cref="Calendar"/>
        /// </summary>
        private Product _calendar;
        /// <summary>
        /// Gets or sets the calendar.
        /// </summary>
        public Product Calendar
        {
            get => _calendar;
            set => SetProperty(ref _calendar, value);
        }

        /// <summary>
        /// <see cref="CalendarDay"/>
        /// </summary>
        private CalendarDay _calendarDay;
        /// <summary>
        /// Gets or sets the current calendarday.
        /// </summary>
        public CalendarDay CalendarDay
        {
            get => _calendarDay;
            set => SetProperty(ref _calendarDay, value);
        }

        /// <summary>
        /// <see cref="CalendarDays"/>
        /// </summary>
        private ObservableCollection<CalendarDay> _calendarDays;
        /// <summary>
        /// Gets or sets the list of items that are showing.
        /// </summary>
        public ObservableCollection<CalendarDay> CalendarDays
        {
            get => _calendarDays;
            set => SetProperty(ref _calendarDays, value);
        }

        /// <summary>
        /// <see cref="HasNote"/>
        /// </summary>
        private bool _hasNote;
        /// <summary>
        /// Gets or sets information about if the day has a note or not.
        /// </summary>
        public bool HasNote
        {
            get => _hasNote;
            set => SetProperty(ref _hasNote, value);
        }

        /// <summary>
        /// <see cref="CalendarCultureInfo"/>
        /// </summary>
        CultureInfo calendarCultureInfo;
        /// <summary>
        /// Gets or sets culture information about the culture.
        /// </summary>
        public CultureInfo CalendarCultureInfo
        {
            get => calendarCultureInfo;
            set => SetProperty(ref calendarCultureInfo, value);
        }

        /// <summary>
        /// <see cref="LoadResult"/>
        /// </summary>
        private bool _loadResult = true;
        /// <summary>
        /// Gets or sets information whether some load results are false or not.
        /// </summary>
        public bool LoadResult
        {
            get => _loadResult;
            set => SetProperty(ref _loadResult, value);
        }
        #endregion

        /// <summary>
        /// Initialise a new instance of <see cref="CalendarDayPageViewModel"/> class.
        /// </summary>
        public CalendarDayPageViewModel()
        {
            _calendarDays = new ObservableCollection<CalendarDay>();
        }

        /// <summary>
        /// Load default calendar and go to current day.
        /// </summary>
        /// <returns>Return success.</returns>
        public async Task<bool> InitDefaultToday()
        {
            // Short-circuits: if no default calendar loads, the day lookup is never run.
            return await LoadDefaultCalendar() && await LoadCalendarDay(DateTime.Now);
        }

        /// <summary>
        /// Load a calendar and a calendarday.
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <returns>Return success.</returns>
        public async Task<bool> InitManually(int calendarId, DateTime date)
        {
            return await LoadCalendar(calendarId) && await LoadCalendarDay(date);
        }

        /// <summary>
        /// Load the default calendar.
        /// </summary>
        /// <returns>Return success.</returns>
        public async Task<bool> LoadDefaultCalendar()
        {
            // A stored -1 means no calendar was opened before, so the caller gets false and has to
            // choose one.
            var defCalendarId = Preferences.Get(Constants.Sett_LastCalendarId, -1);
            if (defCalendarId != -1 && await LoadCalendar(defCalendarId))
                return true;

            return false;
        }

        /// <summary>
        /// Load the calendar to a passed in id.
        /// </summary>
        /// <param name="calendarId">The id from the calendar.</param>
        /// <returns>Return bool if the calendar is found.</returns>
        public async Task<bool> LoadCalendar(int calendarId)
        {
            Calendar = await App.Database.GetCalendarAsync(calendarId);

            // Set before any day is loaded because UpdateDateString formats the header with this
            // culture.
            CalendarCultureInfo = GetCultureInfo(Calendar);

            // Not awaited: the staleness check and any online refresh run in the background while
            // this method already returns.
            CheckAndUpdateCalendar();

            return Calendar != null;
        }

        /// <summary>
        /// Load a calendar day to a passed in date.
        /// </summary>
        /// <param name="date">The date to load.</param>
        /// <returns>Return bool if the calendar is found.</returns>
        public async Task<bool> LoadCalendarDay(DateTime date)
        {
            if (Calendar == null)
                return false;

            var loadedCalendarDay = await App.Database.GetCalendarDayAsync(Calendar.id, date, true);
            if (loadedCalendarDay != null)
            {
                UpdateDateString(date);
                CalendarDay = loadedCalendarDay;
                // Days are only ever appended, so CalendarDays grows by one for every day opened,
                // including repeats of the same date.
                CalendarDays.Add(loadedCalendarDay);
                // HasNote mirrors CalendarDay.note so the bookmark toggle stays in step with the
                // note object.
                HasNote = loadedCalendarDay.note != null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the calendar is not too old and should get updated.
        /// </summary>
        public async Task CheckAndUpdateCalendar()
        {
            if (Calendar != null)
            {
                // With UpdateAfterDays at 5 and now at 10 March, the threshold is 5 March; an
                // update older than that starts a refresh.
                var threshold = DateTime.Now.AddDays(-Constants.UpdateAfterDays);

                // CompareTo returns 1 only when the threshold is later than the last update.
                if (threshold.CompareTo(Calendar.LastLocalCalendarUpdate) == 1) // last update is older than threshold
                {
                    await TryUpdateCalendar(false);
                }
            }
        }


        /// <summary>
        /// Updates the current calendar.
        /// </summary>
        public async Task TryUpdateCalendar(bool openToday)
        {
            // The IsBusy guard stops overlapping refreshes; a refresh that is already running
            // makes this call do nothing.
            if (Calendar != null && !IsBusy)
            {
                IsBusy = true;

                try
                {
                    // Fetches up to 366 days so a full leap year fits into one request.
                    var calendarDays = await OnlineStore.GetCalendarDaysAsync(Calendar.id, 366);

                    // An empty reply leaves the local days and LastLocalCalendarUpdate as they were,
                    // so the check will try again next time.
                    if (calendarDays.Any())
                    {
                        await App.Database.UpdateNewCalendarDays(calendarDays, Calendar.id);

                        // The timestamp is saved only after the new days are stored, so a failure on
                        // the way does not mark the calendar as fresh.
                        Calendar.LastLocalCalendarUpdate = DateTime.Now;
                        await App.Database.UpdateCalendarWithChildrenAsync(Calendar);

                        if (openToday)
                            await OpenToday();
                    }
                }
                finally
                {
                    // Reset on an exception too, so later refreshes on this view model still run.
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Opens up the next day from the calendar.
        /// </summary>
        /// <returns>Return bool if operation was successfull.</returns>
        public async Task<bool> OpenNextDay()
        {
            if (CalendarDay == null)
                return false;

            // Moves one day from the day shown; if that date has no stored day, nothing changes
            // and false comes back.
            var newDate = CalendarDay.GetDate.AddDays(1);
            return await LoadCalendarDay(newDate);
        }

        /// <summary>
        /// Opens up the previous day from the calendar.
        /// </summary>
        /// <returns>Return bool if operation was successfull.</returns>
        public async Task<bool> OpenPreviousDay()
        {
            if (CalendarDay == null)
                return false;

            var newDate = CalendarDay.GetDate.AddDays(-1);
            return await LoadCalendarDay(newDate);
        }

        /// <summary>
        /// Opens up today.
        /// </summary>
        /// <returns>Return bool if operation was successfull.</returns>
        public async Task<bool> OpenToday()
        {
            var newDate = DateTime.Now;
            return await LoadCalendarDay(newDate);
        }

        /// <summary>
        /// Gets the first and last calendar day.
        /// </summary>
        /// <returns>Return first and last day from calendar.</returns>
        public async Task<CalendarDay[]> GetFirstAndLastCalendarDays()
        {
            if (Calendar == null)
                return null;

            return await App.Database.GetFirstAndLastDay(Calendar.id);
        }

        /// <summary>
        /// Adding a note or deleting a note if exists.
        /// </summary>
        /// <returns>Return success.</returns>
        public async Task<bool> ToggleNote()
        {
            if (CalendarDay == null || Calendar == null)
                return false;

            // A day counts as bookmarked only through its note object, so this decides between
            // adding and deleting.
            if (CalendarDay.note == null)
                await AddNote();
            else
                await DeleteNote();

            return true;
        }

        /// <summary>
        /// Adding a note.
        /// </summary>
        private async Task AddNote()
        {
            var calendarDayNote = new CalendarDayNote
            {
                product_id = CalendarDay.product_id,
                date = CalendarDay.date,
                text = CalendarDayNoteHelper.GetNoteText(CalendarDay),
                category = Calendar.title,
                createdAt = DateTime.Now
            };

            await App.Database.InsertOrReplaceCalendarDayNoteAsync(calendarDayNote);

            CalendarDay.note = calendarDayNote;
            HasNote = true;
        }

        /// <summary>
        /// Deleting a note.
        /// </summary>
        private async Task DeleteNote()
        {
            await App.Database.DeleteCalendarDayNoteAsync(CalendarDay.note);
            CalendarDay.note = null;
            HasNote = false;
        }

        /// <summary>
        /// Update the DateString.
        /// </summary>
        /// <param name="date">The date.</param>
        private void UpdateDateString(DateTime date)
        {
            // The "m" format gives day and month in the calendar's language, and the year is added
            // on its own, e.g. "5. März 2024" for German.
            DayHeader = date.ToString("m", CalendarCultureInfo) + " " + date.ToString("yyyy", CalendarCultureInfo);
        }

        /// <summary>
        /// Gets the culture info from a calendar.
        /// </summary>
        /// <param name="calendar">The given calendar.</param>
        /// <returns>Return culture info from a calendar.</returns>
        public static CultureInfo GetCultureInfo(Product calendar)
        {
            // Falls back first to the app's UI culture, then to en-GB, when the calendar has no
            // language or its code is not a known culture.
            if (calendar != null && calendar.lang != null)
            {
                try
                {
                    return CultureInfo.GetCultureInfo(calendar.lang.code);
                }
                catch (CultureNotFoundException)
                {
                    if (AppResources.Culture != null)
                        return AppResources.Culture;
                    else
                        return new CultureInfo("en-GB");
                }
            }
            else
            {
                if (AppResources.Culture != null)
                    return AppResources.Culture;
                else
                    return new CultureInfo("en-GB");
            }
        }
    }
}
