/*
 * Holds the app's palette as RGB fractions and converts them for Android and Forms views. Each
 * entry is written as a 24-bit hex integer, and the implicit int conversion turns it into channel
 * fractions through FromHex. ToAndroidColor and ToFormsColor scale the fractions back to 0–255
 * integers. No alpha is stored, so every color produced here is fully opaque.
 */
using System;

namespace ELLERA.Common.Helpers
{
    public struct Color
    {
        #region UI Design Colors

        /// <summary>
        /// Assigning an int literal runs the implicit conversion, so each entry is computed once,
        /// when the static fields are initialized.
        /// </summary>
        public static readonly Color Purple = 0xB455B6;
        public static readonly Color Blue = 0x3498DB;
        public static readonly Color DarkBlue = 0x2C3E50;
        public static readonly Color Green = 0x77D065;
        public static readonly Color Gray = 0x738182;
        public static readonly Color LightGray = 0xB4BCBC;
        public static readonly Color Tan = 0xDAD0C8;
        public static readonly Color DarkGray = 0x333333;
        public static readonly Color Tint = 0x5AA09B;
        public static readonly Color LightGreyColor = 0xDDDDDD;
        public static readonly Color ButtonTextColor = 0x007AFF;
        public static readonly Color GridBackground = 0xBBBBBE;
        public static readonly Color DateListHeaderBackground = 0x555555;

        #endregion

        #region Common colors
        public static readonly Color BlackishBackground = 0x030303;
        public static readonly Color DarkBackground = 0x464648;
        public static readonly Color LightBackground = 0xFFFFFF;
        public static readonly Color White = 0xFFFFFF;
        public static readonly Color Black = 0x000000;
        public static readonly Color ButtonSelected = 0x808080;
        public static readonly Color ButtonBackground = 0xDDDDDD;
        public static readonly Color ButtonDarkText = 0x000000;
        public static readonly Color FrameBorder = 0x000000;
        public static readonly Color PrimaryTextColor = 0x000000;
        public static readonly Color GreyTextColor = 0x666666;
        public static readonly Color LightBlue = 0xADD8E6;
        public static readonly Color LightTextColor = 0xFFFFFF;
        public static readonly Color DarkBlueBackground = 0x0A548B;
        public static readonly Color LightGreyBackground = 0xF0F0F0;
        public static readonly Color HomePageBorders = 0xB2B2B2;
        public static readonly Color SelectedAppointmentBackground = 0xE0E0E0;
        public static readonly Color EnabledButtonColor = 0xFFFFFF;
        public static readonly Color DisabledButtonColor = 0xDDDDDD;
        public static readonly Color DisabledButtonTextColor = 0x738182;
        public static readonly Color SearchBackground = 0xFAFAFA;
        public static readonly Color GridHeaderTextColor = 0x999999;
        public static readonly Color GridAltRowBackground = 0xE0E0E0;
        public static readonly Color AddPatientLabelColor = 0x808080;
        public static readonly Color AddPatientTextColor = 0xCCCCCC;
        public static readonly Color AddPatientRadioButtonColor = 0x595959;
        public static readonly Color PatientIntakeBackground = 0xE0E0E0;
        public static readonly Color PatientIntakeQuestionBackground = 0x4891DC;
        public static readonly Color BlackHue = 0xB30000;
        public static readonly Color RedInformation = 0xCC3300;
        #endregion

        #region Fields

        /// <summary>
        /// Channel intensities as fractions from 0 to 1. FromHex only produces values in that
        /// range, while values assigned directly are passed on as they are.
        /// </summary>
        public double R;
        public double G;
        public double B;

        #endregion

        #region Methods

        public static Color FromHex(int hex)
        {
            // Takes one byte: shifting by 16, 8 or 0 bits and masking with 0xFF gives the red,
            // green or blue byte. For 0x3498DB, red is 0x34 = 52, so R = 52/255 ≈ 0.204; green
            // 0x98 = 152 and blue 0xDB = 219 follow the same way. Bits above the lowest 24 are
            // dropped.
            Func<int, int> seg = offset => (hex >> offset) & 0xFF;

            return new Color
            {
                R = seg(0x10) / 255.0,
                G = seg(0x08) / 255.0,
                B = seg(0x00) / 255.0
            };
        }

        #endregion

        #region Operators

        public static implicit operator Color(int hex)
        {
            return FromHex(hex);
        }

        #endregion

        #region Conversions

        public Android.Graphics.Color ToAndroidColor()
        {
            // Multiplies each fraction by 255 and the int cast truncates toward zero, so R ≈ 0.204
            // becomes a red byte near 52; Color.Rgb returns an opaque Android color.
            return Android.Graphics.Color.Rgb((int)(255 * this.R), (int)(255 * this.G), (int)(255 * this.B));
        }

        /// <summary>
        /// Lets a palette entry be passed wherever an Android color is expected.
        /// </summary>
        public static implicit operator Android.Graphics.Color(Color color)
        {
            return color.ToAndroidColor();
        }

        public Xamarin.Forms.Color ToFormsColor()
        {
            // Uses the same scaling as ToAndroidColor. There is no implicit conversion to the
            // Forms type, so this has to be called explicitly.
            return Xamarin.Forms.Color.FromRgb((int)(255 * this.R), (int)(255 * this.G), (int)(255 * this.B));
        }

        #endregion
    }
}
