/*
 * Turns calendar-day HTML into plain text in two ways. ConvertCalendarDayToText joins the
 * non-empty fields, each cleaned by the regex-based GetTextFromHtml. GetTextFromSheetHtmlAsync
 * instead parses scripture, reference and text as one document with AngleSharp and collects the
 * text of its outermost block elements.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AngleSharp;
using NorsaLia.Models;

namespace NorsaLia.Helpers
{
    public static class HtmlTextHelper
    {
        /// <summary>
        /// Output order is scripture, reference, title, text, daily reading; each separator is
        /// added only with its own part, so a day without scripture starts with a space before the
        /// reference.
        /// </summary>
        public static string ConvertCalendarDayToText(CalendarDay calendarDay)
        {
            var builder = new StringBuilder();

            if (!string.IsNullOrEmpty(calendarDay.scripture))
            {
                builder.Append(GetTextFromHtml(calendarDay.scripture));
            }

            if (!string.IsNullOrEmpty(calendarDay.reference))
            {
                builder.Append(" ");
                builder.Append(GetTextFromHtml(calendarDay.reference));
            }

            if (!string.IsNullOrEmpty(calendarDay.title))
            {
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);
                builder.Append(GetTextFromHtml(calendarDay.title));
            }

            if (!string.IsNullOrEmpty(calendarDay.text))
            {
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);
                builder.Append(GetTextFromHtml(calendarDay.text));
            }

            if (!string.IsNullOrEmpty(calendarDay.daily_reading))
            {
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);
                builder.Append(GetTextFromHtml(calendarDay.daily_reading));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Entities are decoded first, so escaped markup such as &amp;lt;b&amp;gt; becomes a real
        /// tag and is stripped with the rest.
        /// </summary>
        public static string GetTextFromHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return string.Empty;

            // Matches br or BR with an optional space and slash, as in <br>, <br/> and <br />; a
            // mixed case such as Br falls to the general tag rule and leaves no line break.
            var rgxBR = new Regex("<(br|BR)\\s{0,1}\\/{0,1}>", RegexOptions.Multiline);
            // Removes any tag, including an unclosed one that runs to the end of a line.
            var rgx = new Regex("<[^>]*(>|$)", RegexOptions.Multiline);
            // Drops runs of non-word characters or line breaks between a closing bracket and the
            // next tag, so </p> newline <p> becomes </p><p> and adjacent blocks join with no gap.
            var rgxWS = new Regex("(>|$)(\\W|\\n|\\r)+<", RegexOptions.Multiline);

            var plainText = html;

            plainText = WebUtility.HtmlDecode(plainText);

            plainText = rgxWS.Replace(plainText, "><");
            // Breaks are converted before general tag removal; in the reverse order they would
            // vanish without leaving a newline.
            plainText = rgxBR.Replace(plainText, Environment.NewLine);
            plainText = rgx.Replace(plainText, string.Empty);

            return plainText.Trim();
        }

        /// <summary>
        /// The reference is inserted untrimmed. The daily reading is appended as-is, without HTML
        /// stripping, only when addDailyReading is set and it is non-empty.
        /// </summary>
        public static async Task<string> GetTextFromSheetHtmlAsync(CalendarDay calendarDay, bool addDailyReading)
        {
            var context = BrowsingContext.New(Configuration.Default);
            var wholeText = "<p>" + calendarDay.scripture?.Trim() + "</p><p>" 
                + calendarDay.reference + "</p><p>" + calendarDay.text?.Trim() + "</p>";
            var document = await context.OpenAsync(req => req.Content(wholeText));


            var builder = new System.Text.StringBuilder();

            // A block inside another one is already in the outer block's text.
            var results = document.All.Where(p => (p.LocalName.Equals("div") || p.LocalName.Equals("p")
                 || p.LocalName.Equals("ul") || p.LocalName.Equals("ol") || p.LocalName.Equals("blockquote"))
                 && p.ParentElement.Closest("div, p, ul, ol, blockquote") == null);
            foreach (var result in results)
            {
                // Skips blocks whose text is empty or a single non-breaking space; each kept block
                // is wrapped in newlines, so consecutive blocks are separated by a blank line.
                if (!string.IsNullOrEmpty(result.TextContent) && !result.TextContent.Equals("\u00A0"))
                {
                    builder.Append(Environment.NewLine);
                    builder.Append(result.TextContent);
                    builder.Append(Environment.NewLine);
                }
            }

            if (addDailyReading && !string.IsNullOrEmpty(calendarDay.daily_reading))
            {
                builder.Append(calendarDay.daily_reading);
            }

            return builder.ToString();
        }
    }
}
