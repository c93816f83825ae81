/*
 * Holds the service addresses, query templates and storage keys shared across the app, all static
 * readonly and set once when the type initializes.
 */
namespace NorsaLia.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// When this environment variable is set, its value replaces the built-in API base address.
        /// </summary>
        public static readonly string ApiUrl = System.Environment.GetEnvironmentVariable("NORSALIA_API_URL") ?? "https://api.calendar-publisher.example/api";
        public static readonly string ApiImageUrl = "https://files.calendar-publisher.example/uploads";
        public static readonly string ApiCalendarOnlineUrl = "https://calendar-publisher.example/calendar";
        /// <summary>
        /// Ends with a query parameter, so a search term is appended directly.
        /// </summary>
        public static readonly string ApiCalendarStoreUrl = "https://store.calendar-publisher.example/eng/catalogsearch/result/?q=";
        public static readonly string ApiGDPRUrl = "https://store.calendar-publisher.example/eng/privacy-policy-cookie-restriction-mode";

        public static readonly int UpdateAfterDays = 5;

        /// <summary>
        /// Doubled braces emit literal JSON braces: slot 0 is the product id and slot 1 the row
        /// limit, so formatting with 7 and 30 requests that product's 30 newest days by date.
        /// </summary>
        public static readonly string Url_GetCalendarDays_P = "CalendarDays?filter={{\"where\":{{\"product_id\":{0}}}, \"order\":\"date DESC\", \"limit\":{1}}}";
        /// <summary>
        /// Slots 0 and 1 are two product type ids; the filter keeps online products of either type
        /// and includes each one's language.
        /// </summary>
        public static readonly string Url_GetCalendars_P = "Products?filter={{\"include\":[\"lang\"], \"where\":{{\"and\":[{{\"or\":[{{\"productTyp_id\":{0}}},{{\"productTyp_id\":{1}}}]}},{{\"isOnline\":\"true\"}}]}}}}";

        public static readonly string Sett_CalendarListShowOnlyMy = "Sett_CalendarListShowOnlyMy";
        public static readonly string Sett_LastCalendarId = "Sett_LastCalendarId";
        public static readonly string Sett_NotificStatus = "NotificStatus";//Settings only
        public static readonly string Sett_NotificTime = "NotificTime";//Settings only
        public static readonly string Msg_OnResume = "Msg_OnResume";//Messages
    }
}
