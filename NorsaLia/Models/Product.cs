/*
 * Describes a calendar product as received from the store and cached in SQLite. It links to its
 * Language and adds local fields for install state and last update time.
 */
using NorsaLia.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using ForeignKeyAttribute = SQLiteNetExtensions.Attributes.ForeignKeyAttribute;
using System;
using Xamarin.Forms;

namespace NorsaLia.Models
{
    public class Product
    {
        [PrimaryKey, AutoIncrement] public int id { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int item_number { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string isbn { get; set; }

        public int productTyp_id { get; set; }
        /// <summary>
        /// lang_id is the stored key; lang is loaded and cascaded only through SQLiteNetExtensions'
        /// relationship operations, and plain SQLite-net does not store it as a column.
        /// </summary>
        [ForeignKey(typeof(Language))] public int lang_id { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public Language lang { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public string title_en { get; set; }
        public string shortDesc { get; set; }
        public string longDesc { get; set; }
        public string searchInfo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int author_id { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int topic_id { get; set; }
        public string coverUrl { get; set; }
        public string sourceLink { get; set; }
        public string copyrightInfo { get; set; }
        public string published { get; set; }

        public bool isOnline { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime createdAt { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime updatedAt { get; set; }


        /// <summary>
        /// Joins the image base address and coverUrl with a slash; a null coverUrl yields the base
        /// address with a trailing slash.
        /// </summary>
        [JsonIgnore] public string ImageCoverUrl { get { return Constants.ApiImageUrl + "/" + coverUrl; } }


        /// <summary>
        /// Excluded from JSON but still a SQLite column, so its value lives only on the device.
        /// </summary>
        [JsonIgnore] public bool IsInstalled { get; set; }
        /// <summary>
        /// Has no JsonIgnore, so unlike IsInstalled it takes part in JSON serialization as well as
        /// storage.
        /// </summary>
        public DateTime LastLocalCalendarUpdate { get; set; }
    }
}
