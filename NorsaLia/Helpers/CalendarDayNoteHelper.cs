/*
 * Builds a short plain-text summary of a day: its title with HTML removed, a line break, then the
 * body as plain text, cut to 60 text elements plus an ellipsis when longer.
 */
using System;
using System.Globalization;
using System.Text;
using NorsaLia.Models;

namespace NorsaLia.Helpers
{
    public static class CalendarDayNoteHelper
    {
        public static string GetNoteText(CalendarDay calendarDay)
        {
            var builder = new StringBuilder();
            builder.Append(HtmlTextHelper.GetTextFromHtml(calendarDay.title));

            builder.Append(Environment.NewLine);

            // Counting text elements rather than chars keeps a surrogate pair or combining
            // sequence whole at the cut; 61 elements yield the first 60 followed by three dots.
            var stringInfo = new StringInfo(HtmlTextHelper.GetTextFromHtml(calendarDay.text));
            if (stringInfo.LengthInTextElements > 60)
            {
                var extract = stringInfo.SubstringByTextElements(0, 60);
                builder.Append(extract);
                builder.Append("...");
            }
            else
            {
                builder.Append(stringInfo.String);
            }

            return builder.ToString();
        }
    }
}
