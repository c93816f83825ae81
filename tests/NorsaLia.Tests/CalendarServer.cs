/*
 * Starts the calendar API once per test run, on the first read of Url. It picks a free loopback
 * port, writes the test data as JSON to a temporary file, and launches CalendarApi.dll under
 * dotnet with the port and the file. It then polls the Products endpoint until it answers, and
 * every later caller gets the same base address. The data is built from today's date at start-up,
 * and the tests rebuild their expected titles with the same Title formula.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

namespace NorsaLia.Tests
{
    /// <summary>
    /// The calendar server (stubs/CalendarApi) on a free port, with data written here around today:
    /// an English calendar (1) with 121 days, an Arabic one (2) with a week, an online-only one (3)
    /// without days, one offline (4), one of another type (5), and one (6) in a language without a
    /// voice.
    /// </summary>
    public static class CalendarServer
    {
        /// <summary>
        /// Lazy's default mode runs Start only once, even when several threads ask for Url at the
        /// same time.
        /// </summary>
        static readonly Lazy<string> url = new Lazy<string>(Start);

        public static string Url => url.Value;

        public static DateTime Today => DateTime.Today;

        /// <summary>
        /// The title of the English calendar's day.
        /// </summary>
        public static string EnglishTitle(DateTime date) => Title("hope", date);

        static string Title(string word, DateTime date) => $"Day of {word} {date:yyyy-MM-dd}";

        static string Start()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once so that
            // the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "calendars.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(Data()));
            var server = Process.Start(new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "CalendarApi.dll")} {port} {file}") { RedirectStandardOutput = true });
            // Without this, the server would outlive the test process.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();

            var api = $"http://127.0.0.1:{port}/api";
            using (var http = new HttpClient())
            {
                // This makes up to 200 attempts 100 ms apart, about 20 seconds, before giving up.
                // Wait wraps a refused connection in an AggregateException, so only that type is
                // caught.
                for (int i = 0; i < 200; i++)
                {
                    try
                    {
                        http.GetStringAsync(api + "/Products").Wait();
                        return api;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            throw new TimeoutException("The calendar server did not start.");
        }

        static object Day(int productId, DateTime date, string word) => new
        {
            product_id = productId,
            date = date.ToString("yyyy-MM-dd"),
            scripture = $"Let {word} guide you.",
            @ref = $"Psalm {date.Day}:{date.Month}",
            title = Title(word, date),
            text = $"<p>Text of {word} for {date:yyyy-MM-dd}.</p><blockquote><p>Second paragraph.</p></blockquote>",
            daily_reading = $"Reading {date.Day}",
        };

        static object Data()
        {
            // Offsets -40 to 80 inclusive give 121 days, the same bounds the date picker shows.
            var english = Enumerable.Range(-40, 121).Select(i => Day(1, Today.AddDays(i), "hope"));
            var arabic = Enumerable.Range(-3, 7).Select(i => new
            {
                product_id = 2,
                date = Today.AddDays(i).ToString("yyyy-MM-dd"),
                scripture = "مزمور 23",
                @ref = "مزمور 23:1",
                title = "يوم النور",
                text = $"<p>اليوم {Today.AddDays(i).Day} من الشهر.</p>",
                daily_reading = "القراءة 1",
            });
            var noVoice = Enumerable.Range(-1, 3).Select(i => Day(6, Today.AddDays(i), "zed"));
            // Ids follow the concatenated order: English days are 1 to 121, Arabic days 122 to
            // 128, and Zed Days 129 to 131.
            var days = english.Concat(arabic).Concat(noVoice).Select((d, i) => new { id = i + 1, d }).Select(x => Merge(x.id, x.d));
            return new
            {
                Languages = new object[]
                {
                    new { id = 1, code = "en-GB", name = "English", isRTF = false },
                    new { id = 2, code = "ar", name = "Arabic", isRTF = true },
                    new { id = 3, code = "zz", name = "Zedish", isRTF = false },
                },
                Products = new object[]
                {
                    new { id = 1, item_number = 1001, productTyp_id = 3, lang_id = 1, title = "Morning Light", title_en = "Morning Light", isOnline = true },
                    new { id = 2, item_number = (int?)null, productTyp_id = 4, lang_id = 2, title = "كلمة اليوم", title_en = "Word for Today", isOnline = true },
                    new { id = 3, item_number = 1003, productTyp_id = 3, lang_id = 1, title = "Online Only", title_en = "Online Only", isOnline = true },
                    new { id = 4, item_number = 1004, productTyp_id = 3, lang_id = 1, title = "Withdrawn", title_en = "Withdrawn", isOnline = false },
                    new { id = 5, item_number = 1005, productTyp_id = 1, lang_id = 1, title = "A Book", title_en = "A Book", isOnline = true },
                    new { id = 6, item_number = 1006, productTyp_id = 3, lang_id = 3, title = "Zed Days", title_en = "Zed Days", isOnline = true },
                },
                CalendarDays = days.ToArray(),
            };
        }

        static Newtonsoft.Json.Linq.JObject Merge(int id, object day)
        {
            var json = Newtonsoft.Json.Linq.JObject.FromObject(day);
            // AddFirst puts the id ahead of the day's own fields in each record.
            json.AddFirst(new Newtonsoft.Json.Linq.JProperty("id", id));
            return json;
        }
    }
}
