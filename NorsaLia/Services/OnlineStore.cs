/*
 * Fetches calendar data from a JSON web API through one HttpClient set up with gzip decompression,
 * a 300-second timeout and a base address built from Constants.ApiUrl. Each fetch method fills a
 * relative URL template, streams the response body straight into the JSON deserializer without
 * first reading it into a string, and returns an empty list if any step throws.
 */
using NorsaLia.Helpers;
using NorsaLia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace NorsaLia.Services
{
    public class OnlineStore : IOnlineStore
    {
        /// <summary>
        /// Public and settable, so a replacement client would not carry the settings applied in the
        /// constructor.
        /// </summary>
        public HttpClient HttpClient { get; set; }

        private JsonSerializer jsonSerializer;

        public OnlineStore()
        {
            HttpClient = new HttpClient(new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip
            });

            this.jsonSerializer = new JsonSerializer();

            // This must run after the client exists, and the decompression handler can only be
            // supplied when the client is built.
            this.UpdateHttpClientSettings();
        }

        private void UpdateHttpClientSettings()
        {
            this.HttpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            this.HttpClient.Timeout = TimeSpan.FromSeconds(300);

            // The trailing slash makes relative template URLs resolve beneath the API path instead
            // of replacing its last segment.
            this.HttpClient.BaseAddress = new Uri($"{Constants.ApiUrl}/");
        }

        public async Task<IEnumerable<CalendarDay>> GetCalendarDaysAsync(int product_id, int limit)
        {
            try
            {
                var calendarDaysResponse = await this.HttpClient.GetAsync(String.Format(Constants.Url_GetCalendarDays_P, product_id, limit));

                using (Stream stream = await calendarDaysResponse.Content.ReadAsStreamAsync())
                using (var streamReader = new StreamReader(stream))
                using (var jsonTextReader = new JsonTextReader(streamReader))
                {
                    return this.jsonSerializer.Deserialize<IEnumerable<CalendarDay>>(jsonTextReader);
                }
            }
            catch (Exception)
            {
                // Network errors, timeouts and malformed JSON all end here, so callers see an
                // empty list.
                return new List<CalendarDay>();
            }
        }

        public async Task<IEnumerable<Product>> GetCalendarsAsync()
        {
            try
            {
                // These fixed ids fill the template's two placeholders in this order.
                int calendar_type_id = 3;
                int list_type_id = 4;

                var calendarsResponse = await this.HttpClient.GetAsync(String.Format(Constants.Url_GetCalendars_P, calendar_type_id, list_type_id));

                using (Stream stream = await calendarsResponse.Content.ReadAsStreamAsync())
                using (var streamReader = new StreamReader(stream))
                using (var jsonTextReader = new JsonTextReader(streamReader))
                {
                    return this.jsonSerializer.Deserialize<IEnumerable<Product>>(jsonTextReader);
                }
            }
            catch (Exception)
            {
                return new List<Product>();
            }
        }
    }
}
