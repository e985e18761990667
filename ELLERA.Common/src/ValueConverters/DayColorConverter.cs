using System;
using System.Globalization;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// Header colour of a day in the week picker: the parameter is a Label holding the selected
    /// day's number; the selected day is shown in the selection colour, the others in black.
    /// </summary>
    public class DayColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DayRBVVisibleConverter.IsSelectedDay(value, parameter) ? Color.FromRgb(22, 160, 134) : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
