/*
 * Renders one calendar day as a vertical stack of labels inside the XAML-defined StackContent. Two
 * bindable properties, the day and its product, each rebuild the whole stack when changed, so the
 * stack is cleared and refilled in a fixed order: scripture, reference and title, then one label
 * per top-level HTML block of the day text, then an optional daily-reading block framed by two
 * lines. Scripture and body text pass through SetLanguageSpecifics, which for right-to-left
 * languages wraps the markup in an rtl div and, for codes starting with "ar" or "fa", swaps ASCII
 * digits for native digits while leaving numeric character references intact. Body labels are
 * built differently on Android and elsewhere.
 */
using AngleSharp;
using AngleSharp.Html.Parser;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorsaLia.Views
{
    /// <summary>
    /// This CalendarDayView will display the information for the single day of the calendar
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarDayView : ContentView
    {
        /// <summary>
        /// The default is a single CalendarDay object created once with the property and shared by
        /// every view that never gets a value, and assigning it as a default does not fire the
        /// changed callback, so no content is built until a value is actually set.
        /// </summary>
        public static readonly BindableProperty CalendarDayProperty =
            BindableProperty.Create(nameof(CalendarDay), typeof(Models.CalendarDay), typeof(CalendarDayView), new Models.CalendarDay(), BindingMode.TwoWay, propertyChanged: CalendarDayPropertyChanged);
        /// <summary>
        /// Setting this rebuilds the stack immediately; binding both this and Calendar runs the
        /// rebuild twice, and the clear step keeps the second pass from duplicating the first.
        /// </summary>
        public Models.CalendarDay CalendarDay
        {
            get => (Models.CalendarDay)GetValue(CalendarDayProperty);
            set => SetValue(CalendarDayProperty, value);
        }

        /// <summary>
        /// Runs on every change, whatever the old value was, because the header, body and info
        /// blocks all read from both properties.
        /// </summary>
        private static void CalendarDayPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var calendarDayView = (CalendarDayView)bindable;
            calendarDayView.SetCalendarDayContent();
        }

        public static readonly BindableProperty CalendarProperty =
            BindableProperty.Create(nameof(Calendar), typeof(Models.Product), typeof(CalendarDayView), new Models.Product(), BindingMode.TwoWay, propertyChanged: CalendarPropertyChanged);
        public Models.Product Calendar
        {
            get => (Models.Product)GetValue(CalendarProperty);
            set => SetValue(CalendarProperty, value);
        }

        /// <summary>
        /// Mirrors the day callback: a new product can change text direction and digit style, so
        /// every label has to be regenerated.
        /// </summary>
        private static void CalendarPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var calendarDayView = (CalendarDayView)bindable;
            calendarDayView.SetCalendarDayContent();
        }

        /// <summary>
        /// InitializeComponent creates StackContent from the XAML; every Add method writes into it,
        /// so it must exist before either property triggers a rebuild.
        /// </summary>
        public CalendarDayView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns with the stack untouched while either input is null, so the view keeps showing
        /// whatever it last built until both values are present.
        /// </summary>
        private void SetCalendarDayContent()
        {
            // Exit early if no calendar or day data
            if (CalendarDay == null || Calendar == null)
                return;

            // Set flow direction
            if (Calendar.lang != null && Calendar.lang.isRTF == true)
            {
                // Set on the container so the labels, which all use MatchParent, inherit the
                // direction instead of each deciding it.
                StackContent.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                StackContent.FlowDirection = FlowDirection.LeftToRight;
            }

            // Clear all content
            if (StackContent.Children.Any())
            {
                // Without clearing, each property change would append a second full copy of the
                // day below the first.
                StackContent.Children.Clear();
            }
            // The order of these three calls is the on-screen order, since each one only appends
            // to StackContent.
            AddCalendarDayHeaderBlocks();
            AddCalendarDayTextBlocks(CalendarDay.text, Calendar);
            AddCalendarDayInfoBlocks();
        }

        private void AddCalendarDayHeaderBlocks()
        {
            // A scripture containing a closing paragraph tag gets a -15 bottom margin, pulling the
            // reference label 15 units closer; plain scripture gets 0.
            var marginAdjust = CalendarDay.scripture.Contains("</p>") ? -15 : 0;
            var scriptureLabel = new Label
            {
                FontSize = (double)Application.Current.Resources["GlobalFontSizeScripture"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = SetLanguageSpecifics(CalendarDay.scripture, Calendar),
                FlowDirection = FlowDirection.MatchParent,
                Margin = new Thickness(0, 0, 0, marginAdjust),
                HorizontalTextAlignment = TextAlignment.Start,
                TextType = TextType.Html,
                LineHeight = 1.15d
            };
            // The first color applies in the light theme and the second in the dark theme.
            scriptureLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#a72024"), Color.FromHex("#FF453A"));

            // The reference is plain text and right-aligned beneath the scripture, and unlike the
            // scripture it skips SetLanguageSpecifics, so its digits stay ASCII.
            var referenceLabel = new Label
            {
                FontSize = (double)Application.Current.Resources["GlobalFontSizeInfo"],
                Margin = new Thickness(0, 5, 0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = CalendarDay.reference,
                FlowDirection = FlowDirection.MatchParent,
                HorizontalTextAlignment = TextAlignment.End,
                TextType = TextType.Text,
                LineHeight = 1.15d
            };
            referenceLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            StackContent.Children.Add(scriptureLabel);
            StackContent.Children.Add(referenceLabel);

            // An empty or null title is replaced by a 10-unit spacer so the gap before the body
            // text stays roughly the same.
            if (!string.IsNullOrEmpty(CalendarDay.title))
            {
                // Same idea as the scripture margin: HTML titles with a paragraph end get -5
                // below, plain titles 15.
                var titleMarginAdjust = CalendarDay.title.Contains("</p>") ? -5 : 15;
                var titleLabel = new Label
                {
                    FontSize = (double)Application.Current.Resources["GlobalFontSizeTitle"],
                    Margin = new Thickness(0, 10, 0, titleMarginAdjust),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = CalendarDay.title,
                    FlowDirection = FlowDirection.MatchParent,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextType = TextType.Html,
                    LineHeight = 1.15d
                };
                titleLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

                StackContent.Children.Add(titleLabel);
            }
            else
            {
                StackContent.Children.Add(new ContentView { Margin = 10 });
            }
        }

        private void AddCalendarDayTextBlocks(string htmlText, Models.Product calendar)
        {
            // Wrapping plain text gives the selector below a paragraph to find, e.g. "Rest today"
            // becomes "<p>Rest today</p>" and yields one label. Text that already starts with a
            // tag is parsed as is, so a fragment such as "<b>x</b>" contains no block element and
            // adds no label.
            if (!htmlText.StartsWith("<", StringComparison.OrdinalIgnoreCase))
                htmlText = "<p>" + htmlText + "</p>";

            // Parsed synchronously, so the text blocks are added before the reading and a rebuild
            // that follows cannot append them after its own.
            var source = new HtmlParser().ParseDocument(htmlText);

            // source.All walks every element in document order, so the paragraph and list blocks
            // come out in the order they appear in the text. A block inside another one is part of
            // the outer block's label and is not added again.
            var content = source.All.Where(p => (p.LocalName.Equals("p") || p.LocalName.Equals("ul") || p.LocalName.Equals("ol") || p.LocalName.Equals("blockquote"))
                && p.ParentElement.Closest("p, ul, ol, blockquote") == null);
            // Each selected element becomes one label, so a day with three paragraphs and a list
            // produces four labels in reading order.
            foreach (var element in content)
            {
                // Skips blocks that would render as blank lines; a paragraph holding only a
                // non-breaking space serializes its inner HTML as "&nbsp;" and is dropped.
                if (!string.IsNullOrEmpty(element.InnerHtml) && element.InnerHtml.Equals("&nbsp;") == false)
                {
                    element.RemoveAttribute("style");   // Remove default white color
                    // OuterHtml is read after the attribute removal, so the label receives the tag
                    // itself without its inline style.
                    var itemText = SetLanguageSpecifics(element.OuterHtml, calendar);

                    // Android gets the HtmlLabel plugin control; other platforms use a standard
                    // Label in HTML mode, and the two helpers carry different spacing values tuned
                    // per control.
                    Label label = Device.RuntimePlatform == "Android" ? GetTextLabel_Droid(itemText) : GetTextLabel_iOS(itemText);
                    label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                    StackContent.Children.Add(label);
                }
            }
        }

        /// <summary>
        /// Adds nothing when daily_reading is null or empty; otherwise the label sits between two
        /// 2-unit lines whose background follows the theme.
        /// </summary>
        private void AddCalendarDayInfoBlocks()
        {
            if (!string.IsNullOrEmpty(CalendarDay.daily_reading))
            {
                var dailyReadingLabel = new Label
                {
                    FontSize = (double)Application.Current.Resources["GlobalFontSizeInfo"],
                    Margin = new Thickness(20, 5, 20, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = CalendarDay.daily_reading,
                    FlowDirection = FlowDirection.MatchParent,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextType = TextType.Html,
                    LineHeight = 1.15d
                };
                dailyReadingLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

                var line1 = new Xamarin.Forms.Shapes.Line
                {
                    HeightRequest = 2,
                };
                line1.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.Black, Color.White);

                var line2 = new Xamarin.Forms.Shapes.Line
                {
                    HeightRequest = 2,
                };
                line2.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.Black, Color.White);

                StackContent.Children.Add(line1);
                StackContent.Children.Add(dailyReadingLabel);
                StackContent.Children.Add(line2);
            }
        }

        /// <summary>
        /// Spacing comes from a 10-unit bottom padding with zero margin, so consecutive paragraphs
        /// are separated by that padding alone.
        /// </summary>
        private LabelHtml.Forms.Plugin.Abstractions.HtmlLabel GetTextLabel_Droid(string text)
        {
            LabelHtml.Forms.Plugin.Abstractions.HtmlLabel label = new LabelHtml.Forms.Plugin.Abstractions.HtmlLabel();

            label.FontSize = (double)Application.Current.Resources["GlobalFontSizeText"];
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.Text = text;
            label.FlowDirection = FlowDirection.MatchParent;
            label.HorizontalTextAlignment = TextAlignment.Start;
            label.Margin = new Thickness(0, 0, 0, 0);
            label.Padding = new Thickness(0, 0, 0, 10);
            label.LineHeight = 1.15d;
            return label;
        }

        /// <summary>
        /// The negative top and bottom margins, -5 and -15, pull neighbouring paragraphs together,
        /// and the taller 1.35 line height sets the spacing inside a block.
        /// </summary>
        private Label GetTextLabel_iOS(string text)
        {
            Label label = new Label();

            label.FontSize = (double)Application.Current.Resources["GlobalFontSizeText"];
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.Text = text;
            label.FlowDirection = FlowDirection.MatchParent;
            label.HorizontalTextAlignment = TextAlignment.Start;
            label.TextType = TextType.Html;
            label.LineBreakMode = LineBreakMode.WordWrap;
            label.Margin = new Thickness(0, -5, 0, -15);
            label.Padding = new Thickness(0);
            label.LineHeight = 1.35d;
            return label;
        }

        /// <summary>
        /// Returns the input unchanged when the product has no language or the language is not
        /// right-to-left; digit conversion additionally requires the code to start with "ar" or
        /// "fa", case-insensitively, so other RTL languages only get the direction wrapper.
        /// </summary>
        private string SetLanguageSpecifics(string text, Models.Product calendar)
        {
            if (calendar.lang == null)
                return text;

            if (calendar.lang.isRTF == true)
            {
                // The direction wrapper is added before the digits are converted. The conversion
                // therefore runs over the whole string, markup included, but numeric character
                // references such as "&#160;" keep their digits.
                text = SetRtLTextDirection(text);

                if (calendar.lang.code.StartsWith("ar", StringComparison.OrdinalIgnoreCase))
                    text = System.Text.RegularExpressions.Regex.Replace(text, @"&#\w+;|[^&]+", m => m.Value.StartsWith("&#") ? m.Value : ReplaceArabicNumbers(m.Value));
                else if (calendar.lang.code.StartsWith("fa", StringComparison.OrdinalIgnoreCase))
                    text = System.Text.RegularExpressions.Regex.Replace(text, @"&#\w+;|[^&]+", m => m.Value.StartsWith("&#") ? m.Value : ReplacePersianNumbers(m.Value));
            }
            return text;
        }

        // Remove unwanted tags and formatting
        private string CleanText(string text)
        {
            // Remove style, class, and dir attributes
            text = System.Text.RegularExpressions.Regex.Replace(text, @"(?<=<[^<>]+)\s+(?:style|class|dir)\s*=\s*([""']).*?\1",
                string.Empty);
            // Remove styled empty phara
            text = text.Replace("<p>&nbsp;</p>", string.Empty);
            // Replace new-line chars with <br>
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\r\n?|\n", "<br>");
            // Replace double line-break tags
            text = text.Replace("<br><br>", "<br>");

            // Hack for Android app to show space between paragraphs
            // See: https://forums.xamarin.com/discussion/comment/103422#Comment_103422
            if (Device.RuntimePlatform == Device.Android)
            {
                text = text.Replace("</p><p>", "</p><br><p>");
                text = text.Replace("</p><blockquote>", "</p><br><blockquote>");
                text = text.Replace("</blockquote><p>", "</blockquote><br><p>");
            }

            // Remove any trailing line-breaks
            while (text.Length > 0 && text.EndsWith("<br>", StringComparison.InvariantCultureIgnoreCase))
            {
                text = text.Substring(0, text.Length - 4);
            }

            return text;
        }

        // Add div tag to set RTL text direction
        private string SetRtLTextDirection(string text)
        {
            // The div carries the direction inside the HTML itself, in addition to the container's
            // FlowDirection.
            string startTag = "<div dir=\"rtl\">";
            string endTag = "</div>";
            text = startTag + text + endTag;

            return text;
        }

        // Convert numbers to Arabic
        private string ReplaceArabicNumbers(string text)
        {
            // Null yields an empty string rather than null. Each call replaces one ASCII digit
            // throughout the string; since no replacement inserts an ASCII digit, the order of the
            // ten calls does not affect the result.
            if (text == null)
                return string.Empty;

            text = text.Replace("0", "٠"); // Zero
            text = text.Replace("1", "١"); // one
            text = text.Replace("2", "٢"); // two
            text = text.Replace("3", "٣"); // three
            text = text.Replace("4", "٤"); // four
            text = text.Replace("5", "٥"); // five
            text = text.Replace("6", "٦"); // six
            text = text.Replace("7", "٧"); // seven
            text = text.Replace("8", "٨"); // eight
            text = text.Replace("9", "٩"); // nine

            return text;
        }

        // Convert numbers to Persian
        private string ReplacePersianNumbers(string text)
        {
            // Same structure as the Arabic version: null gives an empty string, and each call maps
            // one ASCII digit to the character shown beside it.
            if (text == null)
                return string.Empty;

            text = text.Replace("0", "٠"); // Zero
            text = text.Replace("1", "١"); // one
            text = text.Replace("2", "٢"); // two
            text = text.Replace("3", "٣"); // three
            text = text.Replace("4", "۴"); // four
            text = text.Replace("5", "۵"); // five
            text = text.Replace("6", "۶"); // six
            text = text.Replace("7", "٧"); // seven
            text = text.Replace("8", "٨"); // eight
            text = text.Replace("9", "٩"); // nine

            return text;
        }
    }
}
