using System;
using System.Globalization;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// Background of an appointment slot: grey when the slot is in use, white when it is free.
    /// </summary>
    public class SlotsBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool inUse && inUse
                ? Helpers.Color.GridAltRowBackground.ToFormsColor()
                : Helpers.Color.White.ToFormsColor();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
