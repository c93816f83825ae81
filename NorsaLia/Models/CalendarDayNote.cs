/*
 * Stores a user note in SQLite, keyed by the same product_id and date string as CalendarDay; Date
 * formats the parsed date for display.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace NorsaLia.Models
{
    public class CalendarDayNote
    {
        [PrimaryKey, AutoIncrement] public int id { get; set; }
        [Indexed] public int product_id { get; set; }
        [Indexed] public string date { get; set; }
        public string text { get; set; }
        public string category { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime createdAt { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime updatedAt { get; set; }

        public string Date
        {
            get
            {
                // Uses the current culture's short date pattern, so the order of day and month
                // follows the device settings.
                return GetDate.ToShortDateString();
            }
        }

        public DateTime GetDate
        {
            get
            {
                // Same fixed-position parse as CalendarDay.GetDate; throws when date is null,
                // shorter than ten characters or not numeric at those positions.
                int year = int.Parse(date.Substring(0, 4));
                int month = int.Parse(date.Substring(5, 2));
                int day = int.Parse(date.Substring(8, 2));
                return new DateTime(year, month, day);
            }
        }
    }
}
