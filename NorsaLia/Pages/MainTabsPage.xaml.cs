/*
 * Builds the tabbed main page, then asks the database how many calendar days are stored and
 * switches to the second tab when there are none and the first tab is still showing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorsaLia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabsPage : TabbedPage
    {
        public MainTabsPage()
        {
            InitializeComponent();
            // The check is async void, so the constructor returns before the count finishes and
            // the tab switch happens later.
            CheckCalendarsInstalled();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing ();
        }

        private async void CheckCalendarsInstalled()
        {
            //If no calendar days have been installed, move the page to the CalendarsListPage
            if (await App.Database.CountAllCalendarDaysAsync() == 0
                && CurrentPage == Children[0])
            {
                // The check on the first tab leaves alone any tab the user chose while the count
                // was pending.
                CurrentPage = Children[1];
            }
        }
    }
}
