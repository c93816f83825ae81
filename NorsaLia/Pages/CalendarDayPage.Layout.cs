/*
 * Builds the day page in code, showing or hiding its sections through bindings on CalendarDay,
 * Calendar and IsBusy.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using NorsaLia.Localization;
using NorsaLia.Resources;
using NorsaLia.ValueConverters;
using NorsaLia.Views;

namespace NorsaLia.Pages
{
    public partial class CalendarDayPage : ContentPage
    {
        /// <summary>
        /// Only these four controls are kept as fields; every other control stays local to
        /// InitializeComponent.
        /// </summary>
        Image LogoImage;
        ScrollView CalendarDayScrollView;
        DatePicker CalendarDatePicker;
        Label DateLabel;

        /// <summary>
        /// Builds the page in code; header grid stacks placeholder image, day image, dimming shade
        /// and date label in one cell.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "BoolNegator", new BoolNegatorConverter() },
                { "FalseNullToBool", new FalseNullToBoolConverter() },
                { "TrueNullToBool", new TrueNullToBoolConverter() },
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetAppThemeColor(ContentPage.BackgroundColorProperty, Color.White, Color.FromHex("#1C1C1E"));

            var dateToolbarItem = new ToolbarItem
            {
                Text = "Date",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["IconsFontFamily"],
                    Glyph = "\uF073",
                    Size = 18,
                },
                Priority = 0,
                Order = ToolbarItemOrder.Primary,
            };
            dateToolbarItem.Clicked += ShowDatePickerClicked;
            ToolbarItems.Add(dateToolbarItem);

            var notesToolbarItem = new ToolbarItem
            {
                Text = "Notes",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["IconsFontFamily"],
                    Glyph = "\uF005",
                    Size = 18,
                },
                Priority = 0,
                Order = ToolbarItemOrder.Primary,
            };
            notesToolbarItem.Clicked += ShowCalendarDayNotesListClicked;
            ToolbarItems.Add(notesToolbarItem);

            var settingsToolbarItem = new ToolbarItem
            {
                Text = "Settings",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["IconsFontFamily"],
                    Glyph = "\uF085",
                    Size = 18,
                },
                Priority = 0,
                Order = ToolbarItemOrder.Primary,
            };
            settingsToolbarItem.Clicked += Settings_Clicked;
            ToolbarItems.Add(settingsToolbarItem);

            LogoImage = new Image
            {
                Source = "icon",
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
            };

            var titleBusyIndicator = new ActivityIndicator
            {
                HeightRequest = 25,
                Color = Color.White,
            };
            titleBusyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            var titleBusyView = new ContentView
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(3, 0, 3, 0),
                Content = titleBusyIndicator
            };
            titleBusyView.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var titleLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
            };
            titleLabel.SetBinding(Label.TextProperty, "Calendar.title");

            SetValue(NavigationPage.TitleViewProperty, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 5,
                Children = {
                    LogoImage,
                    titleBusyView,
                    titleLabel
                }
            });

            CalendarDayScrollView = new ScrollView();
            CalendarDayScrollView.Orientation = ScrollOrientation.Vertical;
            CalendarDayScrollView.VerticalOptions = LayoutOptions.FillAndExpand;

            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            CalendarDatePicker = new DatePicker();
            CalendarDatePicker.DateSelected += Event_DateSelected;
            CalendarDatePicker.Format = "dd.MM.yyyy";
            grid.Children.Add(CalendarDatePicker, 0, 3, 0, 1);

            CachedImage imageForLoad = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = Color.Black,
                HeightRequest = (OnPlatform<double>)Application.Current.Resources["GlobalImageHeigth"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                DownsampleToViewSize = true,
                FadeAnimationEnabled = false,
                FadeAnimationForCachedImages = false,
                CacheDuration = TimeSpan.FromDays(6),
                ErrorPlaceholder = "defaultBg.jpg",
                LoadingPlaceholder = "defaultBg.jpg",
                LoadingPriority = FFImageLoading.Work.LoadingPriority.Lowest,
                Source = "https://media.example/randomBgImages/"
            };
            grid.Children.Add(imageForLoad, 0, 3, 0, 1);

            CachedImage image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = (OnPlatform<double>)Application.Current.Resources["GlobalImageHeigth"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                DownsampleToViewSize = true,
                FadeAnimationEnabled = false,
                Source = "bg_image.jpg"
            };
            grid.Children.Add(image, 0, 3, 0, 1);

            BoxView imageShadow = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.30,
            };
            grid.Children.Add(imageShadow, 0, 3, 0, 1);

            DateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MaxLines = 2,
                Style = (Style)Application.Current.Resources["GlobalLabelHomeDateString"],
                FontAttributes = FontAttributes.None,
            };
            DateLabel.SetBinding(Label.TextProperty, "DayHeader");
            grid.Children.Add(DateLabel, 0, 3, 0, 1);

            Button previousDayButton = new Button
            {
                Text = "\uF053",
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
                TextColor = Color.White,
                FontSize = 60,
                Opacity = 0.3,
            };
            previousDayButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CalendarDay", converter: (IValueConverter)Resources["TrueNullToBool"]));
            previousDayButton.Clicked += PreviousDayClicked;
            grid.Children.Add(previousDayButton, 0, 0);

            Button nextDayButton = new Button
            {
                Text = "\uF054",
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
                TextColor = Color.White,
                FontSize = 60,
                Opacity = 0.3,
            };
            nextDayButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CalendarDay", converter: (IValueConverter)Resources["TrueNullToBool"]));
            nextDayButton.Clicked += NextDayClicked;
            grid.Children.Add(nextDayButton, 2, 0);

            var weekDaysView = new WeekDaysView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, -25, 0, 0),
            };
            weekDaysView.SetBinding(WeekDaysView.CalendarDayProperty, "CalendarDay");
            weekDaysView.SetBinding(WeekDaysView.CultureProperty, "CalendarCultureInfo");
            weekDaysView.WeekDayClicked += WeekDayClicked;

            var speechOutputButton = new Button
            {
                Text = "\uF144",
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
                WidthRequest = 50
            };
            speechOutputButton.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            speechOutputButton.Clicked += SpeechOutput_Clicked;

            var noteButton = new Button
            {
                Text = "\uF005",
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
                WidthRequest = 50
            };
            noteButton.SetBinding(Button.TextColorProperty, new Binding("HasNote", converter: new BoolToObjectConverter<Color> { TrueObject = (Color)Application.Current.Resources["GlobalColorYellow"], FalseObject = Color.DarkGray }));
            noteButton.Clicked += NoteClicked;

            var todayButton = new Button
            {
                Text = "\uF783",
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
                WidthRequest = 50
            };
            todayButton.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            todayButton.Clicked += OpenTodayClicked;

            var shareButton = new Button
            {
                Text = "\uF064",
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
                WidthRequest = 50
            };
            shareButton.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            shareButton.Clicked += ShareButton_Clicked;

            var actionButtonsLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 15,
                Children = {
                    speechOutputButton,
                    noteButton,
                    todayButton,
                    shareButton,
                }
            };

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            var busyView = new ContentView
            {
                Padding = new Thickness(0, 20, 0, 10),
                Content = busyIndicator
            };
            busyView.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var notFoundLabel = new Label
            {
                Text = AppResources.CalendarDay_DialogNotFoundBody,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = (Double)Application.Current.Resources["GlobalFontSizeTitle"],
            };
            notFoundLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var updateCalendarButton = new Button
            {
                Text = "\uF2F1",
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
                TextColor = (Color)Application.Current.Resources["GlobalColorPrimary"],
                BackgroundColor = Color.FromRgb(224, 224, 224),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
            };
            updateCalendarButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Calendar", converter: (IValueConverter)Resources["TrueNullToBool"]));
            updateCalendarButton.Clicked += UpdateCalendar_Clicked;

            var notFoundLayout = new StackLayout
            {
                Margin = new Thickness(15),
                Children = {
                    notFoundLabel,
                    updateCalendarButton
                }
            };
            notFoundLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CalendarDay", converter: (IValueConverter)Resources["FalseNullToBool"]));

            var calendarDayView = new CalendarDayView
            {
                Padding = new Thickness(0, 15, 0, 0)
            };
            calendarDayView.SetBinding(VisualElement.IsVisibleProperty, new Binding("CalendarDay", converter: (IValueConverter)Resources["TrueNullToBool"]));
            calendarDayView.SetBinding(CalendarDayView.CalendarDayProperty, "CalendarDay");
            calendarDayView.SetBinding(CalendarDayView.CalendarProperty, "Calendar");

            var previousDayBottomButton = new Button
            {
                Text = "\uF272",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
            };
            previousDayBottomButton.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            previousDayBottomButton.Clicked += PreviousDayBottomClicked;

            var scrollUpButton = new Button
            {
                Text = "\uF35B",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
            };
            scrollUpButton.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            scrollUpButton.Clicked += ScrollUpClicked;

            var nextDayBottomButton = new Button
            {
                Text = "\uF271",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["GlobalButtonIconFontBig"],
            };
            nextDayBottomButton.SetAppThemeColor(Button.TextColorProperty, Color.Black, Color.White);
            nextDayBottomButton.Clicked += NextDayBottomClicked;

            var bottomLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 15, 0, 15),
                Children = {
                    previousDayBottomButton,
                    scrollUpButton,
                    nextDayBottomButton,
                }
            };
            bottomLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CalendarDay", converter: (IValueConverter)Resources["TrueNullToBool"]));

            CalendarDayScrollView.Content = new StackLayout
            {
                Spacing = 0,
                Children = {
                    grid,
                    weekDaysView,
                    actionButtonsLayout,
                    busyView,
                    notFoundLayout,
                    calendarDayView,
                    bottomLayout
                }
            };

            this.Content = new StackLayout { Children = {
                    CalendarDayScrollView
                }
            };
        }
    }
}
