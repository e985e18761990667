/*
 * Draws a month as a 7-by-6 grid of day buttons under a row of weekday names ordered by the
 * current culture, and keeps the grid in step with its properties. Every change to DisplayedMonth,
 * SelectedDate, MinDate or MaxDate calls ShowMonth, which relabels, hides, enables and colours the
 * 42 buttons and rebuilds the map from button to date. The header buttons step the month through
 * MoveMonth. A tapped day looks up its date in that map, sets SelectedDate and then raises
 * DateSelected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xamarin.Forms.Calendar
{
    /// <summary>
    /// A month of days: a header with the month and buttons to the previous and next month, the
    /// names of the weekdays, and one button per day. Tapping a day between MinDate and MaxDate
    /// makes it the SelectedDate and raises DateSelected with it.
    /// </summary>
    public class CalendarView : ContentView
    {
        /// <summary>
        /// Setting this, by binding or through MoveMonth, redraws the grid. Only its year and month
        /// count; the day is ignored.
        /// </summary>
        public static readonly BindableProperty DisplayedMonthProperty =
            BindableProperty.Create(nameof(DisplayedMonth), typeof(DateTime), typeof(CalendarView), DateTime.Today, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CalendarView)b).ShowMonth());

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(CalendarView), null,
                propertyChanged: (b, o, n) => ((CalendarView)b).ShowMonth());

        public event EventHandler<DateTime> DateSelected;

        public DateTime DisplayedMonth
        {
            get { return (DateTime)GetValue(DisplayedMonthProperty); }
            set { SetValue(DisplayedMonthProperty, value); }
        }

        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        /// <summary>
        /// The range bounds are plain fields, not bindable, and each setter redraws at once. The
        /// default values leave every date enabled.
        /// </summary>
        DateTime minDate = DateTime.MinValue;
        public DateTime MinDate
        {
            get { return minDate; }
            set { minDate = value; ShowMonth(); }
        }

        DateTime maxDate = DateTime.MaxValue;
        public DateTime MaxDate
        {
            get { return maxDate; }
            set { maxDate = value; ShowMonth(); }
        }

        static readonly Color SelectedBackground = Color.FromRgb(6, 104, 207);

        readonly Label monthLabel = new Label { FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
        readonly Button previousButton = new Button { Text = "<", BackgroundColor = Color.Transparent, WidthRequest = 50 };
        readonly Button nextButton = new Button { Text = ">", BackgroundColor = Color.Transparent, WidthRequest = 50 };
        /// <summary>
        /// All 42 buttons are created once in the constructor and reused for every month.
        /// buttonDates holds only the buttons that show a day of the current month.
        /// </summary>
        readonly List<Button> dayButtons = new List<Button>();
        readonly Dictionary<Button, DateTime> buttonDates = new Dictionary<Button, DateTime>();

        public CalendarView()
        {
            previousButton.Clicked += (sender, e) => MoveMonth(-1);
            nextButton.Clicked += (sender, e) => MoveMonth(1);

            var days = new Grid { RowSpacing = 2, ColumnSpacing = 2 };
            // Weekday headers start at the culture's first day. For example, with Monday (1)
            // first, column 6 shows name index (1+6)%7 = 0, Sunday.
            var firstDay = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            for (var column = 0; column < 7; column++)
            {
                var name = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[(firstDay + column) % 7];
                days.Children.Add(new Label { Text = name, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray }, column, 0);
            }
            // Six rows cover any month: at most 6 leading blanks plus 31 days is 37 cells, which
            // is under 42.
            for (var row = 1; row <= 6; row++)
                for (var column = 0; column < 7; column++)
                {
                    var day = new Button { Padding = 0, HeightRequest = 40 };
                    day.Clicked += OnDayClicked;
                    dayButtons.Add(day);
                    days.Children.Add(day, column, row);
                }

            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { previousButton, monthLabel, nextButton } },
                    days
                }
            };
            // Fills the buttons for today's month, the default of DisplayedMonth, since no
            // property change has fired yet.
            ShowMonth();
        }

        void MoveMonth(int months)
        {
            // Works from the 1st, so stepping from 31 January lands on 1 February rather than on a
            // clamped day.
            var month = new DateTime(DisplayedMonth.Year, DisplayedMonth.Month, 1).AddMonths(months);
            // Refuses a month lying wholly outside the range. For example, with MinDate 15 March,
            // February is refused because 1 March is not after 15 March, but March is allowed
            // because 1 April is.
            if (month <= MaxDate && month.AddMonths(1) > MinDate)
                DisplayedMonth = month;
        }

        void OnDayClicked(object sender, EventArgs e)
        {
            // Cells outside the month are not in the map, so their taps are ignored; those buttons
            // are also hidden.
            if (!buttonDates.TryGetValue((Button)sender, out var date))
                return;
            // Setting SelectedDate redraws the highlight before listeners hear of the date.
            // Tapping the day already selected still raises DateSelected, although the property
            // does not change.
            SelectedDate = date;
            DateSelected?.Invoke(this, date);
        }

        void ShowMonth()
        {
            var month = new DateTime(DisplayedMonth.Year, DisplayedMonth.Month, 1);
            monthLabel.Text = month.ToString("MMMM yyyy", CultureInfo.CurrentCulture);
            // Counts the blank cells before the 1st. For example, a month starting on Sunday (0),
            // with Monday (1) as the first day, gives (0 - 1 + 7) % 7 = 6.
            var offset = ((int)month.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
            var daysInMonth = DateTime.DaysInMonth(month.Year, month.Month);
            buttonDates.Clear();
            for (var i = 0; i < dayButtons.Count; i++)
            {
                var button = dayButtons[i];
                // Button i shows day i - offset + 1. With offset 6, button 6 is the 1st and
                // buttons 0 to 5 are hidden.
                var dayNumber = i - offset + 1;
                button.IsVisible = dayNumber >= 1 && dayNumber <= daysInMonth;
                if (!button.IsVisible)
                    continue;
                var date = month.AddDays(dayNumber - 1);
                // The time of SelectedDate is dropped, so any time on that day highlights it.
                var selected = SelectedDate.HasValue && SelectedDate.Value.Date == date;
                button.Text = dayNumber.ToString();
                // The bounds are compared by date only, so a MinDate with a time of day still
                // enables that whole day.
                button.IsEnabled = date >= MinDate.Date && date <= MaxDate.Date;
                button.FontAttributes = date == DateTime.Today ? FontAttributes.Bold : FontAttributes.None;
                button.BackgroundColor = selected ? SelectedBackground : Color.Transparent;
                button.TextColor = selected ? Color.White : Color.Black;
                buttonDates[button] = date;
            }
        }
    }
}
