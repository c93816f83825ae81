/*
 * Drives the Calendars tab through PhoneSession: each test starts the app against
 * CalendarServer.Url, taps elements by the text on their line and asserts on the printed screen.
 * Tests that give a second session the same temp folder check what the app kept across a restart,
 * because PhoneSession points the app's data home at that folder. InstallCalendar is also used by
 * NotesTests and SettingsTests as the common way to get a calendar installed with its Today tab
 * showing.
 */
using System.IO;
using System.Threading.Tasks;
using NorsaLia.Services;
using Xunit;

namespace NorsaLia.Tests
{
    /// <summary>
    /// The Calendars tab, driven on the phone against the calendar server.
    /// </summary>
    public class CalendarsListTests
    {
        /// <summary>
        /// These are verbatim strings, so each holds a backslash and hex digits as plain text, the
        /// same text the phone prints for the button. Number finds a button by this substring, and
        /// `after` picks the first one at or below the line of a given calendar.
        /// </summary>
        const string Install = @"[\uF381]";
        const string Open = @"[\uF35D]";
        const string Update = @"[\uF2F1]";
        const string Delete = @"[\uF1F8]";
        const string Web = @"[\uF57D]";
        const string Shop = @"[\uF07A]";

        /// <summary>
        /// Installs the calendar titled so from the list and answers the dialog; the phone then
        /// shows the Today tab.
        /// </summary>
        internal static void InstallCalendar(PhoneSession phone, string title)
        {
            // Tap returns the screen after the install, which must carry the update alert; sending
            // "1" then picks the dialog's first choice.
            Assert.Contains("ALERT Calendar updated", phone.Tap(Install, title));
            phone.Send("1");
        }

        [Fact]
        public void ListsTheOnlineCalendarsAndKeepsThemForLaterStarts()
        {
            // Both sessions share this folder, so the second start sees only what the first one
            // stored.
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                Assert.Contains("Morning Light\nEnglish\nMorning Light", phone.Screen);
                Assert.Contains("كلمة اليوم\nArabic\nWord for Today", phone.Screen);
                Assert.Contains("Online Only", phone.Screen);
                Assert.DoesNotContain("Withdrawn", phone.Screen);
                Assert.DoesNotContain("A Book", phone.Screen);
            }
            // Nothing answers at this address, so the English calendar still listed here must come
            // from local storage. Reload without a server must still show the stored Zed Days
            // entry.
            using (var phone = new PhoneSession("http://127.0.0.1:9/api", folder))
            {
                Assert.Contains("Morning Light\nEnglish", phone.Screen);
                Assert.Contains("Zed Days", phone.Tap("Reload"));
            }
        }

        [Fact]
        public void InstallShowsTodayOfTheCalendarAndPutsItFirst()
        {
            using (var phone = new PhoneSession(CalendarServer.Url))
            {
                InstallCalendar(phone, "Morning Light");
                Assert.Contains("[Today] | Calendars", phone.Screen);
                // The title sits right above element 1, the date button, which marks the Today
                // page of that calendar.
                Assert.Contains("Morning Light\n(1) Date", phone.Screen);
                Assert.Contains(CalendarServer.EnglishTitle(CalendarServer.Today), phone.Screen);

                // "tab 2" goes back to Calendars. Installing the Arabic calendar second must then
                // make it the first row under "Show my", followed by its Open button.
                phone.Send("tab 2");
                InstallCalendar(phone, "Word for Today");
                phone.Send("tab 2");
                // In the regex the button marker is escaped, so it matches the literal backslash
                // text the phone prints.
                Assert.Matches(@"Show my\nكلمة اليوم\nArabic\nWord for Today\n\(\d+\) \[\\uF35D\]", phone.Screen);
            }
        }

        [Fact]
        public void OpenMakesTheCalendarTheLastOneAndShowsIt()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                // Two calendars are installed so that opening Morning Light afterwards is a real
                // switch away from the last one installed.
                InstallCalendar(phone, "Morning Light");
                phone.Send("tab 2");
                InstallCalendar(phone, "Word for Today");
                phone.Send("tab 2");
                phone.Tap(Open, "Morning Light");
                Assert.Contains("[Today] | Calendars", phone.Screen);
                Assert.Contains("Morning Light\n(1) Date", phone.Screen);
            }
            // The restart opens straight on Morning Light's Today page, which shows that the
            // opened calendar was stored as the last one.
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
                Assert.Contains("Morning Light\n(1) Date", phone.Screen);
        }

        [Fact]
        public async Task UpdateReplacesTheStoredDaysAndKeepsThemWhenAnotherCalendarIsInstalled()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                InstallCalendar(phone, "Morning Light");
                phone.Send("tab 2");
                // Update raises the same alert as Install, and "1" answers it.
                Assert.Contains("ALERT Calendar updated", phone.Tap(Update, "Morning Light"));
                phone.Send("1");
                phone.Send("tab 2");
                InstallCalendar(phone, "Word for Today");
            }
            // The database file is opened only after the using block has disposed the session, so
            // the app has quit. A doubled or cleared set of rows for calendar 1 would fail the
            // count of 121.
            var database = new LocalDatabase(Path.Combine(folder, "LocalDatabase.db3"));
            Assert.Equal(121, (await database.GetAllCalendarDaysAsync(1)).Count);
        }

        [Fact]
        public void RemoveLeavesTheCalendarNotInstalled()
        {
            using (var phone = new PhoneSession(CalendarServer.Url))
            {
                InstallCalendar(phone, "Morning Light");
                phone.Send("tab 2");
                // After Delete no Open button is left on the screen, and Morning Light's row shows
                // Install again with its Web button as the very next element number.
                phone.Tap(Delete, "Morning Light");
                Assert.Equal(-1, phone.Number(Open));
                Assert.Equal(phone.Number(Install, "Morning Light") + 1, phone.Number(Web, "Morning Light"));
            }
        }

        [Fact]
        public void TheSwitchLeavesOutCalendarsNotInstalledAndIsRemembered()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                InstallCalendar(phone, "Word for Today");
                phone.Send("tab 2");
                // The switch hides calendars that are not installed, so only the Arabic one stays.
                phone.Tap("switch: off");
                Assert.Contains("Word for Today", phone.Screen);
                Assert.DoesNotContain("Morning Light", phone.Screen);
            }
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                phone.Send("tab 2");
                // After the restart the switch keeps the label it had after the tap and the list
                // stays filtered. Tapping it again brings the other calendars back.
                Assert.Contains("switch: on", phone.Screen);
                Assert.DoesNotContain("Morning Light", phone.Screen);
                phone.Tap("switch: on");
                Assert.Contains("Morning Light", phone.Screen);
            }
        }

        [Fact]
        public void WebAndShopButtonsOpenTheBrowser()
        {
            using (var phone = new PhoneSession(CalendarServer.Url))
            {
                // Each button must log the exact address the phone's browser was asked to open.
                Assert.Contains("[phone] browser: https://calendar-publisher.example/calendar/1\n", phone.Tap(Web, "Morning Light"));
                Assert.Contains("[phone] browser: https://store.calendar-publisher.example/eng/catalogsearch/result/?q=1001\n", phone.Tap(Shop, "Morning Light"));
            }
        }

        [Fact]
        public void ACalendarWithTooFewDaysOpensItsWebPageInstead()
        {
            using (var phone = new PhoneSession(CalendarServer.Url))
            {
                // This calendar gets no install: the tap opens its web page, shows no alert and
                // leaves its Install button in place.
                Assert.Contains("[phone] browser: https://calendar-publisher.example/calendar/3\n", phone.Tap(Install, "Online Only"));
                Assert.DoesNotContain("ALERT", phone.Screen);
                Assert.True(phone.Number(Install, "Online Only") > 0);
            }
        }

        [Fact]
        public void FirstLaunchSuggestsTheCalendarOfTheDeviceLanguageOnlyOnce()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // The third argument sets LANG, so the device language is English. The first launch
            // offers the matching calendar, and "2" turns the offer down.
            using (var phone = new PhoneSession(CalendarServer.Url, folder, "en_GB.UTF-8"))
            {
                Assert.Contains("ALERT Suggestion: A calendar in your language is available: \"Morning Light\".", phone.Screen);
                phone.Send("2");
                Assert.True(phone.Number(Install, "Morning Light") > 0);
            }
            // The same folder on a second launch must show no alert, because the offer is made
            // only once.
            using (var phone = new PhoneSession(CalendarServer.Url, folder, "en_GB.UTF-8"))
                Assert.DoesNotContain("ALERT", phone.Screen);
        }

        [Fact]
        public void InstallingTheSuggestedCalendarShowsIt()
        {
            using (var phone = new PhoneSession(CalendarServer.Url, lang: "en_GB.UTF-8"))
            {
                // Answering "1" to the suggestion installs the calendar, which raises the update
                // alert. The next "1" answers that alert and shows the calendar's Today page.
                Assert.Contains("ALERT Calendar updated", phone.Send("1"));
                Assert.Contains("Morning Light\n(1) Date", phone.Send("1"));
            }
        }
    }
}
