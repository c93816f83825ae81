/*
 * Calls OnlineStore directly against CalendarServer and checks which calendars are listed, the
 * order and limit of the day list, and an empty result when no server answers.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorsaLia.Services;
using Xunit;

namespace NorsaLia.Tests
{
    public class OnlineStoreTests
    {
        /// <summary>
        /// The trailing slash makes any relative request path resolve under the URL's last segment
        /// instead of replacing it.
        /// </summary>
        static OnlineStore Store(string url) => new OnlineStore { HttpClient = new HttpClient { BaseAddress = new Uri(url + "/") } };

        [Fact]
        public async Task ListsTheOnlineCalendarsOfTypesThreeAndFourWithTheirLanguage()
        {
            var calendars = (await Store(CalendarServer.Url).GetCalendarsAsync()).ToList();

            // Only these four ids come back, in this order.
            Assert.Equal(new[] { 1, 2, 3, 6 }, calendars.Select(c => c.id));
            Assert.Equal("English", calendars[0].lang.name);
            Assert.True(calendars[1].lang.isRTF);
        }

        [Fact]
        public async Task GivesACalendarsDaysNewestFirstUpToTheLimit()
        {
            var days = (await Store(CalendarServer.Url).GetCalendarDaysAsync(1, 5)).ToList();

            // A limit of 5 gives five dates counting down from today+80 to today+76.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => CalendarServer.Today.AddDays(80 - i).ToString("yyyy-MM-dd")), days.Select(d => d.date));
            Assert.All(days, d => Assert.Equal(1, d.product_id));
            Assert.StartsWith("Psalm", days[0].reference);
        }

        [Fact]
        public async Task GivesNoDaysWhenTheServerIsDown()
        {
            // An unreachable server yields an empty sequence, not an exception.
            Assert.Empty(await Store("http://127.0.0.1:9/api").GetCalendarDaysAsync(1, 5));
        }
    }
}
