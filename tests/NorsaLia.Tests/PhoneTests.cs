/*
 * With no reachable server, a fresh install opens on the Calendars tab (the bracketed name is the
 * selected tab) and shows "No connection."; the Today tab then has no entry to show.
 */
using Xunit;

namespace NorsaLia.Tests
{
    public class PhoneTests
    {
        [Fact]
        public void FreshInstallStartsOnTheCalendarsTab()
        {
            using (var phone = new PhoneSession("http://127.0.0.1:9/api"))
            {
                Assert.Contains("Today | [Calendars]", phone.Screen);
                Assert.Contains("No connection.", phone.Screen);
                Assert.Contains("[Today] | Calendars", phone.Send("tab 1"));
                Assert.Contains("No entry was found for this day.", phone.Screen);
            }
        }
    }
}
