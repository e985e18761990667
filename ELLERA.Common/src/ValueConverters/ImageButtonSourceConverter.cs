using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace ELLERA.Common.ValueConverters
{
    /// <summary>
    /// Gives the image for an enabled flag: the given file when true, its "_disabled" variant
    /// (add_patient.png → add_patient_disabled.png) when false.
    /// </summary>
    public class ImageButtonSourceConverter : IValueConverter
    {
        readonly string imageFile;

        public ImageButtonSourceConverter(string imageFile)
        {
            this.imageFile = imageFile;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool enabled && !enabled)
                return ImageSource.FromFile(Path.GetFileNameWithoutExtension(imageFile) + "_disabled" + Path.GetExtension(imageFile));
            return ImageSource.FromFile(imageFile);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
