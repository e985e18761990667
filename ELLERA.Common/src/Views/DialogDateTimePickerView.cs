/*
 * Builds the body of a dialog for choosing a date and a time, and sends both choices back to the
 * view model through two-way bindings to "DateValue" and "TimeValue". LoadContentStack creates a
 * one-row grid and places the two pickers side by side in its middle column. It then appends the
 * grid to ContentStack.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    public class DialogDateTimePickerView : DialogBaseView
    {
        public DialogDateTimePickerView(string viewModelName) : base(viewModelName, true, true, true)
        {
        }

        public override void LoadContentStack()
        {
            // A single 48-unit row. The two outer 10-unit columns act as side margins, and the
            // star column between them takes the remaining width.
            var grid = new Grid()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(48.0, GridUnitType.Absolute) }
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(10.0, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10.0, GridUnitType.Absolute) }
                    },
                ColumnSpacing = 1.0,
                RowSpacing = 1.0,
                Padding = 0.0,
                BackgroundColor = Color.White.ToFormsColor()
            };

            // The horizontal orientation puts the date picker to the left of the time picker.
            var verticalStacklayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var dateValueDatePicker = new DatePicker
            {
                Format = "d",
                BackgroundColor = Color.White.ToFormsColor(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 130.0
            };

            dateValueDatePicker.SetBinding(DatePicker.DateProperty, new Binding(GetPropertyName("DateValue"), BindingMode.TwoWay));

            verticalStacklayout.Children.Add(dateValueDatePicker);

            var timeValueTimePicker = new TimePicker
            {
                Format = "t",
                BackgroundColor = Color.White.ToFormsColor(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Because the binding is two-way, a time the user picks is written to TimeValue, and a
            // change to TimeValue in the view model moves the picker.
            timeValueTimePicker.SetBinding(TimePicker.TimeProperty, new Binding(GetPropertyName("TimeValue"), BindingMode.TwoWay));

            verticalStacklayout.Children.Add(timeValueTimePicker);

            // Column 1, row 0 is the star column between the two margins.
            grid.Children.Add(verticalStacklayout, 1, 0);

            ContentStack.Children.Add(grid);
        }
    }
}
