/*
 * Builds a week strip: a toolbar with a Today button, a hidden selected-day label, a month caption
 * and a View Month button, above a row of seven tappable day cells. Every control binds by path to
 * a WeekDayPickerViewModel built from the constructor's callback, which supplies the commands, the
 * month text and each day's header and number. Each cell's header color and highlight circle are
 * bound to that day's number through converters that also receive the hidden label, whose Text
 * tracks SelectedDay. On each size change the view switches the view model between long and short
 * day names and resizes the cells.
 */
using Xamarin.Forms;
using Common.Controls;
using System;
using ELLERA.Common.ValueConverters;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Helpers;

namespace ELLERA.Common.Views
{
    public class WeekDayPicker : ContentView
    {
        /// <summary>
        /// Sets the font size of the month caption in the toolbar; both branches give Large, so
        /// every idiom uses the same size.
        /// </summary>
        public static readonly NamedSize LabelFontSize = Device.Idiom == TargetIdiom.Tablet ? NamedSize.Large : NamedSize.Large;

        /// <summary>
        /// Invisible label whose Text is bound to SelectedDay; every day cell's color and circle
        /// bindings get it as their converter parameter.
        /// </summary>
        internal Label HackeySelectedDay;

        public WeekDayPicker(Action<DateTime> callback)
        {
            // Controls added below inherit this context, so each binding path in this class
            // resolves against this view model.
            BindingContext = new WeekDayPickerViewModel(callback);
            // The outer grid has eight rows and three columns: the toolbar sits in the 35-unit row
            // 1, the days in auto-sized row 3, and star row 6 absorbs the leftover height; columns
            // 0 and 2 are 5-unit margins.
            var everything = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) }
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
            };
            var lRCToolbarView = new LRCToolbarViewSL(true, false, true)
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            var todayButton = new Button { Text = "Today", Font = Font.SystemFontOfSize(NamedSize.Small) };
            todayButton.SetBinding(Button.CommandProperty, "TodayCommand");
            lRCToolbarView.AddToobarView(todayButton, LRCPosition.Left);
            {
                // This label must be created before CreateAClickDay runs, because each cell
                // captures this reference as its converter parameter; built later, the converters
                // would get null.
                HackeySelectedDay = new Label { IsVisible = false };
                HackeySelectedDay.SetBinding(Label.TextProperty, "SelectedDay");
                lRCToolbarView.AddToobarView(HackeySelectedDay, LRCPosition.Left);
                var label2 = new Label
                {
                    Font = Font.SystemFontOfSize(LabelFontSize),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                label2.SetBinding(Label.TextProperty, "CurrentMonth");
                lRCToolbarView.AddToobarView(label2, LRCPosition.Center);
            }
            var viewMonthButton = new Button { Text = "View Month", Font = Font.SystemFontOfSize(NamedSize.Small), WidthRequest = 90 };
            viewMonthButton.SetBinding(Button.CommandProperty, "OpenCalendarCommand");
            lRCToolbarView.AddToobarView(viewMonthButton, LRCPosition.Right);
            // The toolbar spans column 1, row 1, and as the first child it becomes Children[0] of
            // the outer grid.
            everything.Children.Add(lRCToolbarView, 1, 2, 1, 2);
            // The grid has fifteen columns: 15-unit gutters at both ends and seven equal star
            // columns at the even indices 2 to 14, separated by 5-unit spacers.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) },
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
            };
            // Day offset n goes into column 2n, so offsets 1 to 7 fill the star columns 2 to 14.
            grid.Children.Add(CreateAClickDay(1), 2, 0);
            grid.Children.Add(CreateAClickDay(2), 4, 0);
            grid.Children.Add(CreateAClickDay(3), 6, 0);
            grid.Children.Add(CreateAClickDay(4), 8, 0);
            grid.Children.Add(CreateAClickDay(5), 10, 0);
            grid.Children.Add(CreateAClickDay(6), 12, 0);
            grid.Children.Add(CreateAClickDay(7), 14, 0);
            // As the second child of the outer grid, this row becomes Children[1], the index
            // OnSizeAllocated reads it from.
            everything.Children.Add(grid, 1, 2, 3, 4);
            Content = everything;
        }

        /// <summary>
        /// Builds one day cell from its offset; for offset 3 the bound paths are "Day3ColumnHeader"
        /// and "Day3Number".
        /// </summary>
        StackLayout CreateAClickDay(int dayoffset)
        {
            var columnHeaderPath = "Day" + dayoffset.ToString() + "ColumnHeader";
            var dayNumPath = "Day" + dayoffset.ToString() + "Number";

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 40,
            };
            {
                var label = new Label
                {
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                label.SetBinding(Label.TextProperty, columnHeaderPath);
                // The color is bound to the day's number, not its header, with the hidden
                // selected-day label passed to the converter as its parameter.
                BindTextColor(label, Label.TextColorProperty, dayNumPath, HackeySelectedDay);
                stackLayout.Children.Add(label);
                // Platform size for the circle: 30 on iOS, 40 on Android, 20 on Windows Phone; the
                // cell grid's row height below uses the same values.
                var size = Device.OnPlatform(iOS: 30, Android: 40, WinPhone: 20);

                // A single row and column, so the circle and the number label added below share
                // cell (0,0) and the number is drawn over the circle.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions = {
                        new RowDefinition{Height = new GridLength(Device.OnPlatform(iOS: 30, Android: 40, WinPhone: 20),GridUnitType.Absolute) }},
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) } },
            };
                // On Android the radius 50 exceeds half of size 40; on iOS 15 is exactly half of
                // 30.
                var cornerRadius = Device.OnPlatform(iOS: 15, Android: 50, WinPhone: 10);
                var rv1 = new RoundedBoxView
                {
                    WidthRequest = size,
                    HeightRequest = size,
                    CornerRadius = cornerRadius,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Color = Xamarin.Forms.Color.FromRgb(22, 160, 134),
                };

                // The highlight circle's visibility comes from the day number and the hidden label
                // through DayRBVVisibleConverter.
                BindRBVVisible(rv1, VisualElement.IsVisibleProperty, dayNumPath, HackeySelectedDay);
                grid.Children.Add(rv1, 0, 0);

                var label2 = new Label
                {
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                label2.SetBinding(Label.TextProperty, dayNumPath);
                grid.Children.Add(label2, 0, 0);
                // The cell is 14 units wider than the circle, for example 54 on Android;
                // OnSizeAllocated later overwrites this WidthRequest.
                stackLayout.WidthRequest = size + 14;
                stackLayout.Children.Add(grid);
            }
            var tapGestureRecognizer = new TapGestureRecognizer();
            // A tap runs DaySelectedCommand with this cell's current day number as its parameter.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "DaySelectedCommand");
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, dayNumPath);
            stackLayout.GestureRecognizers.Add(tapGestureRecognizer);

            return stackLayout;
        }

        void BindTextColor(View ctl, BindableProperty prop, string path, Label hackeySelectedDay)
        {
            // The fourth argument of this Binding constructor is the converter parameter; the
            // source stays the inherited BindingContext.
            var txtBinding = new Binding(path, BindingMode.OneWay, new DayColorConverter(), hackeySelectedDay);
            ctl.SetBinding(prop, txtBinding);

        }

        void BindRBVVisible(View ctl, BindableProperty prop, string path, Label hackeySelectedDay)
        {
            // Same pattern as BindTextColor, but the converted value sets the element's
            // visibility.
            var txtBinding = new Binding(path, BindingMode.OneWay, new DayRBVVisibleConverter(), hackeySelectedDay);
            ctl.SetBinding(prop, txtBinding);

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // This size rule differs from the one in CreateAClickDay: iOS uses 30 on tablets and
            // 40 on phones, Android 40, Windows Phone 20.
            double size = Device.OnPlatform(iOS: Device.Idiom == TargetIdiom.Tablet ? 30 : 40, Android: 40, WinPhone: 20);
            var content = Content as Grid;
            // Assumes Content is the outer Grid and that the day row is its second child, as the
            // constructor adds them in that order.
            var gridWithAllTheDays = content.Children[1] as Grid;
            // Below a width of 730, short day names are used and each cell gets WidthRequest size
            // + 10; on Android at width 600, each cell requests 50.
            if (width < 730)
            {
                ((WeekDayPickerViewModel)BindingContext).UseLongDayNames = false;
                foreach (VisualElement e in gridWithAllTheDays.Children)
                {
                    e.WidthRequest = size + 10;
                }
            }
            else
            {
                ((WeekDayPickerViewModel)BindingContext).UseLongDayNames = true;
                foreach (VisualElement e in gridWithAllTheDays.Children)
                {
                    // -1 clears the width request, so each cell takes its own measured size in its
                    // star column.
                    e.WidthRequest = -1;
                }
            }
        }
    }
}
