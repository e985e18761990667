/*
 * Lays out 48 swatch buttons above a preview box and a hex entry. There are three rows of twelve
 * hues, at 25, 50 and 75 percent lightness, and a row of twelve greys. SelectedColor is the single
 * state: a swatch tap or a valid hex entry sets it. Its change calls ShowSelection, which marks
 * the matching swatches, paints the preview and rewrites the entry. The showing flag keeps that
 * rewrite from being parsed back as user input.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A colour wheel laid out as swatches: twelve hues in a dark, a full and a light shade, and a
    /// row of greys. Tapping a swatch, or typing a #RRGGBB value, sets SelectedColor.
    /// </summary>
    public class ColorPicker : ContentView
    {
        /// <summary>
        /// Color.Default means nothing is chosen; it shows an empty entry and marks no swatch.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(ColorPicker), Color.Default, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ColorPicker)b).ShowSelection());

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        readonly List<Button> swatches = new List<Button>();
        readonly BoxView preview = new BoxView { HeightRequest = 30, WidthRequest = 60 };
        readonly Entry hexEntry = new Entry { Placeholder = "#RRGGBB", WidthRequest = 120 };
        /// <summary>
        /// True only while ShowSelection writes hexEntry, so ApplyHex ignores that echo.
        /// </summary>
        bool showing;

        public ColorPicker()
        {
            var grid = new Grid { RowSpacing = 2, ColumnSpacing = 2 };
            var lightness = new[] { 0.25, 0.5, 0.75 };
            for (var row = 0; row < lightness.Length; row++)
                for (var hue = 0; hue < 12; hue++)
                    AddSwatch(grid, Color.FromHsla(hue / 12.0, 1, lightness[row]), row, hue);
            for (var grey = 0; grey < 12; grey++)
                AddSwatch(grid, Color.FromHsla(0, 0, grey / 11.0), lightness.Length, grey);

            hexEntry.TextChanged += (sender, e) => ApplyHex();

            var selectedRow = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { preview, hexEntry } };
            Content = new StackLayout { Children = { grid, selectedRow } };
            ShowSelection();
        }

        void AddSwatch(Grid grid, Color color, int row, int column)
        {
            var swatch = new Button
            {
                BackgroundColor = color,
                TextColor = color.Luminosity > 0.5 ? Color.Black : Color.White,
                FontSize = 10,
                Padding = 0,
                HeightRequest = 40
            };
            swatch.Clicked += (sender, e) => SelectedColor = color;
            swatches.Add(swatch);
            grid.Children.Add(swatch, column, row);
        }

        void ApplyHex()
        {
            if (showing)
                return;
            var text = hexEntry.Text?.Trim() ?? "";
            // Accepts six hex digits with or without a leading #. Anything else, including partial
            // input while typing, leaves SelectedColor unchanged.
            if (text.Length == 6)
                text = "#" + text;
            if (text.Length == 7 && text[0] == '#' && int.TryParse(text.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out _))
                SelectedColor = Color.FromHex(text);
        }

        static string ToHex(Color color)
        {
            // Rounds each channel from 0..1 to 0..255. For example, 0.5 gives 127.5, which rounds
            // to the even 128, hex 80.
            return string.Format("#{0:X2}{1:X2}{2:X2}", (int)System.Math.Round(color.R * 255), (int)System.Math.Round(color.G * 255), (int)System.Math.Round(color.B * 255));
        }

        void ShowSelection()
        {
            var selected = SelectedColor == Color.Default ? "" : ToHex(SelectedColor);
            foreach (var swatch in swatches)
            {
                var hex = ToHex(swatch.BackgroundColor);
                // Matches by hex text, so any colours that round to the same six digits all get
                // the mark.
                swatch.Text = hex == selected ? "✓" + hex : hex;
            }
            preview.Color = SelectedColor;
            showing = true;
            hexEntry.Text = selected;
            showing = false;
        }
    }
}
