// The phone's stand-in for its screen: prints the shown page as text and numbers each element that
// a person can use, so that a typed command can tap, type or switch it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Phone
{
    public class Screen
    {
        readonly StringBuilder text = new StringBuilder();

        /// <summary>
        /// What each number does; the argument is the rest of the typed line, or null.
        /// </summary>
        public List<Action<string>> Controls { get; } = new List<Action<string>>();

        public string Render(TabbedPage tabs, Page page)
        {
            text.Clear();
            Controls.Clear();
            Line(string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? "[" + t.Title + "]" : t.Title)));
            Line(new string('=', 60));

            var titleView = NavigationPage.GetTitleView(page);
            var title = titleView == null ? page.Title : string.Join(" ", Descend(titleView).OfType<Label>().Where(Shown).Select(l => l.Text));
            if (page.Navigation.NavigationStack.Count > 1)
                title = "< " + title;
            Line(title);
            foreach (var item in page.ToolbarItems)
            {
                var glyph = (item.IconImageSource as FontImageSource)?.Glyph;
                Control(item.Text + (glyph == null ? "" : " " + Glyph(glyph)), _ => ((IMenuItemController)item).Activate());
            }
            Line(new string('-', 60));

            if (page is ContentPage content && content.Content != null)
                Show(content.Content);
            return text.ToString();
        }

        void Line(string line) => text.AppendLine(line);

        void Control(string description, Action<string> action)
        {
            Controls.Add(action);
            Line("(" + Controls.Count + ") " + description);
        }

        static bool Shown(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        static IEnumerable<Element> Descend(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var e in Descend(child))
                    yield return e;
        }

        void Show(View view)
        {
            if (!view.IsVisible)
                return;
            if (view.FlowDirection == FlowDirection.RightToLeft)
                Line("(right to left)");

            // Only the view types below are shown; any other, such as Image, Entry or Editor,
            // prints nothing and gets no number, where Android draws each of them.
            switch (view)
            {
                case Label label:
                    var value = label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                    if (label.TextType == TextType.Html)
                        value = FromHtml(value);
                    if (!string.IsNullOrWhiteSpace(value))
                        Line(value.Trim());
                    break;
                case Button button:
                    var state = button.IsEnabled ? "" : " (disabled)";
                    Control(Glyph(button.Text) + " " + Hex(button.TextColor) + state, _ =>
                    {
                        if (button.IsEnabled)
                            ((IButtonController)button).SendClicked();
                    });
                    break;
                case Switch toggle:
                    Control("switch: " + (toggle.IsToggled ? "on" : "off"), _ => toggle.IsToggled = !toggle.IsToggled);
                    break;
                case SearchBar search:
                    Control("search: " + (string.IsNullOrEmpty(search.Text) ? "(" + search.Placeholder + ")" : search.Text), typed => search.Text = typed ?? string.Empty);
                    break;
                case DatePicker picker:
                    var bounds = picker.MinimumDate == new DateTime(1900, 1, 1) ? "" : " [" + picker.MinimumDate.ToString("yyyy-MM-dd") + " .. " + picker.MaximumDate.ToString("yyyy-MM-dd") + "]";
                    Control("date: " + picker.Date.ToString("yyyy-MM-dd") + bounds, typed =>
                    {
                        if (typed != null)
                            picker.Date = DateTime.ParseExact(typed, "yyyy-MM-dd", null);
                        Leave(picker);
                    });
                    break;
                case TimePicker picker:
                    Control("time: " + picker.Time.ToString(@"hh\:mm") + (picker.IsEnabled ? "" : " (disabled)"), typed =>
                    {
                        if (!picker.IsEnabled)
                            return;
                        if (typed != null)
                            picker.Time = TimeSpan.ParseExact(typed, @"hh\:mm", null);
                        Leave(picker);
                    });
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Line("(busy)");
                    break;
                case CollectionView list:
                    ShowItems(list);
                    break;
                case ScrollView scroll:
                    if (scroll.Content != null)
                        Show(scroll.Content);
                    break;
                case ContentView contentView:
                    if (contentView.Content != null)
                        Show(contentView.Content);
                    break;
                case Grid grid:
                    foreach (var child in grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn))
                        Show(child);
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                        Show(child);
                    break;
            }
        }

        /// <summary>
        /// One block per item from the ItemTemplate, the item its BindingContext and the list its
        /// parent; the EmptyView when there are none.
        /// </summary>
        void ShowItems(CollectionView list)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                if (list.EmptyView is View empty)
                {
                    empty.Parent = list;
                    empty.BindingContext = list.BindingContext;
                    Show(empty);
                }
                return;
            }
            foreach (var item in items)
            {
                // Every item's view is built anew at each render and none is reused, where
                // Android's CollectionView makes views only for the items in sight and recycles
                // them.
                var view = (View)list.ItemTemplate.CreateContent();
                view.Parent = list;
                view.BindingContext = item;
                Show(view);
                Line("");
            }
        }

        /// <summary>
        /// Closing a picker focuses it away, as when a person closes the dialog.
        /// </summary>
        static void Leave(VisualElement element)
        {
            var controller = (IVisualElementController)element;
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>
        /// An icon font's glyph (private use area) shows its code.
        /// </summary>
        public static string Glyph(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "[]";
            if (value.All(c => c >= '\uE000' && c <= '\uF8FF'))
                return "[" + string.Concat(value.Select(c => "\\u" + ((int)c).ToString("X4"))) + "]";
            return "[" + value + "]";
        }

        static string Hex(Color color)
        {
            if (color.IsDefault)
                return "";
            return "#" + ((int)Math.Round(color.R * 255)).ToString("X2") + ((int)Math.Round(color.G * 255)).ToString("X2") + ((int)Math.Round(color.B * 255)).ToString("X2");
        }

        public static string FromHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            // Tags are dropped and entities decoded, and lines break only at br and at the end of
            // p, div, li and blockquote; bold, links and other formatting, which Android's HTML
            // rendering keeps, leave no trace.
            var plain = Regex.Replace(html, @"<br\s*/?>|</p>|</div>|</li>|</blockquote>", "\n", RegexOptions.IgnoreCase);
            plain = WebUtility.HtmlDecode(Regex.Replace(plain, "<[^>]*>", string.Empty));
            return string.Join("\n", plain.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }
    }
}
