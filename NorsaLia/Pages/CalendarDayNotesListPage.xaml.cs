/*
 * Lists calendar day notes through a view model that is both the binding context and the target of
 * every data call, and lets the user search, refresh, delete or open them. Loading, filtering and
 * deleting are passed to the view model; the page only decides which call to make from the search
 * bar's text. Opening a note pushes a separate day page onto the navigation stack.
 */
using NorsaLia.Helpers;
using NorsaLia.Models;
using NorsaLia.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorsaLia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarDayNotesListPage : ContentPage
    {

        private CalendarDayNotesListPageViewModel viewModel;

        public CalendarDayNotesListPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new CalendarDayNotesListPageViewModel();

            Title = NorsaLia.Resources.AppResources.Notes_PageTitle;
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reloads only when no search is active, so coming back from a note keeps the filtered
            // results.
            if (String.IsNullOrEmpty(this.CalendarDaySearchBar.Text))
            {
                await RefreshCalendarList();
            }
        }

        #region Tap events

        private async void OpenCalendar_Clicked(object sender, EventArgs e)
        {
            // Each row's button inherits the note as its binding context; any other context makes
            // the cast throw.
            var item = (CalendarDayNote)((Button)sender).BindingContext;
            await OpenCalendarDayNoteFromList(item);
        }

        private async void UpdateCalendars_Clicked(object sender, EventArgs e)
        {
            await RefreshCalendarList();
            // Clearing non-empty text also raises TextChanged, which loads the full list again.
            this.CalendarDaySearchBar.Text = string.Empty;
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            var item = (CalendarDayNote)((Button)sender).BindingContext;
            await viewModel.DeleteNote(item);
        }

        #endregion

        #region events

        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null or empty text reloads every note instead of searching.
            if (String.IsNullOrEmpty(e.NewTextValue))
            {
                await viewModel.LoadCalendarDayNotes();
            }
            else
            {
                await viewModel.SearchCalendarDays(e.NewTextValue);
            }
        }

        #endregion

        #region methods

        private async Task RefreshCalendarList()
        {
            await viewModel.LoadCalendarDayNotes();
        }


        private async Task OpenCalendarDayNoteFromList(CalendarDayNote calendarDayNote)
        {
            var loadedCalendarDate = calendarDayNote.GetDate;
            var calendarDayPage = new CalendarDayPage(calendarDayNote.product_id, loadedCalendarDate);
            // Removes the day page's toolbar buttons before it is shown.
            calendarDayPage.ToolbarItems.Clear();
            await Navigation.PushAsync(calendarDayPage);
        }
        #endregion
    }
}
