/*
 * Schedules local notifications for a chosen calendar, one per day for up to maxNumber consecutive
 * days. The first day is the next time the given time of day occurs. Each day's title and text
 * come from the local database with HTML removed. The default entry point clears all notifications
 * and then reads the on/off flag, calendar id and time from preferences.
 */
using NorsaLia.Helpers;
using NorsaLia.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;

namespace NorsaLia.Services
{
    public static class NotificationService
    {
        public static int maxNumber = 15;

        /// <summary>
        /// Example: with time 08:00 and now 09:30, today's 08:00 has passed, so the first
        /// notification is set for tomorrow at 08:00.
        /// </summary>
        public static async Task SetNewNotificationsAsync(TimeSpan timeSpan, int product_id)
        {
            DateTime now = DateTime.Now;
            DateTime newDateNow = new DateTime(now.Year, now.Month, now.Day);
            DateTime dateStart = newDateNow + timeSpan;
            if (now.CompareTo(dateStart) > 0)
            {
                dateStart = dateStart.AddDays(1);
            }

            try
            {
                for (int i = 0; i < maxNumber; i++)
                {
                    var calendarDay = await App.Database.GetCalendarDayAsync(product_id, dateStart); // not with touched notes
                    // Day of year, from 1 to 366, so the ids stay distinct across the consecutive
                    // days scheduled here.
                    var alarmId = dateStart.DayOfYear;
                    if(calendarDay != null)
                    {
                        string title = string.Empty;
                        if(!string.IsNullOrEmpty(calendarDay.title))
                        {
                            title = HtmlTextHelper.GetTextFromHtml(calendarDay.title);
                        }
                        else
                        {
                            title = AppResources.Notific_Title;
                        }

                        string text = HtmlTextHelper.GetTextFromHtml(calendarDay.text);

                        DependencyService.Get<ILocalNotification>().Show(title, text, AppResources.Notific_Subtitle, dateStart, alarmId);
                    }

                    // A day without a stored row still moves the loop ahead, so fewer than
                    // maxNumber notifications can be scheduled.
                    dateStart = dateStart.AddDays(1);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Existing notifications are deleted first, so with notifications turned off or no
        /// calendar chosen (id 0) none remain.
        /// </summary>
        public static async Task SetNewNotificationsDefaultAsync()
        {
            DeleteAll();

            await Task.Run(async () =>
            {
                bool notificStatus = Xamarin.Essentials.Preferences.Get(Constants.Sett_NotificStatus, true);
                int product_id = Xamarin.Essentials.Preferences.Get(Constants.Sett_LastCalendarId, 0);

                if (notificStatus && product_id != 0)
                {
                    // The stored time string is parsed as a TimeSpan, with "08:00:00" when none
                    // has been saved.
                    await SetNewNotificationsAsync(TimeSpan.Parse(Xamarin.Essentials.Preferences.Get(Constants.Sett_NotificTime, "08:00:00")), product_id);
                }
                return;
            });
        }

        public static void DeleteAll()
        {
            try
            {
                DependencyService.Get<ILocalNotification>().DeleteAll();
            }
            catch (Exception ex)
            {
            }
        }

        public static void AskForPermission()
        {
            DependencyService.Get<ILocalNotification>().AskForPermission();
        }
    }
}
