/*
 * Shows a row of seven day buttons, Sunday through Saturday, for the week that contains a chosen
 * date. Setting CalendarDay recolours the buttons and stores each day's date in its button's
 * BindingContext. Setting Culture relabels the buttons with short day names. The buttons array
 * built in the constructor is shared by every method and indexed like DayOfWeek. Clicking a button
 * raises WeekDayClicked with the date stored on that button.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using NorsaLia.Models;
using Xamarin.Forms.Internals;

namespace NorsaLia.Views
{
    public partial class WeekDaysView : ContentView
    {
        /// <summary>
        /// Filled once the constructor has built the XAML-named buttons; index 0 is Sunday and 6 is
        /// Saturday.
        /// </summary>
        private Button[] buttons;

        public WeekDaysView()
        {
            InitializeComponent();
            // This order must follow the DayOfWeek values (Sunday = 0), because SetCalendarDay and
            // SetCalendarDayLanguage use the loop index as the weekday.
            this.buttons = new Button[] { this.Sunday, this.Monday, this.Tuesday, this.Wednesday, this.Thursday, this.Friday, this.Saturday };
        }



        public delegate void WeekDayClickedHandler(object sender, WeekDayClickedEventArgs e);
        public event WeekDayClickedHandler WeekDayClicked;
        public static readonly BindableProperty CalendarDayProperty = BindableProperty.Create("CalendarDay", typeof(CalendarDay), typeof(CalendarDayView), new CalendarDay(), propertyChanged: CalendarDayPropertyChanged);



        /// <summary>
        /// Caps each button's width at 50 by writing a resource, and gives each day a seventh of
        /// the width when that is smaller: 280 wide gives 40, and 420 wide gives 50.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if ((width / 7) < 50)
            {
                Resources["MaxDayButtonWidth"] = width / 7;

            }
            else
            {


                Resources["MaxDayButtonWidth"] = 50;
            }
        }

        public CalendarDay CalendarDay
        {
            get => (CalendarDay)GetValue(CalendarDayProperty);
            set => SetValue(CalendarDayProperty, value);
        }
        private static void CalendarDayPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (WeekDaysView)bindable;

            // A null value returns early, so the buttons keep their previous dates and colours.
            if (newValue is null) { return; }

            control.SetCalendarDay(((CalendarDay)newValue).GetDate);
        }

        /// <summary>
        /// Highlights the weekday of date and gives every button the date of its day in the same
        /// Sunday-to-Saturday week. For a Wednesday (day 3), button 0 gets date minus 3 days and
        /// button 6 gets date plus 3.
        /// </summary>
        public void SetCalendarDay(DateTime date)
        {
            int day = (int)date.DayOfWeek;

            Color primaryColor = (Color)Xamarin.Forms.Application.Current.Resources["GlobalColorPrimaryDark"];
            Color yellowColor = (Color)Xamarin.Forms.Application.Current.Resources["GlobalColorYellow"];
            

            for (int i = 0; i < 7; i++)
            {

                if (day == i)
                {

                    this.buttons[i].BorderColor = primaryColor;
                    this.buttons[i].TextColor = primaryColor;
                    this.buttons[i].BackgroundColor = yellowColor;
                    this.buttons[i].BindingContext = date;
                    continue;
                }

                this.buttons[i].BorderColor = yellowColor;
                this.buttons[i].TextColor = Color.Black;
                this.buttons[i].BackgroundColor = Color.White;
                this.buttons[i].BindingContext = date.AddDays(i - day);




            }


        }

        public static readonly BindableProperty CultureProperty = BindableProperty.Create("Culture", typeof(CultureInfo), typeof(CalendarDayView), null, propertyChanged: CulturePropertyChanged);
        public CultureInfo Culture
        {
            get => (CultureInfo)GetValue(CultureProperty);
            set => SetValue(CultureProperty, value);
        }
        private static void CulturePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (WeekDaysView)bindable;

            if (newValue is null) { return; }

            control.SetCalendarDayLanguage((CultureInfo)newValue);
        }

        public void SetCalendarDayLanguage(System.Globalization.CultureInfo culture)
        {

            // ShortestDayNames is ordered Sunday first, which matches the order of the buttons
            // array.
            string[] names = culture?.DateTimeFormat?.ShortestDayNames;

            for (int i = 0; i < 7; i++)
            {

                this.buttons[i].Text = names[i];

            }
        }


        /// <summary>
        /// Click handler for the day buttons. The type check means a button raises no event until
        /// SetCalendarDay has given it a DateTime.
        /// </summary>
        public void OpenDate(object sender, System.EventArgs args)
        {
            var button = (Button)sender;



            if (button.BindingContext is DateTime)
            {
                var date = (DateTime)button.BindingContext;
                WeekDayClicked?.Invoke(this, new WeekDayClickedEventArgs { Button = button, Date = date });

            }



        }




    }
}
