/*
 * Converts an AppointmentColor to a Forms Color and back: a null or non-AppointmentColor value
 * shows as Color.Default.
 */
using System;
using System.Globalization;
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// An appointment's stored colour (0-255 channels) to a Forms Color and back.
    /// </summary>
    public class AppointmentColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = value as AppointmentColor;
            return color == null ? Color.Default : Color.FromRgb(color.Red, color.Green, color.Blue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-Color value or Color.Default becomes black first, so the Default colour's
            // channels are never stored.
            var color = value is Color c && c != Color.Default ? c : Color.Black;
            return new AppointmentColor().RGBToAppointmentColor(color.R, color.G, color.B);
        }
    }
}
