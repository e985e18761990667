using System;
using System.Globalization;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// A case's closed flag as the text of the "Closed" column.
    /// </summary>
    public class CaseClosedToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool closed && closed ? "Yes" : "No";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == "Yes";
        }
    }
}
