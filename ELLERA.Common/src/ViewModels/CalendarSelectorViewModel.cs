/*
 * Holds the state behind a calendar picker: the selected date, the month being shown (a start date
 * and an end date one month later), and whether the day or week view is active. The two
 * constructors set defaults for the current month; the second one then moves everything to a
 * caller's start date and keeps the callback that gets the result. The month commands move the
 * shown range by stepping the private currentMonth field, and the day and week commands switch the
 * view flags together with their highlight colours. SendBackSelectedDateTimeCommand passes the
 * chosen view and date back through the stored callback.
 */
using ELLERA.Common.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    public class CalendarSelectorViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives the result as (view index, selected date). Only the second constructor sets it,
        /// so with the parameterless constructor it stays null.
        /// </summary>
        private Action<KeyValuePair<int, DateTime>> returnCallback;

        /// <summary>
        /// First day of the month on screen. It is a plain field with no change notification, and
        /// both month commands step from it rather than from StartMonthDate.
        /// </summary>
        private DateTime currentMonth;
        private DateTime selectedDate;
        public const string SelectedDatePropertyName = "SelectedDate";

        /// <summary>
        /// Every code path that sets StartMonthDate also sets EndMonthDate to one month later: the
        /// constructors, SetStartDate, the login handler and both month commands. For a December
        /// start, AddMonths rolls the year, so the end is January 1 of the next year.
        /// </summary>
        private DateTime startMonthDate;
        public const string StartMonthDatePropertyName = "StartMonthDate";

        private DateTime endMonthDate;
        public const string EndMonthDatePropertyName = "EndMonthDate";

        private bool isDayViewActive;
        public const string IsDayViewActiveProperty = "IsDayViewActive";

        private bool isWeekViewActive;
        public const string IsWeekViewActiveProperty = "IsWeekViewActive";

        private bool isMultiDayViewActive;
        public const string IsMultiDayViewActiveProperty = "IsMultiDayViewActive";

        private Color dayCommandSelected;
        public const string DayCommandSelectedPropertyName = "DayCommandSelected";

        private Color weekCommandSelected;
        public const string WeekCommandSelectedPropertyName = "WeekCommandSelected";

        /// <summary>
        /// Opens on today, showing the current month, with day view active and its button blue and
        /// the week button transparent.
        /// </summary>
        public CalendarSelectorViewModel()
        {
            currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            selectedDate = DateTime.Today;

            startMonthDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            endMonthDate = startMonthDate.AddMonths(1);

            isDayViewActive = true;

            dayCommandSelected = Color.Blue;
            weekCommandSelected = Color.Transparent;
        }

        /// <summary>
        /// Sets the same defaults as the parameterless constructor and then overwrites them through
        /// the properties, so bindings are notified of the startDate values; currentMonth is
        /// realigned last, to match the new StartMonthDate.
        /// </summary>
        public CalendarSelectorViewModel(DateTime startDate, Action<KeyValuePair<int, DateTime>> returnCallback)
        {
            currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            selectedDate = DateTime.Today;

            startMonthDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            endMonthDate = startMonthDate.AddMonths(1);

            isDayViewActive = true;

            dayCommandSelected = Color.Blue;
            weekCommandSelected = Color.Transparent;

            this.returnCallback = returnCallback;

            this.SelectedDate = startDate;
            this.StartMonthDate = new DateTime(startDate.Year, startDate.Month, 1);
            this.EndMonthDate = this.StartMonthDate.AddMonths(1);
            this.currentMonth = this.StartMonthDate;

            // Whenever a "LoginComplete" message is sent by a BaseViewModel, the selection and the
            // shown month snap back to today, in the same order SetStartDate uses.
            MessagingCenter.Subscribe<BaseViewModel>(this, "LoginComplete", (o) =>
            {
                //reset to today if someone logs in
                this.SelectedDate = DateTime.Today;
                this.StartMonthDate = new DateTime(this.SelectedDate.Year, this.SelectedDate.Month, 1);
                this.EndMonthDate = this.StartMonthDate.AddMonths(1);

                this.currentMonth = this.StartMonthDate;
            });
        }

        /// <summary>
        /// Keeps the time of day in SelectedDate, while StartMonthDate is cut down to day 1 at
        /// midnight. currentMonth must be reset as well, or the next or previous command would step
        /// from the old month.
        /// </summary>
        public void SetStartDate(DateTime selectedDate)
        {
            this.SelectedDate = selectedDate;   
            this.StartMonthDate = new DateTime(this.SelectedDate.Year, this.SelectedDate.Month, 1);
            this.EndMonthDate = this.StartMonthDate.AddMonths(1);

            this.currentMonth = this.StartMonthDate;
        }

        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set
            {
                SetProperty(ref selectedDate, value, SelectedDatePropertyName);
            }
        }

        public DateTime StartMonthDate
        {
            get { return startMonthDate; }
            set
            {
                SetProperty(ref startMonthDate, value, StartMonthDatePropertyName);
            }
        }

        public DateTime EndMonthDate
        {
            get { return endMonthDate; }
            set
            {
                SetProperty(ref endMonthDate, value, EndMonthDatePropertyName);
            }
        }

        public bool IsDayViewActive
        {
            get { return isDayViewActive; }
            set
            {
                SetProperty(ref isDayViewActive, value, IsDayViewActiveProperty);
            }
        }

        public bool IsWeekViewActive
        {
            get { return isWeekViewActive; }
            set
            {
                SetProperty(ref isWeekViewActive, value, IsWeekViewActiveProperty);
            }
        }

        public bool IsMultiDayViewActive
        {
            get { return isMultiDayViewActive; }
            set
            {
                SetProperty(ref isMultiDayViewActive, value, IsMultiDayViewActiveProperty);
            }
        }

        public Color DayCommandSelected
        {
            get { return dayCommandSelected; }
            set
            {
                SetProperty(ref dayCommandSelected, value, DayCommandSelectedPropertyName);
            }
        }

        public Color WeekCommandSelected
        {
            get { return weekCommandSelected; }
            set
            {
                SetProperty(ref weekCommandSelected, value, WeekCommandSelectedPropertyName);
            }
        }

        Command sendBackSelectedDateTimeCommand;
        public const string SendBackSelectedDateTimeCommandPropertyName = "SendBackSelectedDateTimeCommand";
        /// <summary>
        /// Command SendBackSelectedDateTimeCommand defers to ExecuteSendBackSelectedDateTimeCommand
        /// </summary>
        public Command SendBackSelectedDateTimeCommand
        {
            // The command is created on first read and cached, so
            // ExecuteSendBackSelectedDateTimeCommand runs only once and every later execution
            // reuses the same lambda.
            get { return sendBackSelectedDateTimeCommand ?? (sendBackSelectedDateTimeCommand = new Command(ExecuteSendBackSelectedDateTimeCommand())); }
        }

        /// <summary>
        /// Has execution syntax for Send status back to caller
        /// </summary>
        protected Action ExecuteSendBackSelectedDateTimeCommand()
        {
            return () =>
            {
                // Any state other than day view, including week view, maps to 1.
                int selectedView = this.IsDayViewActive ? 0 : 1;

                KeyValuePair<int, DateTime> result = new KeyValuePair<int, DateTime>(selectedView, this.SelectedDate);
                returnCallback.Invoke(result);
            };
        }

        Command previousMonthCommand;
        public const string PreviousMonthCommandPropertyName = "PreviousMonthCommand";
        /// <summary>
        /// Command PreviousMonthCommand defers to ExecutePreviousMonthCommand
        /// </summary>
        public Command PreviousMonthCommand
        {
            get { return previousMonthCommand ?? (previousMonthCommand = new Command(ExecutePreviousMonthCommand())); }
        }

        /// <summary>
        /// Has execution syntax for moving to the previous month
        /// </summary>
        private Action ExecutePreviousMonthCommand()
        {
            return () =>
            {
                //move the calendar back a month
                this.StartMonthDate = this.currentMonth.AddMonths(-1);
                this.EndMonthDate = this.StartMonthDate.AddMonths(1);

                this.currentMonth = this.currentMonth.AddMonths(-1);
            };
        }

        Command nextMonthCommand;
        public const string NextMonthCommandPropertyName = "NextMonthCommand";
        /// <summary>
        /// Command NextMonthCommand defers to ExecuteNextMonthCommand
        /// </summary>
        public Command NextMonthCommand
        {
            get { return nextMonthCommand ?? (nextMonthCommand = new Command(ExecuteNextMonthCommand())); }
        }

        /// <summary>
        /// Has execution syntax for moving to the next month
        /// </summary>
        private Action ExecuteNextMonthCommand()
        {
            return () =>
            {
                // This steps in the opposite order to the previous command: currentMonth moves
                // first, then the end is one month past it and the start one month before the end.
                // That leaves the start equal to the new currentMonth.
                this.currentMonth = this.currentMonth.AddMonths(1);
                this.EndMonthDate = this.currentMonth.AddMonths(1);
                this.StartMonthDate = this.EndMonthDate.AddMonths(-1);
            };
        }

        Command dayCommand;
        public const string DayCommandPropertyName = "DayCommand";
        /// <summary>
        /// Command DayCommand defers to ExecuteDayCommand
        /// </summary>
        public Command DayCommand
        {
            get { return dayCommand ?? (dayCommand = new Command(ExecuteDayCommand())); }
        }

        /// <summary>
        /// Has execution syntax for switching to the day view
        /// </summary>
        private Action ExecuteDayCommand()
        {
            return () =>
            {
                // The view flag and its button colour are always set as a pair, and the other view
                // is cleared, so at most one of the two appears selected.
                this.IsDayViewActive = true;
                this.DayCommandSelected = Color.Blue;
                this.IsWeekViewActive = false;
                this.WeekCommandSelected = Color.Transparent;
            };
        }

        Command weekCommand;
        public const string WeekCommandPropertyName = "WeekCommand";
        /// <summary>
        /// Command WeekCommand defers to ExecuteWeekCommand
        /// </summary>
        public Command WeekCommand
        {
            get { return weekCommand ?? (weekCommand = new Command(ExecuteWeekCommand())); }
        }

        /// <summary>
        /// Has execution syntax for switching to the week view
        /// </summary>
        private Action ExecuteWeekCommand()
        {
            return () =>
            {
                // This mirrors DayCommand: week view is turned on and highlighted, and day view is
                // turned off and made transparent.
                this.IsWeekViewActive = true;
                this.WeekCommandSelected = Color.Blue;
                this.IsDayViewActive = false;
                this.DayCommandSelected = Color.Transparent;
            };
        }
    }
}
