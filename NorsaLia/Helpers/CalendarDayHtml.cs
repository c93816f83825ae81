/*
 * Renders one calendar day as a standalone HTML page for a web view. getHtmlData cleans the day's
 * body text, reads four font sizes from the application resources, and picks alignment and
 * direction styles from the language's isRTF flag. For codes starting with ar or fa it passes
 * every field through one of the two digit helpers, then fills a fixed page template.
 */
using NorsaLia.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorsaLia.Helpers
{
    public static class CalendarDayHtml
    {
        /// <summary>
        /// Fills template slots 0 to 16 in order: doctype, font rule, then style, size and content
        /// for scripture, reference, title, text and daily reading, with reference and daily
        /// reading sharing the info size. sheet.text must be non-null because Replace is called on
        /// it directly; other null fields render as empty divs.
        /// </summary>
        public static string getHtmlData(CalendarDay sheet, Language language)
        {
            String reference = sheet.reference;
            String title = sheet.title;
            String scripture = sheet.scripture;
            String text = sheet.text;
            String daily_reading = sheet.daily_reading;
            // Only these exact spellings are matched: stripping them lets paragraphs inherit the
            // text div's alignment, and removing empty non-breaking-space paragraphs avoids blank
            // gaps.
            text = text.Replace("<p style=\"text-align:center\">", "<p>");
            text = text.Replace("<p style=\"text-align: justify;\">", "<p>");
            text = text.Replace("<p>&nbsp;</p>", string.Empty);

            // Each resource must hold a boxed double; the lookup or unboxing cast throws if a key
            // is missing or holds another type, such as a boxed int.
            double FontSizeText = (double)Application.Current.Resources["GlobalFontSizeText"];
            double FontSizeScripture = (double)Application.Current.Resources["GlobalFontSizeScripture"];
            double FontSizeInfo = (double)Application.Current.Resources["GlobalFontSizeInfo"];
            double FontSizeTitle = (double)Application.Current.Resources["GlobalFontSizeTitle"];

            //change and override some styles for arabic, persian, etc.
            string scriptureStyle;
            string referenceStyle;
            string titleStyle;
            string textStyle;
            string dailyReadingStyle;
            string doctype;

            String fontfamily = "body {font-family: sans-serif;}";

            // Invariant comparison keeps the language-code prefix checks independent of the
            // device's current culture.
            StringComparison compare = StringComparison.InvariantCulture;
            if (language.isRTF)
            {
                scriptureStyle = "text-align:right;direction:rtl;";
                referenceStyle = "text-align:left;direction:rtl;";
                titleStyle = "text-align:right;direction:rtl;";
                textStyle = "text-align:justify;text-justify:inter-word;direction:rtl;";
                dailyReadingStyle = "text-align:center;direction:rtl;";
                doctype = "<!DOCTYPE html lang=\"fa\" dir=\"rtl\">";

                // Only RTL codes starting with ar or fa get converted digits; other RTL codes keep
                // ASCII digits, and a null field becomes an empty string here.
                if (language.code.StartsWith("ar", compare))
                {
                    reference = replaceArabicNumbers(reference);
                    title = replaceArabicNumbers(title);
                    scripture = replaceArabicNumbers(scripture);
                    text = replaceArabicNumbers(text);
                    daily_reading = replaceArabicNumbers(daily_reading);
                }
                else if (language.code.StartsWith("fa", compare))
                {
                    reference = replacePersianNumbers(reference);
                    title = replacePersianNumbers(title);
                    scripture = replacePersianNumbers(scripture);
                    text = replacePersianNumbers(text);
                    daily_reading = replacePersianNumbers(daily_reading);
                }
            }
            else
            {
                scriptureStyle = "text-align:justify;text-justify:inter-word;";
                referenceStyle = "text-align:right;";
                titleStyle = "text-align:left;";
                textStyle = "text-align:justify;text-justify:inter-word;";
                dailyReadingStyle = "text-align:center;";

                doctype = "<!DOCTYPE html lang=\"" + language.code + "\">";

                if (language.code.StartsWith("te", compare))
                {
                    // Codes starting with te swap the default font rule for a font loaded from a
                    // relative file name.
                    fontfamily = "@font-face {font-family: Mallanna; src: url(\"mallanna.ttf\");} body {font-family: Mallanna;}";
                }
            }

            // Doubled braces emit literal CSS braces.
            return String.Format(@"{0}
                    <head>
                    <style>*{{-webkit-user-select: none; -webkit-hyphens: auto; hyphens: auto;}}{1}</style>
                    </head>
                    <body>
                    <div style=""{2}font-size:{3}px;color:#a72024;margin-right:0.3em;margin-left:0.3em;"">{4}</div>
                    <div style=""{5}font-size:{6}px;margin-right:0.3em;margin-left:0.3em;"">{7}</div>
                    <div style=""{8}font-size:{9}px;font-weight:bold;margin-right:0.3em;margin-left:0.3em;padding-top:0.3em;"">{10}</div>
                    <div style=""{11}margin-bottom:0.8em;margin-right:0.3em;margin-left:0.3em;font-size:{12}px;"">{13}</div>
                    <div style=""{14}font-size:{15}px;margin-right:0.3em;margin-left:0.3em;margin-bottom:0.8em"">{16}</div>
                    </body>
                    </html>", doctype, fontfamily, scriptureStyle, FontSizeScripture, scripture, referenceStyle, FontSizeInfo, reference, titleStyle, FontSizeTitle, title,
                             textStyle, FontSizeText, text, dailyReadingStyle, FontSizeInfo, daily_reading);
        }

        /// <summary>
        /// Replaces each ASCII digit with the digit shown, one Replace per digit; the inserted
        /// characters are not ASCII digits, so later passes never touch them again. Null returns an
        /// empty string.
        /// </summary>
        public static string replaceArabicNumbers(string text)
        {
            if (text == null)
                return string.Empty;
            text = text.Replace("0", "٠");
            text = text.Replace("1", "١");
            text = text.Replace("2", "٢");
            text = text.Replace("3", "٣");
            text = text.Replace("4", "٤");
            text = text.Replace("5", "٥");
            text = text.Replace("6", "٦");
            text = text.Replace("7", "٧");
            text = text.Replace("8", "٨");
            text = text.Replace("9", "٩");
            return text;
        }

        /// <summary>
        /// Same per-digit replacement as replaceArabicNumbers, except that 4, 5 and 6 map to
        /// different digit forms; the other seven use the same characters.
        /// </summary>
        public static string replacePersianNumbers(string text)
        {
            if (text == null)
                return string.Empty;
            text = text.Replace("0", "٠");
            text = text.Replace("1", "١");
            text = text.Replace("2", "٢");
            text = text.Replace("3", "٣");
            text = text.Replace("4", "۴");
            text = text.Replace("5", "۵");
            text = text.Replace("6", "۶");
            text = text.Replace("7", "٧");
            text = text.Replace("8", "٨");
            text = text.Replace("9", "٩");
            return text;
        }
    }
}
