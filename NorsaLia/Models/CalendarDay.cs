/*
 * Represents one calendar day both as a SQLite row and in the JSON shape from the online store;
 * the note is attached in memory only.
 */
using SQLite;
using Newtonsoft.Json;
using System;

namespace NorsaLia.Models
{
    public class CalendarDay
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [Indexed] public int product_id { get; set; }
        [Indexed] public string date { get; set; }
        public string scripture { get; set; }
        /// <summary>
        /// Maps the JSON key ref to this property.
        /// </summary>
        [JsonProperty("ref")] public string reference { get; set; }
        public string title { get; set; }
        public string text { get; set; }
        public string daily_reading { get; set; }

        /// <summary>
        /// With nulls ignored, a JSON null leaves the default DateTime instead of failing
        /// deserialization.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime createdAt { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime updatedAt { get; set; }

        [Ignore, JsonIgnore] public CalendarDayNote note { get; set; }

        public DateTime GetDate
        {
            get
            {
                // Reads fixed positions: year at 0–3, month at 5–6 and day at 8–9, as in
                // yyyy-MM-dd. Anything after is ignored, and a shorter or non-numeric string
                // throws.
                int year = int.Parse(date.Substring(0, 4));
                int month = int.Parse(date.Substring(5, 2));
                int day = int.Parse(date.Substring(8, 2));
                return new DateTime(year, month, day);
            }
        }
    }
}
