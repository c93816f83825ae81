using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorsaLia.Services;
using Xunit;

namespace NorsaLia.Tests
{
    /// <summary>
    /// The Today tab, driven on the phone after installing a calendar on the Calendars tab.
    /// </summary>
    public class CalendarDayTests
    {
        /// <summary>
        /// These are button labels as the screen shows them: a glyph in brackets. Star stops at the
        /// " #" before its colour, which changes when a note is added or removed.
        /// </summary>
        const string Next = @"[\uF054]";
        const string Previous = @"[\uF053]";
        const string NextBottom = @"[\uF271]";
        const string PreviousBottom = @"[\uF272]";
        const string TodayButton = @"[\uF783]";
        const string Star = @"[\uF005] #";
        const string Play = @"[\uF144]";
        const string Stop = @"[\uF28B]";
        const string Share = @"[\uF064]";
        const string Update = @"[\uF2F1]";

        static DateTime Today => CalendarServer.Today;

        static string Day(DateTime date) => CalendarServer.EnglishTitle(date);

        /// <summary>
        /// Installs the calendar by title through the Calendars tab, and the caller disposes the
        /// session. Passing a folder lets a later session reuse what this one stored.
        /// </summary>
        static PhoneSession WithCalendar(string title, string folder = null, string timeZone = null)
        {
            var phone = new PhoneSession(CalendarServer.Url, folder, timeZone: timeZone);
            CalendarsListTests.InstallCalendar(phone, title);
            return phone;
        }

        [Fact]
        public void ShowsTheDayWithItsHeaderWeekDaysAndText()
        {
            using (var phone = WithCalendar("Morning Light"))
            {
                var gb = new CultureInfo("en-GB");
                Assert.Contains("Morning Light\n(1) Date", phone.Screen);
                // The header is the en-GB month-day pattern plus the year. On 5 March 2025 the
                // screen holds "5 March 2025" followed by a line break.
                Assert.Contains(Today.ToString("m", gb) + " " + Today.ToString("yyyy") + "\n", phone.Screen);
                Assert.Contains("[" + gb.DateTimeFormat.ShortestDayNames[(int)Today.DayOfWeek] + "] #8C1B1E", phone.Screen);
                // Each piece comes from CalendarServer's day record. The HTML text becomes two
                // lines, its paragraph and its blockquote. On 5 March the reference reads "Psalm
                // 5:3".
                Assert.Contains($"Let hope guide you.\nPsalm {Today.Day}:{Today.Month}\n{Day(Today)}\nText of hope for {Today:yyyy-MM-dd}.\nSecond paragraph.\nReading {Today.Day}\n", phone.Screen);
            }
        }

        [Fact]
        public void AnArabicCalendarReadsRightToLeftWithArabicDigits()
        {
            using (var phone = WithCalendar("Word for Today"))
            {
                var ar = new CultureInfo("ar");
                // Each ASCII digit of the day is shifted onto the Arabic-Indic digits starting at
                // U+0660, so day 23 becomes "٢٣".
                var digits = string.Concat(Today.Day.ToString().Select(c => (char)('٠' + (c - '0'))));
                Assert.Contains(Today.ToString("m", ar) + " " + Today.ToString("yyyy", ar) + "\n", phone.Screen);
                Assert.Contains("[" + ar.DateTimeFormat.ShortestDayNames[(int)Today.DayOfWeek] + "] #8C1B1E", phone.Screen);
                Assert.Contains("(right to left)\nمزمور ٢٣\n", phone.Screen);
                Assert.Contains("اليوم " + digits + " من الشهر.", phone.Screen);
            }
        }

        [Fact]
        public void WithoutACalendarOrADayTheNotFoundTextShows()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                Assert.Contains("No entry was found for this day.", phone.Send("tab 1"));
                Assert.Equal(-1, phone.Number(Update));
                phone.Send("tab 2");
                CalendarsListTests.InstallCalendar(phone, "Morning Light");
                phone.Send("tab 2");
                phone.Tap(@"[\uF1F8]", "Morning Light");
            }
            // This second session on the same folder starts from what the first left behind. The
            // not-found text shows again until Update is tapped, after which today's English title
            // appears.
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                Assert.Contains("No entry was found for this day.", phone.Send("tab 1"));
                phone.Tap(Update);
                Assert.Contains(Day(Today), phone.Screen);
            }
        }

        [Fact]
        public void MovesBetweenDays()
        {
            using (var phone = WithCalendar("Morning Light"))
            {
                Assert.Contains(Day(Today.AddDays(1)), phone.Tap(Next));
                Assert.Contains(Day(Today.AddDays(2)), phone.Tap(NextBottom));
                Assert.Contains(Day(Today.AddDays(1)), phone.Tap(Previous));
                Assert.Contains(Day(Today), phone.Tap(PreviousBottom));
                Assert.Contains(Day(Today.AddDays(-1)), phone.Tap(Previous));
                Assert.Contains(Day(Today), phone.Tap(TodayButton));

                // DayOfWeek counts Sunday as 0. On Wednesday 5 March this goes back 3 days to 2
                // March, the day the "[Su]" entry of the week strip should open.
                var sunday = Today.AddDays(-(int)Today.DayOfWeek);
                Assert.Contains(Day(sunday), phone.Tap("[Su]"));

                phone.Tap("Date");
                // The picker's bounds, Today-40 to Today+80, match the 121 English days that
                // CalendarServer writes.
                Assert.Contains($"date: {sunday:yyyy-MM-dd} [{Today.AddDays(-40):yyyy-MM-dd} .. {Today.AddDays(80):yyyy-MM-dd}]", phone.Screen);
                Assert.Contains(Day(Today.AddDays(30)), phone.Send(phone.Number("date:") + " " + Today.AddDays(30).ToString("yyyy-MM-dd")));
            }
        }

        [Fact]
        public void AMissingDayAlertsAndTriesAnUpdate()
        {
            using (var phone = WithCalendar("Word for Today"))
            {
                phone.Tap("Date");
                // The Arabic calendar has days -3 to +3 around today. The picker moves to +3, and
                // Next then asks for +4, which the server lacks.
                phone.Send(phone.Number("date:") + " " + Today.AddDays(3).ToString("yyyy-MM-dd"));
                Assert.Contains("ALERT Not found: No entry was found for this day.", phone.Tap(Next));
                Assert.Contains("مزمور ٢٣", phone.Send("1"));
                Assert.Contains($"date: {Today.AddDays(3):yyyy-MM-dd}", phone.Screen);
                Assert.DoesNotContain("ALERT", phone.Screen);
            }
        }

        [Fact]
        public void TheStarAddsAndRemovesANote()
        {
            using (var phone = WithCalendar("Morning Light"))
            {
                Assert.Contains(@"[\uF005] #FECC00", phone.Tap(Star));
                phone.Tap("Notes");
                // In the note, the text's two paragraphs are joined with no space between them.
                // They are followed by the short date and the calendar's title.
                Assert.Contains($"{Day(Today)}\nText of hope for {Today:yyyy-MM-dd}.Second paragraph.\n{Today.ToShortDateString()}\nMorning Light\n", phone.Screen);
                phone.Send("back");
                Assert.Contains(@"[\uF005] #A9A9A9", phone.Tap(Star));
                phone.Tap("Notes");
                Assert.DoesNotContain("Morning Light", phone.Screen);
            }
        }

        [Fact]
        public void ReadsTheDayAloudUntilStopped()
        {
            using (var phone = WithCalendar("Morning Light"))
            {
                Assert.Contains("[phone] speaking (en): Let hope guide you.", phone.Tap(Play));
                Assert.Contains(Stop, phone.Screen);
                Assert.Contains("[phone] speech stopped", phone.Tap(Stop));
                Assert.Contains(Play, phone.Screen);
            }
        }

        [Fact]
        public void ALanguageWithoutAVoiceIsNotRead()
        {
            using (var phone = WithCalendar("Zed Days"))
                Assert.Contains("ALERT Speech output: Reading aloud is not supported", phone.Tap(Play));
        }

        [Fact]
        public void SharesTheDayWithItsLink()
        {
            using (var phone = WithCalendar("Morning Light"))
            {
                var end = $"Text of hope for {Today:yyyy-MM-dd}.\n\nSecond paragraph.\nReading {Today.Day}\n\nhttps://calendar-publisher.example/calendar/1/date/{Today:yyyy-MM-dd}\n";
                foreach (var (answer, line) in new[] { ("1", "clipboard: "), ("2", "SMS: "), ("3", "e-mail: Daily devotional: "), ("4", "share (Share with other apps): ") })
                {
                    Assert.Contains("SHEET Share", phone.Tap(Share));
                    var shared = phone.Send(answer);
                    Assert.Contains("[phone] " + line + "\nLet hope guide you.\n\nPsalm", shared);
                    Assert.Contains(end, shared);
                }
                phone.Tap(Share);
                Assert.DoesNotContain("[phone]", phone.Send("5"));
            }
        }

        [Fact]
        public async Task AStaleCalendarIsRefreshedWhenOpened()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (WithCalendar("Morning Light", folder))
            {
            }
            var database = new LocalDatabase(Path.Combine(folder, "LocalDatabase.db3"));
            var calendar = await database.GetCalendarAsync(1);
            // Dating the last update six days back makes the stored calendar stale. The next start
            // must therefore set LastLocalCalendarUpdate again, to within the last five minutes.
            calendar.LastLocalCalendarUpdate = DateTime.Now.AddDays(-6);
            await database.UpdateCalendarWithChildrenAsync(calendar);

            using (new PhoneSession(CalendarServer.Url, folder))
            {
            }
            Assert.True((await database.GetCalendarAsync(1)).LastLocalCalendarUpdate > DateTime.Now.AddMinutes(-5));
        }

        [Fact]
        public void OnResumeOnALaterDayOffersToday()
        {
            // Etc/GMT+12 is UTC-12 and Etc/GMT-14 is UTC+14, since these zone names invert the
            // sign. The 26-hour jump always lands on a later date: at 10:00 UTC on 5 March, the
            // phone's day moves from 4 March to 6 March.
            using (var phone = WithCalendar("Morning Light", timeZone: "Etc/GMT+12"))
            {
                phone.Tap(Previous);
                phone.Send("sleep");
                phone.Send("timezone Etc/GMT-14");
                var later = DateTime.UtcNow.AddHours(14).Date;
                Assert.Contains("ALERT New day: Do you want to open today's entry?", phone.Send("resume"));
                Assert.Contains(Day(later), phone.Send("1"));
            }
        }

        [Fact]
        public void TheToolbarOpensNotesAndSettings()
        {
            using (var phone = WithCalendar("Morning Light"))
            {
                Assert.Contains("< Notes\n", phone.Tap("Notes"));
                phone.Send("back");
                Assert.Contains("< Settings\n", phone.Tap("Settings"));
            }
        }
    }
}
