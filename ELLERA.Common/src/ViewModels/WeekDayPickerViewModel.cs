/*
 * Keeps one selected date and derives a Sunday-first week from it, so the month label, the
 * selected day, and the seven column headers and day numbers are all computed on read from
 * WeekStart. The today command, a tapped day number and a date picked from the calendar through
 * ProcessSelectedDateAsync all go through ChangeDate, which stores the date and then passes it to
 * the callback. Setting SelectedDate or UseLongDayNames raises change notices for every derived
 * property, but only when the stored value actually changes. SetupAsync raises those notices
 * regardless, for the first display.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// A Sunday-to-Saturday week strip with the selected day; a day can be tapped, or picked from
    /// the month calendar. Every change of date is handed to the callback.
    /// </summary>
    public class WeekDayPickerViewModel : BaseViewModel
    {
        private readonly Action<DateTime> callback;
        private DateTime selectedDate = DateTime.Today;
        private bool isCalendarSelectorVisible;
        private bool useLongDayNames;

        public WeekDayPickerViewModel(Action<DateTime> callback)
        {
            this.callback = callback;
            TodayCommand = new Command(() => ChangeDate(DateTime.Today));
            OpenCalendarCommand = new Command(() => IsCalendarSelectorVisible = !IsCalendarSelectorVisible);
            // Seven consecutive days never repeat a day-of-month, so at most one day matches. For
            // the week of Sun 28 Apr to Sat 4 May 2024, "2" selects 2 May. A string that matches
            // no day in the week does nothing.
            DaySelectedCommand = new Command<string>(day =>
            {
                for (int i = 0; i < 7; i++)
                {
                    if (WeekStart.AddDays(i).Day.ToString() == day)
                        ChangeDate(WeekStart.AddDays(i));
                }
            });
        }

        public ICommand TodayCommand { get; }
        public ICommand OpenCalendarCommand { get; }
        public ICommand DaySelectedCommand { get; }

        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set
            {
                // The time part is dropped, so 1 May at 10:00 and 1 May at 15:00 count as the same
                // date and raise no notices.
                if (SetProperty(ref selectedDate, value.Date))
                    RaiseWeekChanged();
            }
        }

        public bool IsCalendarSelectorVisible
        {
            get { return isCalendarSelectorVisible; }
            set
            {
                SetProperty(ref isCalendarSelectorVisible, value);
                // The message is sent on every set, even when the value is unchanged.
                MessagingCenter.Send(this, "IsCalendarSelectorVisibleChanged");
            }
        }

        public bool UseLongDayNames
        {
            get { return useLongDayNames; }
            set
            {
                if (SetProperty(ref useLongDayNames, value))
                    RaiseWeekChanged();
            }
        }

        public string SelectedDay => SelectedDate.Day.ToString();

        public string CurrentMonth
        {
            get
            {
                DateTime weekEnd = WeekStart.AddDays(6);
                // For the week of 28 Apr to 4 May this gives "April - May". The month names follow
                // the current culture.
                return WeekStart.Month == weekEnd.Month ? WeekStart.ToString("MMMM")
                    : WeekStart.ToString("MMMM") + " - " + weekEnd.ToString("MMMM");
            }
        }

        public string Day1ColumnHeader => ColumnHeader(0);
        public string Day2ColumnHeader => ColumnHeader(1);
        public string Day3ColumnHeader => ColumnHeader(2);
        public string Day4ColumnHeader => ColumnHeader(3);
        public string Day5ColumnHeader => ColumnHeader(4);
        public string Day6ColumnHeader => ColumnHeader(5);
        public string Day7ColumnHeader => ColumnHeader(6);

        public string Day1Number => DayNumber(0);
        public string Day2Number => DayNumber(1);
        public string Day3Number => DayNumber(2);
        public string Day4Number => DayNumber(3);
        public string Day5Number => DayNumber(4);
        public string Day6Number => DayNumber(5);
        public string Day7Number => DayNumber(6);

        /// <summary>
        /// DayOfWeek runs from Sunday = 0 to Saturday = 6. Wed 1 May 2024 (3) therefore minus 3
        /// days gives Sun 28 Apr.
        /// </summary>
        private DateTime WeekStart => SelectedDate.AddDays(-(int)SelectedDate.DayOfWeek);

        /// <summary>
        /// "ddd" gives the abbreviated day name and "dddd" the full one, both in the current
        /// culture.
        /// </summary>
        private string ColumnHeader(int offset) => WeekStart.AddDays(offset).ToString(UseLongDayNames ? "dddd" : "ddd");

        private string DayNumber(int offset) => WeekStart.AddDays(offset).Day.ToString();

        /// <summary>
        /// Shows the current week.
        /// </summary>
        public Task SetupAsync()
        {
            RaiseWeekChanged();
            return Task.FromResult(true);
        }

        internal void ProcessSelectedDateAsync(KeyValuePair<int, DateTime> kvp)
        {
            // The calendar is hidden before the date changes. The pair's key is ignored.
            IsCalendarSelectorVisible = false;
            ChangeDate(kvp.Value);
        }

        private void ChangeDate(DateTime date)
        {
            SelectedDate = date;
            // The callback receives the stored, time-free date. It runs even when the date was
            // unchanged and no notices were raised, and it is skipped when null.
            callback?.Invoke(SelectedDate);
        }

        private void RaiseWeekChanged()
        {
            OnPropertyChanged(nameof(SelectedDay));
            OnPropertyChanged(nameof(CurrentMonth));
            for (int i = 1; i <= 7; i++)
            {
                // These names are built as strings, so they must match the Day1 to Day7 property
                // names exactly, or bindings will not refresh.
                OnPropertyChanged("Day" + i + "ColumnHeader");
                OnPropertyChanged("Day" + i + "Number");
            }
        }
    }
}
