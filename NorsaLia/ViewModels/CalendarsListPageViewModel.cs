/*
 * Builds the list of calendars (Product items) for the page, taking them from the local database
 * when it holds any and from OnlineStore otherwise. Each calendar is flagged IsInstalled when
 * App.Database.FoundCalendarDay finds a stored day for its id. On the local path, UpdateCalendars
 * refreshes the stored calendars from OnlineStore, but the list shown by this call is still built
 * from the local data. On the online path, the fetched calendars are saved locally and shown.
 * IsBusy blocks overlapping loads and is reset in the finally block, even after an exception.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using NorsaLia.Models;

namespace NorsaLia.ViewModels
{
    public class CalendarsListPageViewModel: BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Calendars.
        /// </summary>
        public ObservableCollection<Product> Calendars { get; set; }

        /// <summary>
        /// <see cref="ShowAllCalendars"/>
        /// </summary>
        private bool _showAllCalendars = false;
        /// <summary>
        /// Gets or sets information about if all the calendars are showing or only not installed.
        /// </summary>
        public bool ShowAllCalendars
        {
            get => _showAllCalendars;
            set => SetProperty(ref _showAllCalendars, value);
        }

        /// <summary>
        /// <see cref="NothingFound"/>
        /// </summary>
        private bool _nothingFound = false;
        /// <summary>
        /// Gets or sets information about if there were not results.
        /// </summary>
        public bool NothingFound
        {
            get => _nothingFound;
            set => SetProperty(ref _nothingFound, value);
        }

        #endregion

        public CalendarsListPageViewModel()
        {
            Calendars = new ObservableCollection<Product>();
        }

        public async Task LoadCalendars()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var newCalendarList = new List<Product>();

                var calendars = await App.Database.GetCalendarsWithChildrenAsync();

                if (calendars.Count() > 0)
                {
                    foreach (var calendar in calendars)
                    {
                        calendar.IsInstalled = await App.Database.FoundCalendarDay(calendar.id);
                        // Installed calendars are inserted at the front, so they appear in reverse
                        // retrieval order ahead of the rest: local order A (installed), B, C
                        // (installed) with ShowAllCalendars false gives C, A, B. Non-installed
                        // calendars are appended only while ShowAllCalendars is false, so setting
                        // it to true leaves only installed ones.
                        if (calendar.IsInstalled)
                        {
                            newCalendarList.Insert(0, calendar);
                        }
                        else if (!ShowAllCalendars)
                        {
                            newCalendarList.Add(calendar);
                        }
                    }

                    UpdateCalendars();
                }
                else
                {
                    var onlineCalendars = await OnlineStore.GetCalendarsAsync();
                    // NothingFound is set only on this online path, where it becomes true when the
                    // store returns no calendars; the local path leaves its earlier value.
                    NothingFound = !onlineCalendars.Any();
                    foreach(var calendar in onlineCalendars)
                    {
                        calendar.IsInstalled = await App.Database.FoundCalendarDay(calendar.id);
                        newCalendarList.Add(calendar);
                    }

                    // Saving the fetched calendars means the next load finds local data and takes
                    // the first branch.
                    await App.Database.UpdateCalendarsWithChildrenAsync(onlineCalendars);
                }

                // A new collection instance replaces the old one, so the change must be raised by
                // hand for the binding.
                Calendars = new ObservableCollection<Product>(newCalendarList);
                OnPropertyChanged("Calendars");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task UpdateCalendars()
        {
            var onlineCalendars = await OnlineStore.GetCalendarsAsync();
            // An empty or null store result is skipped, so it never reaches the local update.
            if (onlineCalendars != null && onlineCalendars.Any())
            {
                await App.Database.UpdateCalendarsWithChildrenAsync(onlineCalendars);
            }
        }
    }
}
