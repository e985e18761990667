/*
 * Splits a DateTime into a date for the date picker and a time of day for the time picker, and
 * puts them back together for the callback. OnDoneExecutedAsync always returns true, so Done
 * always closes the dialog.
 */
using System;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Dialog with a date picker and a time picker; Done hands back the date plus the time.
    /// </summary>
    public class DialogDateTimePickerViewModel : DialogBaseViewModel
    {
        private Action<bool, DateTime> callback;

        public DialogDateTimePickerViewModel() : base()
        {

        }

        public DialogDateTimePickerViewModel(string title, DateTime value, Action<bool, DateTime> callBack) : base(title)
        {
            callback = callBack;

            // For example, a value at 14:30 gives DateValue as midnight of that day and TimeValue
            // as 14:30:00.
            DateValue = value.Date;
            TimeValue = value.TimeOfDay;
        }

        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                // Date is taken again so that only TimeValue adds a time of day, which gives back
                // the day plus 14:30 in the example above. Cancel also reaches this line, with
                // completed false and the current picker values.
                callback.Invoke(completed, DateValue.Date + TimeValue);
            }

            return System.Threading.Tasks.Task.FromResult(true);
        }

        public DateTime DateValue
        {
            get { return dateValue; }
            set { SetProperty(ref dateValue, value); }
        }

        public TimeSpan TimeValue
        {
            get { return timeValue; }
            set { SetProperty(ref timeValue, value); }
        }

        /// <summary>
        /// The parameterless constructor leaves today's date and a zero time of day.
        /// </summary>
        private DateTime dateValue = DateTime.Today;
        private TimeSpan timeValue;
    }
}
