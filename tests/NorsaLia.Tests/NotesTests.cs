/*
 * Tests bookmarks and search on the Notes page. WithTwoBookmarks builds the common start: it
 * installs Morning Light through CalendarsListTests.InstallCalendar, stars today, moves one day
 * on, stars that day and opens Notes. The caller owns the session it returns and must dispose it.
 * Expected day titles come from CalendarServer.EnglishTitle, so the assertions follow the current
 * date.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace NorsaLia.Tests
{
    /// <summary>
    /// Bookmarks and search (the notes page), driven on the phone.
    /// </summary>
    public class NotesTests
    {
        const string Star = @"[\uF005] #";
        const string Open = @"[\uF35D]";
        const string Delete = @"[\uF1F8]";

        static DateTime Today => CalendarServer.Today;

        static string Day(DateTime date) => CalendarServer.EnglishTitle(date);

        /// <summary>
        /// Bookmarks today and tomorrow of the English calendar, then opens the notes page.
        /// </summary>
        static PhoneSession WithTwoBookmarks(string folder = null)
        {
            var phone = new PhoneSession(CalendarServer.Url, folder);
            CalendarsListTests.InstallCalendar(phone, "Morning Light");
            phone.Tap(Star);
            // This marker moves the Today page one day forward, so the second star bookmarks
            // tomorrow.
            phone.Tap(@"[\uF054]");
            phone.Tap(Star);
            phone.Tap("Notes");
            return phone;
        }

        [Fact]
        public void ListsBookmarksNewestFirstAndOpensTheirDay()
        {
            using (var phone = WithTwoBookmarks())
            {
                // Tomorrow's title comes first, with Morning Light and other lines under it, then
                // a blank line and today's title, so the newest bookmark is listed first. Open
                // then taps the first button, which is tomorrow's day.
                Assert.Matches($"{Day(Today.AddDays(1))}\n.*\n.*\nMorning Light\n.*\n.*\n\n{Day(Today)}\n", phone.Screen);
                phone.Tap(Open);
                Assert.Contains("< Morning Light\n---", phone.Screen);
                Assert.Contains($"Text of hope for {Today.AddDays(1):yyyy-MM-dd}.", phone.Screen);
                Assert.Contains("< Notes\n", phone.Send("back"));
            }
        }

        [Fact]
        public void ABookmarkWhoseDayIsGoneAlertsAndGoesBack()
        {
            using (var phone = WithTwoBookmarks())
            {
                // Removing the calendar deletes its days, so opening a bookmark to one of them
                // raises Not found. "1" answers that alert and returns to Notes.
                phone.Send("tab 2");
                phone.Tap(Delete, "Morning Light");
                phone.Send("tab 1");
                Assert.Contains("ALERT Not found", phone.Tap(Open));
                Assert.Contains("< Notes\n", phone.Send("1"));
            }
        }

        [Fact]
        public void TheDeleteButtonRemovesABookmark()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var phone = WithTwoBookmarks(folder))
            {
                // Delete taps the first button, which belongs to tomorrow's bookmark because the
                // list is newest first.
                Assert.DoesNotContain(Day(Today.AddDays(1)), phone.Tap(Delete));
                Assert.Contains(Day(Today), phone.Screen);
            }
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                phone.Tap("Notes");
                Assert.DoesNotContain(Day(Today.AddDays(1)), phone.Screen);
                Assert.Contains(Day(Today), phone.Screen);
            }
        }

        [Fact]
        public void SearchListsAtMostFifteenDaysAndClearingBringsTheBookmarksBack()
        {
            using (var phone = WithTwoBookmarks())
            {
                // Sending "N text" types text into element N, and "N" alone clears it. Found
                // counts result lines that begin with a day title.
                int search = phone.Number("search:");
                int Found() => phone.Screen.Split('\n').Count(l => l.StartsWith("Day of hope"));

                phone.Send(search + " Second paragraph");
                // The phrase "Second paragraph" matches many days, but the list stops at 15. A
                // day's full text with today's date matches only 1.
                Assert.Equal(15, Found());
                phone.Send(search + " Text of hope for " + Today.ToString("yyyy-MM-dd"));
                Assert.Equal(1, Found());
                Assert.Contains(Day(Today), phone.Tap(Open));
                // Going back from a result keeps the query in the field.
                Assert.Contains("search: Text of hope", phone.Send("back"));

                phone.Send(search.ToString());
                Assert.Equal(2, Found());
                phone.Send(search + " zed");
                Assert.Equal(0, Found());
                // Show favourites resets the field to its placeholder, and the two bookmarks
                // return.
                Assert.Contains("search: (Search)", phone.Tap("Show favourites"));
                Assert.Equal(2, Found());
            }
        }
    }
}
