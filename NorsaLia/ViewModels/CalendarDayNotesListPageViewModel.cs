/*
 * Keeps a bindable list of calendar-day notes, filled either with the notes saved in App.Database
 * or with notes built on the fly from a calendar-day search. Both loading paths gather their items
 * into a plain list first and then pass it to ReloadListItems, which swaps in a new collection.
 * ShowingFavorites records which source the list holds: true after LoadCalendarDayNotes and false
 * after SearchCalendarDays. DeleteNote removes one saved note from both the list and the database,
 * and IsBusy from BaseViewModel gates loading and deleting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using NorsaLia.Models;
using NorsaLia.Helpers;

using Xamarin.Forms;

namespace NorsaLia.ViewModels
{
    public class CalendarDayNotesListPageViewModel: BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the CalendarDayNotes.
        /// </summary>
        public ObservableCollection<CalendarDayNote> CalendarDayNotes { get; set; }

        /// <summary>
        /// <see cref="ShowingFavorites"/>
        /// </summary>
        private bool showingFavorites;
        /// <summary>
        /// Gets or sets information about if list is actually showing favorites or not.
        /// </summary>
        public bool ShowingFavorites
        {
            get => showingFavorites;
            set => SetProperty(ref showingFavorites, value);
        }
        #endregion

        public CalendarDayNotesListPageViewModel()
        {
            // Starts with an empty collection so the page has a list to bind to before the first
            // load.
            CalendarDayNotes = new ObservableCollection<CalendarDayNote>();
        }

        public async Task LoadCalendarDayNotes()
        {
            // A second load started while one is running is dropped rather than queued.
            if (IsBusy)
                return;

            IsBusy = true;
            ShowingFavorites = true;

            var newNotesList = new List<CalendarDayNote>();

            var calendarDayNotes = await App.Database.GetAllCalendarDayNotesAsync();
            // The query result is copied one by one into the new list, which ReloadListItems then
            // wraps.
            foreach (var note in calendarDayNotes)
            {
                newNotesList.Add(note);
            }

            ReloadListItems(newNotesList);
            IsBusy = false;
        }

        public async Task SearchCalendarDays(string value)
        {
            ShowingFavorites = false;

            var calendarDays = await App.Database.SearchCalendarDays(value, 15);

            var searchList = new List<CalendarDayNote>();

            foreach (var calendarDay in calendarDays)
            {
                // Search hits are turned into note objects in memory only; they are not written to
                // the database here, and createdAt is the time of the search.
                var note = new CalendarDayNote
                {
                    product_id = calendarDay.product_id,
                    date = calendarDay.date,
                    text = CalendarDayNoteHelper.GetNoteText(calendarDay),
                    createdAt = DateTime.Now
                };

                searchList.Add(note);
            }

            ReloadListItems(searchList);
        }

        public async Task DeleteNote(CalendarDayNote calendarDayNote)
        {
            // A null note, or any call while a load is running, is ignored.
            if (IsBusy || calendarDayNote == null)
                return;

            // The item leaves the visible list before the database delete is awaited.
            CalendarDayNotes.Remove(calendarDayNote);
            await App.Database.DeleteCalendarDayNoteAsync(calendarDayNote);
        }

        public void ReloadListItems(List<CalendarDayNote> calendarDayNotes)
        {
            // The whole collection is replaced rather than cleared and refilled, so the explicit
            // notification on the next line is what makes bindings see the new instance.
            CalendarDayNotes = new ObservableCollection<CalendarDayNote>(calendarDayNotes);
            OnPropertyChanged("CalendarDayNotes");
        }
    }
}
