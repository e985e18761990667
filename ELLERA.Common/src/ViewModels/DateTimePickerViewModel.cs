/*
 * Backs a date-and-time picker that is shown through IsDateTimePickerViewVisible and hidden again
 * by either command. The date and the time of day are held as separate values. OK joins them and
 * hands the result to the callback given at construction, while Cancel only hides the view and
 * does not call the callback.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    public class DateTimePickerViewModel : BaseViewModel
    {
        Action<DateTime> _dateTimeSelectedCallback;
        DateTime _selectedDate;
        TimeSpan _selectedTime;
        bool _isDateTimePickerViewVisible;

        /// <summary>
        /// OnOkCommandExecuted calls this callback without a null check, so it must be supplied.
        /// </summary>
        public DateTimePickerViewModel(Action<DateTime> dateTimeSelectedCallback)
        {
            _dateTimeSelectedCallback = dateTimeSelectedCallback;

            CancelCommand = new Command(OnCancelCommandExecuted, CanExecuteCancelCommand);
            OkCommand = new Command(OnOkCommandExecuted, CanExecuteOkCommand);
        }

        public ICommand CancelCommand { get; protected set; }
        public bool IsDateTimePickerViewVisible
        {
            get => _isDateTimePickerViewVisible;
            set => SetProperty(ref _isDateTimePickerViewVisible, value);
        }
        public ICommand OkCommand { get; protected set; }
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }
        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set => SetProperty(ref _selectedTime, value);
        }

        /// <summary>
        /// Both commands can always run, so a bound control is never disabled by them.
        /// </summary>
        bool CanExecuteCancelCommand()
        {
            return true;
        }

        bool CanExecuteOkCommand()
        {
            return true;
        }

        private void OnCancelCommandExecuted()
        {
            IsDateTimePickerViewVisible = false;
        }

        private void OnOkCommandExecuted()
        {
            IsDateTimePickerViewVisible = false;
            // Only the date part of SelectedDate is kept before the time is added. A SelectedDate
            // carrying 14:00 with a SelectedTime of 09:30 gives that day at 09:30. The view is
            // hidden before the callback runs.
            _dateTimeSelectedCallback(SelectedDate.Date + SelectedTime);
        }
    }
}
