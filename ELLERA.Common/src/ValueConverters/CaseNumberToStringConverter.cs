/*
 * Shows a case number as text and parses text back; null shows as an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// A case number as the text of its column.
    /// </summary>
    public class CaseNumberToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any text that does not parse as an int, such as "12a", an empty string or null,
            // becomes 0.
            return int.TryParse(value as string, out var number) ? number : 0;
        }
    }
}
