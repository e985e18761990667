using System;
using System.Globalization;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// Text colour of a button from its enabled flag: dark text when enabled, grey when not.
    /// </summary>
    public class ButtonTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool enabled && enabled
                ? Helpers.Color.ButtonDarkText.ToFormsColor()
                : Helpers.Color.DisabledButtonTextColor.ToFormsColor();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
