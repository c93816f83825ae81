// Stand-in for the publisher's calendar server: answers GET /api/Products and /api/CalendarDays
// from a JSON data file (Products, Languages, CalendarDays), applying LoopBack's `filter`
// (where with and/or, include, order, limit). Usage: CalendarApi PORT DATAFILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalendarApi
{
    public static class Program
    {
        /// <summary>
        /// What `include` may name: the relation, the collection it reads and the key that links it.
        /// </summary>
        static readonly Dictionary<string, (string collection, string key)> Relations = new Dictionary<string, (string, string)>
        {
            ["lang"] = ("Languages", "lang_id"),
        };

        public static void Main(string[] args)
        {
            var data = JsonNode.Parse(File.ReadAllText(args[1])).AsObject();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("CalendarApi listening on http://127.0.0.1:" + args[0] + "/api");
            while (true)
            {
                var context = listener.GetContext();
                var (status, body) = Answer(data, context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.QueryString["filter"]);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public static (int status, string body) Answer(JsonObject data, string method, string path, string filterText)
        {
            var collection = path.StartsWith("/api/") ? path.Substring(5) : null;
            if (method != "GET" || (collection != "Products" && collection != "CalendarDays"))
                return (404, "{\"error\":\"not found\"}");

            JsonObject filter;
            try
            {
                filter = string.IsNullOrEmpty(filterText) ? new JsonObject() : JsonNode.Parse(filterText).AsObject();
            }
            catch (JsonException)
            {
                return (404, "{\"error\":\"bad filter\"}");
            }

            IEnumerable<JsonObject> rows = data[collection].AsArray().Select(r => r.AsObject());
            if (filter["where"] is JsonObject where)
                rows = rows.Where(r => Matches(r, where));
            if (filter["order"] is JsonNode order)
            {
                // The order is read as one string naming one field, with ASC or DESC after it;
                // LoopBack also accepts a list of such strings, which GetValue<string> does not
                // read.
                var parts = order.GetValue<string>().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var comparer = Comparer<JsonNode>.Create(Compare);
                rows = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderByDescending(r => r[parts[0]], comparer)
                    : rows.OrderBy(r => r[parts[0]], comparer);
            }
            // Unlike in LoopBack, skip, offset and fields are not read, so the rows start at the
            // first match and keep every field.
            if (filter["limit"] is JsonNode limit)
                rows = rows.Take(limit.GetValue<int>());

            var result = new JsonArray();
            foreach (var row in rows)
            {
                var copy = row.DeepClone().AsObject();
                foreach (var include in (filter["include"] as JsonArray ?? new JsonArray()).Select(i => i.GetValue<string>()))
                {
                    // Only a name listed in Relations is included, and any other name is skipped;
                    // LoopBack answers an error for a relation the model does not define.
                    if (!Relations.TryGetValue(include, out var relation))
                        continue;
                    var related = data[relation.collection].AsArray().FirstOrDefault(r => Equal(r["id"], row[relation.key]));
                    copy[include] = related?.DeepClone();
                }
                result.Add(copy);
            }
            return (200, result.ToJsonString());
        }

        /// <summary>
        /// `and` and `or` take lists of conditions; any other key is a field that must equal the
        /// value.
        /// </summary>
        static bool Matches(JsonObject row, JsonObject where)
        {
            // Any key other than and or or is an equality test. LoopBack's operator objects such
            // as gt, lt, inq and like are not applied here: the field is compared with the whole
            // object as JSON text, so no plain field value equals it.
            foreach (var condition in where)
            {
                if (condition.Key == "and")
                {
                    if (!condition.Value.AsArray().All(c => Matches(row, c.AsObject())))
                        return false;
                }
                else if (condition.Key == "or")
                {
                    if (!condition.Value.AsArray().Any(c => Matches(row, c.AsObject())))
                        return false;
                }
                else if (!Equal(row[condition.Key], condition.Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A string "true" or "false" matches that boolean, as LoopBack coerces it.
        /// </summary>
        static bool Equal(JsonNode field, JsonNode value)
        {
            if (field == null || value == null)
                return field == null && value == null;
            if (field.GetValueKind() is JsonValueKind.True or JsonValueKind.False && value.GetValueKind() == JsonValueKind.String)
                return field.GetValue<bool>().ToString().Equals(value.GetValue<string>(), StringComparison.OrdinalIgnoreCase);
            return Compare(field, value) == 0;
        }

        static int Compare(JsonNode a, JsonNode b)
        {
            if (a == null || b == null)
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            if (a.GetValueKind() == JsonValueKind.Number && b.GetValueKind() == JsonValueKind.Number)
                return a.GetValue<decimal>().CompareTo(b.GetValue<decimal>());
            return string.CompareOrdinal(a.ToJsonString(), b.ToJsonString());
        }
    }
}
