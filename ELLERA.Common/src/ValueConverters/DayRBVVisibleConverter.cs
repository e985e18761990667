using System;
using System.Globalization;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// Whether the circle behind a day of the week picker shows: true for the selected day, whose
    /// number is the Text of the Label given as parameter.
    /// </summary>
    public class DayRBVVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsSelectedDay(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static bool IsSelectedDay(object value, object parameter)
        {
            var selectedDay = (parameter as Label)?.Text;
            return value != null && !string.IsNullOrEmpty(selectedDay) && value.ToString() == selectedDay;
        }
    }
}
