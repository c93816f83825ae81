/*
 * Describes a calendar language stored in SQLite. CalendarDayHtml reads isRTF for page direction
 * and the code prefix for digit forms and fonts.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace NorsaLia.Models
{
    public class Language
    {
        [PrimaryKey, AutoIncrement] public int id { get; set; }

        public string code { get; set; }
        public string name { get; set; }

        public int name_trans_id { get; set; }
        public bool isRTF { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime createdAt { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime updatedAt { get; set; }
    }
}
