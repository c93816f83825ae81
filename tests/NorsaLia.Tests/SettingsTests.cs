/*
 * Tests reminders and the Settings page. Notifications sends "notifications" and keeps only the
 * scheduled rows, each "yyyy-MM-dd HH:mm | ...". The date and time alone are exactly 16
 * characters, so a real row must be longer, start with a digit and contain " | ". SetTime opens
 * Settings and types a time into the time field.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace NorsaLia.Tests
{
    /// <summary>
    /// Reminders and the settings page, driven on the phone.
    /// </summary>
    public class SettingsTests
    {
        static string[] Notifications(PhoneSession phone) =>
            phone.Send("notifications").Split('\n').Where(l => l.Length > 16 && char.IsDigit(l[0]) && l.Contains(" | ")).ToArray();

        static void SetTime(PhoneSession phone, string time)
        {
            phone.Tap("Settings");
            // The element number of the time field, a space and the value set the field.
            phone.Send(phone.Number("time:") + " " + time);
        }

        [Fact]
        public void RemindersAreScheduledOnStartAndResumeForTheLastCalendar()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                Assert.Empty(Notifications(phone));
                CalendarsListTests.InstallCalendar(phone, "Morning Light");
                // Reminders are scheduled when the app resumes. With the default time of 08:00
                // there are 15 of them.
                phone.Send("sleep");
                phone.Send("resume");
                var reminders = Notifications(phone);
                Assert.Equal(15, reminders.Length);
                // Before 08:00 the first reminder is today, otherwise it is tomorrow. At 07:59 it
                // is today; at 08:00 it is tomorrow.
                var first = DateTime.Now.Date.AddDays(DateTime.Now.Hour < 8 ? 0 : 1);
                Assert.Equal($"{first:yyyy-MM-dd} 08:00 | Day of hope {first:yyyy-MM-dd} | Your daily devotional is ready | Text of hope for {first:yyyy-MM-dd}.Second paragraph.", reminders[0]);
            }
            // A restart with the same folder schedules the 15 reminders again.
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
                Assert.Equal(15, Notifications(phone).Length);
        }

        [Fact]
        public void RemindersStartTodayWhileItsTimeIsAheadAndSkipDaysWithoutText()
        {
            using (var phone = new PhoneSession(CalendarServer.Url))
            {
                CalendarsListTests.InstallCalendar(phone, "Word for Today");
                // A time of 23:59 is still ahead, so the first reminder falls today. The Arabic
                // calendar yields only 4 reminders, because days without text are skipped.
                SetTime(phone, "23:59");
                var reminders = Notifications(phone);
                Assert.Equal(4, reminders.Length);
                Assert.StartsWith($"{DateTime.Now:yyyy-MM-dd} 23:59 | يوم النور", reminders[0]);

                // Midnight has already passed today, so the first reminder moves to tomorrow.
                phone.Send(phone.Number("time:") + " 00:00");
                Assert.StartsWith($"{DateTime.Now.AddDays(1):yyyy-MM-dd} 00:00", Notifications(phone)[0]);
            }
        }

        [Fact]
        public void TheReminderSwitchAndTimeAreRemembered()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                CalendarsListTests.InstallCalendar(phone, "Morning Light");
                SetTime(phone, "06:30");
                Assert.All(Notifications(phone), n => Assert.Contains(" 06:30 | ", n));
                // Turning the switch off clears every scheduled reminder.
                Assert.Contains("Daily reminder is off", phone.Tap("switch: on"));
                Assert.Empty(Notifications(phone));
            }
            using (var phone = new PhoneSession(CalendarServer.Url, folder))
            {
                Assert.Empty(Notifications(phone));
                phone.Tap("Settings");
                // After the restart the reminder is still off, and the stored time is shown as
                // disabled.
                Assert.Contains("time: 06:30 (disabled)", phone.Screen);
                Assert.Contains("Daily reminder is on", phone.Tap("switch: off"));
                Assert.All(Notifications(phone), n => Assert.Contains(" 06:30 | ", n));
                // Assert.All passes on an empty array, so this checks that turning the switch on
                // really scheduled reminders.
                Assert.NotEmpty(Notifications(phone));
            }
        }

        [Fact]
        public void TheButtonsOpenDeviceSettingsStoreAndPrivacyPolicy()
        {
            using (var phone = new PhoneSession(CalendarServer.Url))
            {
                CalendarsListTests.InstallCalendar(phone, "Morning Light");
                phone.Tap("Settings");
                // Each button must log the action and target the phone was asked to open.
                Assert.Contains("[phone] settings opened: com.companyname.norsalia", phone.Tap("[Device settings]"));
                Assert.Contains("[phone] open: https://play.google.com/store/apps/details?id=com.companyname.norsalia", phone.Tap("[Rate app]"));
                Assert.Contains("[phone] browser: https://store.calendar-publisher.example/eng/privacy-policy-cookie-restriction-mode", phone.Tap("[Privacy policy]"));
            }
        }
    }
}
