using System;
using System.Globalization;
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// The icon for an appointment's eligibility status, or none when eligibility is not required.
    /// The constructor's argument is put before the image file name (a folder, or "").
    /// </summary>
    public class EligibilityImageSourceConverter : IValueConverter
    {
        readonly string imagePrefix;

        public EligibilityImageSourceConverter(string imagePrefix)
        {
            this.imagePrefix = imagePrefix ?? "";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is EligibilityStatusEnum status) || status == EligibilityStatusEnum.NotRequired)
                return null;
            return ImageSource.FromFile(imagePrefix + "eligibility_" + status.ToString().ToLowerInvariant() + ".png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
