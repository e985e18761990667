/*
 * Builds a week view drawn over a dimmed full-screen backdrop. It holds a header with the bound
 * month title and a Done button, a full-width rule, a row of seven day headers with previous and
 * next arrows, and a list whose rows place one appointment button under each day. The view keeps
 * no state of its own: a WeekAtAGlanceViewModel created in the constructor holds it. Labels bind
 * to that view model's properties by path, while the arrows, backdrop taps and appointment buttons
 * are given its commands directly. The day header grid and each list row's grid use the same
 * 18-column layout, so buttons fall under their headers. A loading view covers the panel, and
 * width changes switch the view model between long and short day names.
 */
using ELLERA.Common.Models;
using ELLERA.Common.ValueConverters;
using ELLERA.Common.ViewModels;
using System;
using Xamarin.Forms;
using Color = ELLERA.Common.Helpers.Color;
using ImageButton = global::Common.Controls.ImageButton;

namespace ELLERA.Common.Views
{
    /// <summary>
    /// ContentView whose constructor always sets BindingContext to a WeekAtAGlanceViewModel; the
    /// casts to that type throughout the class rely on nothing replacing it afterwards.
    /// </summary>
    class WeekAtAGlanceView : ContentView
    {
        /// <summary>
        /// Uses an as-cast, so it yields null rather than throwing when the binding context is not
        /// a BaseViewModel.
        /// </summary>
        BaseViewModel ViewModel => BindingContext as BaseViewModel;

        /// <summary>
        /// The callback is handed straight to the view model; nothing in this view invokes it.
        /// </summary>
        public WeekAtAGlanceView(Action<AppointmentInfo> callback)
        {
            // Must run before everything below, because every command lookup and every SetBinding
            // path that follows resolves against this context, and child views inherit it once
            // they are placed in Content.
            BindingContext = new WeekAtAGlanceViewModel(callback);

            // Full-screen backdrop of 40% opaque black with a blue outline; it is added to the
            // relative layout first, so it is drawn beneath the panel.
            var boundary = new Frame
            {
                Content = new Label { Text = "" },
                OutlineColor = Xamarin.Forms.Color.FromRgb(6, 104, 207),
                BackgroundColor = Xamarin.Forms.Color.FromRgba(0, 0, 0, .40f),
                HasShadow = true
            };

            // Taps anywhere on the backdrop are delivered to the view model's
            // IgnoreGestureCommand.
            boundary.GestureRecognizers.Add(new TapGestureRecognizer { Command = (BindingContext as WeekAtAGlanceViewModel).IgnoreGestureCommand });

            // Outer header grid: the 10-unit rows and columns are margins, column 1 is 45 wide,
            // and rows 1 to 3 hold the toolbar, the rule and the day headers in that order.
            var grid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(10) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(10) },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = new GridLength(45) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(10) }
                },

                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Color.SearchBackground.ToFormsColor()
            };

            // Toolbar with the month title in its center slot and the Done button in its right
            // slot; the constructor flags are passed through as given.
            var midheader = new LRCToolbarView<WeekAtAGlanceViewModel>(BindingContext as WeekAtAGlanceViewModel, true, false, true)
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            var monthText = new Label
            {
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The path resolves against the inherited view model, so the title follows
            // CurrentMonth whenever that property raises a change.
            monthText.SetBinding(Label.TextProperty, "CurrentMonth");
            midheader.AddToobarView(monthText, LRCPosition.Center);

            var done = new Button
            {
                Text = "Done",
            };
            // Bound by path rather than assigned like the other commands, but it resolves against
            // the same view model.
            done.SetBinding(Button.CommandProperty, "DoneWAAGCommand");
            midheader.AddToobarView(done, LRCPosition.Right);
            // The Add(view, left, right, top, bottom) overload takes exclusive end indices, so the
            // toolbar spans columns 1 and 2 of row 1 and leaves both margin columns empty.
            grid.Children.Add(midheader, 1, 3, 1, 2);

            // A run of underscores far wider than any screen; NoWrap clips it at the grid edge
            // instead of wrapping it, which yields a single full-width rule.
            var divider = "_______________________________________________________________________________________________________________________________________________________________________________________________________________________________________";
            var dividerbar = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.GridHeaderTextColor.ToFormsColor(),
                Text = divider
            };
            // Spans columns 0 to 3 of row 2, so the rule crosses the margin columns too.
            grid.Children.Add(dividerbar, 0, 4, 2, 3);

            // Day header grid. Column 0 is 45 wide; after it, 5-unit gutters alternate with star
            // columns, day content sits at even indexes 2 through 14, and a 15-unit column closes
            // the row. Device.OnPlatform takes iOS, Android and Windows Phone values in that
            // order, so the row is 20, 40 or 20 high.
            var datebargrid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength((int) Device.OnPlatform(20, 40, 20)) }
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(45) },
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(15) }
                },

                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
            };

            // Toolbar for the first day column, so the previous arrow and the day 1 label share
            // one grid cell.
            var dayborder0 = new LRCToolbarView<WeekAtAGlanceViewModel>(BindingContext as WeekAtAGlanceViewModel, true, false, true)
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var previousDay = new Image
            {
                Source = Device.OnPlatform(ImageSource.FromFile("left_arrow_595959.png"),
                                           ImageSource.FromFile("left_arrow_595959.png"),
                                           ImageSource.FromFile("left_arrow_595959.png")),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Tapping the left arrow runs LeftDateSelectedCommand; the header texts change only
            // through the Day1ColumnHeader to Day7ColumnHeader bindings.
            previousDay.GestureRecognizers.Add(new TapGestureRecognizer { Command = (BindingContext as WeekAtAGlanceViewModel).LeftDateSelectedCommand });
            dayborder0.AddToobarView(previousDay, LRCPosition.Left);
            // MiddleTruncation keeps both ends of a header readable when its star column is
            // narrower than the text.
            var day1 = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            day1.SetBinding(Label.TextProperty, "Day1ColumnHeader");

            dayborder0.AddToobarView(day1, LRCPosition.Center);
            // The two-argument Add places the toolbar at column 2, row 0.
            datebargrid.Children.Add(dayborder0, 2, 0);

            var day2 = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            day2.SetBinding(Label.TextProperty, "Day2ColumnHeader");

            // Days 2 to 6 go straight into columns 4, 6, 8, 10 and 12 without a toolbar wrapper,
            // since they carry no arrows.
            datebargrid.Children.Add(day2, 4, 0);

            var day3 = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            day3.SetBinding(Label.TextProperty, "Day3ColumnHeader");

            datebargrid.Children.Add(day3, 6, 0);

            var day4 = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            day4.SetBinding(Label.TextProperty, "Day4ColumnHeader");

            datebargrid.Children.Add(day4, 8, 0);

            var day5 = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            day5.SetBinding(Label.TextProperty, "Day5ColumnHeader");

            datebargrid.Children.Add(day5, 10, 0);

            var day6 = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            day6.SetBinding(Label.TextProperty, "Day6ColumnHeader");

            datebargrid.Children.Add(day6, 12, 0);

            var day7 = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            day7.SetBinding(Label.TextProperty, "Day7ColumnHeader");

            // Mirrors the previous-day arrow and is placed to the right of day 7.
            var nextDay = new Image
            {
                Source = Device.OnPlatform(ImageSource.FromFile("right_arrow_595959.png"),
                                           ImageSource.FromFile("right_arrow_595959.png"),
                                           ImageSource.FromFile("right_arrow_595959.png")),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Tapping the right arrow runs RightDateSelectedCommand.
            nextDay.GestureRecognizers.Add(new TapGestureRecognizer { Command = (BindingContext as WeekAtAGlanceViewModel).RightDateSelectedCommand });


            // Day 7 shares a toolbar with the next arrow, mirroring dayborder0, and the pair goes
            // into column 14.
            var dayborder7 = new LRCToolbarView<WeekAtAGlanceViewModel>(BindingContext as WeekAtAGlanceViewModel, true, false, true)
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            dayborder7.AddToobarView(day7, LRCPosition.Center);
            dayborder7.AddToobarView(nextDay, LRCPosition.Right);
            datebargrid.Children.Add(dayborder7, 14, 0);

            // Spans columns 0 to 3 of row 3, the full width with margins included.
            grid.Children.Add(datebargrid, 0, 4, 3, 4);

            // ItemsSource is assigned once, not bound, so the list keeps the collection instance
            // read here, and updates reach it only through that same object. Each row comes from
            // CreateDTForList.
            var list = new global::Common.Controls.ApptListView
            {
                ItemsSource = (BindingContext as WeekAtAGlanceViewModel).ThisWeeksAppointments,
                BackgroundColor = Color.LightGreyBackground.ToFormsColor(),
                RowHeight = Device.OnPlatform(40, 80, 40),
                HasUnevenRows = true,
                ItemTemplate = CreateDTForList(),
                HeightRequest = 570,
            };

            // Stacks the header grid above the list inside the panel.
            var mainstack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                Children = {
                    grid,        
                    list
                }
            };


            // Panel frame around the header and list, with 5 units of padding and the grid's
            // background color.
            var frame = new Frame
            {
                Content = mainstack,
                Padding = 5,
                OutlineColor = Color.GridAltRowBackground.ToFormsColor(),
                BackgroundColor = Color.SearchBackground.ToFormsColor(),
                HasShadow = true
            };

            // RelativeLayout draws its children in the order they are added, so the backdrop, the
            // panel and the loading view are layered bottom to top.
            var relativeLayout = new RelativeLayout();
            // Pinned at the origin and sized to the parent's width and height, so the backdrop
            // covers the whole view.
            relativeLayout.Children.Add(boundary,
                  Constraint.Constant(0),
                  Constraint.Constant(0),
                  Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width; }),
                  Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Height; }));
            // Centers the panel horizontally: x is 2.5% of the parent width and the width is 95%,
            // so a 1000-wide parent gives x 25, width 950 and 25 free on the right. The top is 60
            // on iOS and 40 elsewhere, and the height of 570 equals the list's HeightRequest.
            relativeLayout.Children.Add(frame,
                  Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width * .05 / 2; }),
                  Constraint.Constant((int)Device.OnPlatform(60, 40, 40)),
                  Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width * .95; }),
                  Constraint.Constant(570));
            // Receives the view model as a BaseViewModel, together with the message text it shows.
            var pleaseWait = new PleaseWaitView(BindingContext as BaseViewModel, "Loading Appointments");
            // Uses the same four constraints as the panel, so the loading view covers exactly the
            // panel area; it is added last, so it sits on top of it.
            relativeLayout.Children.Add(pleaseWait,
                  Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width * .05 / 2; }),
                  Constraint.Constant((int)Device.OnPlatform(60, 40, 40)),
                  Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width * .95; }),
                  Constraint.Constant(570));

            // Setting Content attaches the whole tree, and the children then inherit
            // BindingContext, which is what makes the path bindings resolve.
            Content = relativeLayout;

        }

        /// <summary>
        /// Builds the row template for the list. Each cell it creates takes the list item as its
        /// binding context, so the Start, IsPreviousApptTimeTheSame, NameDayN and IdDayN paths
        /// resolve against that item. The commands are read from this view's view model at the
        /// moment each cell is created.
        /// </summary>
        DataTemplate CreateDTForList()
        {

            // The factory lambda runs for each cell the list creates and produces a fresh set of
            // views every time.
            var dataTeamplate = new DataTemplate(() =>
            {
                var dashSeparator = new Image
                {
                    Source = Device.OnPlatform(ImageSource.FromFile("apptseparatorwide.png"),
                                               ImageSource.FromFile("apptseparatorwide.png"),
                                               ImageSource.FromFile("apptseparatorwide.png")),
                    HeightRequest = 2
                };
                // IsPreviousApptTimeTheSame passes through ReverseBooleanConverter before it
                // drives visibility; the time label below uses the same binding, so the separator
                // and the time are always shown or hidden together.
                dashSeparator.SetBinding(Image.IsVisibleProperty, new Binding("IsPreviousApptTimeTheSame", converter: new ReverseBooleanConverter()));
                // End alignment pushes the time against the gutter that precedes the first day
                // column.
                var linestart = new Label
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    XAlign = TextAlignment.End
                };
                linestart.SetBinding(Label.TextProperty, "Start");
                linestart.SetBinding(Label.IsVisibleProperty, new Binding("IsPreviousApptTimeTheSame", converter: new ReverseBooleanConverter()));

                // Repeats the header grid's 18-column layout, so the button in each star column
                // sits under the matching day header; only the row height differs, 35 instead of
                // 40 on Android.
                var stackgrid = new Grid()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,

                    RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength((int) Device.OnPlatform(20, 35, 20)) }
                        },

                    ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(45) },
                            new ColumnDefinition { Width = new GridLength(5) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(5) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(5) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(5) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(5) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(5) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(5) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(5) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(15) }
                        },

                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0,
                };

                // The time label takes the 45-wide column 0, matching the header grid's first
                // column.
                stackgrid.Children.Add(linestart, 0, 0);

                // Every button shares AppointmentSelectedCommand, and the bound CommandParameter
                // from that day's id field is the only thing that identifies the appointment.
                // BindingContext here is this view's, captured by the lambda, not the cell's item.
                var apptbutton1 = new ImageButton
                {
                    Command = (BindingContext as WeekAtAGlanceViewModel).AppointmentSelectedCommand,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                };
                // Text and parameter come from the item's day 1 fields; days 2 to 7 repeat the
                // pattern in columns 4 through 14.
                apptbutton1.SetBinding(Button.TextProperty, "NameDay1");
                apptbutton1.SetBinding(Button.CommandParameterProperty, "IdDay1");
                // The font is set after the initializer, with the same medium system size on every
                // day button.
                apptbutton1.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None);
                stackgrid.Children.Add(apptbutton1, 2, 0);

                var apptbutton2 = new ImageButton
                {
                    Command = (BindingContext as WeekAtAGlanceViewModel).AppointmentSelectedCommand,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                };
                apptbutton2.SetBinding(Button.TextProperty, "NameDay2");
                apptbutton2.SetBinding(Button.CommandParameterProperty, "IdDay2");
                apptbutton2.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None);
                stackgrid.Children.Add(apptbutton2, 4, 0);

                var apptbutton3 = new ImageButton
                {
                    Command = (BindingContext as WeekAtAGlanceViewModel).AppointmentSelectedCommand,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                };
                apptbutton3.SetBinding(Button.TextProperty, "NameDay3");
                apptbutton3.SetBinding(Button.CommandParameterProperty, "IdDay3");
                apptbutton3.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None);
                stackgrid.Children.Add(apptbutton3, 6, 0);

                var apptbutton4 = new ImageButton
                {
                    Command = (BindingContext as WeekAtAGlanceViewModel).AppointmentSelectedCommand,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                };
                apptbutton4.SetBinding(Button.TextProperty, "NameDay4");
                apptbutton4.SetBinding(Button.CommandParameterProperty, "IdDay4");
                apptbutton4.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None);
                stackgrid.Children.Add(apptbutton4, 8, 0);

                var apptbutton5 = new ImageButton
                {
                    Command = (BindingContext as WeekAtAGlanceViewModel).AppointmentSelectedCommand,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                };
                apptbutton5.SetBinding(Button.TextProperty, "NameDay5");
                apptbutton5.SetBinding(Button.CommandParameterProperty, "IdDay5");
                apptbutton5.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None);
                stackgrid.Children.Add(apptbutton5, 10, 0);

                var apptbutton6 = new ImageButton
                {
                    Command = (BindingContext as WeekAtAGlanceViewModel).AppointmentSelectedCommand,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                };
                apptbutton6.SetBinding(Button.TextProperty, "NameDay6");
                apptbutton6.SetBinding(Button.CommandParameterProperty, "IdDay6");
                apptbutton6.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None);
                stackgrid.Children.Add(apptbutton6, 12, 0);

                var apptbutton7 = new ImageButton
                {
                    Command = (BindingContext as WeekAtAGlanceViewModel).AppointmentSelectedCommand,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                };
                apptbutton7.SetBinding(Button.TextProperty, "NameDay7");
                apptbutton7.SetBinding(Button.CommandParameterProperty, "IdDay7");
                apptbutton7.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None);
                stackgrid.Children.Add(apptbutton7, 14, 0);

                // Wraps the row grid so it can fill and expand horizontally inside the stack
                // below.
                var content = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = stackgrid
                };
                // Insets the row by 10 horizontally and 5 vertically.
                var apptsstack = new StackLayout
                {
                    Padding = new Thickness(10, 5),
                    Spacing = 5,
                    Orientation = StackOrientation.Vertical,
                    Children = {
                        content
                    }
                };

                // The cell stacks the separator above the appointment row; its background is light
                // grey on iOS and transparent on Android and Windows Phone.
                var wrapper = new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        BackgroundColor = Device.OnPlatform(Color.LightGreyBackground.ToFormsColor(), Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Transparent),
                        Spacing = 0,
                        Padding = 0,
                        Children = {
                           dashSeparator,
                           apptsstack
                        }
                    }
                };

                return wrapper;
            });

            return dataTeamplate;
        }


        /// <summary>
        /// Runs on each layout pass with the new size, and the base call comes first so the
        /// standard size handling still happens.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The threshold is 1024: a width of 768 selects short day names, while 1024 and above
            // selects long ones. The property is assigned on every allocation, even when its value
            // does not change.
            if (width < 1024)
                (BindingContext as WeekAtAGlanceViewModel).UseLongDayNames = false;
            else
                (BindingContext as WeekAtAGlanceViewModel).UseLongDayNames = true;
        }

    }

}
