/*
 * Shows one day's appointments as a vertical list whose rows are built from one of two cell
 * templates. The constructor binds the view to a DayViewModel, fills the list from its
 * ThisDaysAppointments, and picks the template from the type of the parent view model:
 * slot-booking pages get the schedule layout and all other parents get the standard layout.
 * Messages from the day model clear the list while appointments load and refill it when they
 * finish. A tapped row is passed to the parent view model's SelectedAppointment, and only
 * appointment-control parents have the row deselected afterwards.
 */
using System;
using Xamarin.Forms;
using ELLERA.Common.ValueConverters;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Models;
using Common.Controls;
using ELLERA.Common.Helpers;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    class DayView : StackLayout
    {
        /// <summary>
        /// Fixed row height for the standard template: 30 on phones and 40 on other idioms. The
        /// schedule template leaves the list's row height unset.
        /// </summary>
        private int RowHeight = Device.Idiom == TargetIdiom.Phone ? 30 : 40;

        /// <summary>
        /// Kept so the selection handler can push the tapped appointment to the page that owns this
        /// day.
        /// </summary>
        private BaseViewModel<AppointmentInfo> parentViewModel;

        public DayView(BaseViewModel<AppointmentInfo> parentsViewModel, DayViewModel dayViewModel)
        {
            parentViewModel = parentsViewModel;
            // The binding context is the day model, and the message handlers below compare senders
            // against it to tell this day apart from others.
            BindingContext = dayViewModel;

            var bkgrdBlue = Color.DateListHeaderBackground.ToFormsColor();
            
            Orientation = StackOrientation.Vertical;

			var dayOfWeekLabel = new Label
			{
                TextColor = Xamarin.Forms.Color.Silver
			};

            dayOfWeekLabel.SetBinding(Label.TextProperty, "ThisDayViewHeaderLabel");

            // The initial source is read once here; after that, the AppointmentsLoaded handler
            // resets it rather than relying on a binding.
            var lvDayOfWeek = new ApptListView
                {
                    ItemsSource = ((DayViewModel)BindingContext).ThisDaysAppointments,
                    BackgroundColor = Color.White.ToFormsColor()
                };

            // Slot pages get the schedule template, which has auto-height rows, so the fixed
            // RowHeight is applied only in the other branch.
            if (parentsViewModel is AppointmentSlotsPageViewModel)
                lvDayOfWeek.ItemTemplate = LoadScheduleApptTemplate();
            else
            {
                lvDayOfWeek.RowHeight = RowHeight;
                lvDayOfWeek.ItemTemplate = LoadTemplate();
            }

            // Subscribing with a null source accepts messages from every DayViewModel, so the
            // sender check makes each day view react only to its own model. Clearing the source
            // during loading keeps the list from showing stale rows.
            MessagingCenter.Subscribe<DayViewModel>(this, "AppointmentsLoading", sender =>
            {
                if (sender == BindingContext as DayViewModel)
                {
                    lvDayOfWeek.ItemsSource = null;
                }
            }, null);
            // After loading, the source is reassigned from the model and any leftover selection is
            // dropped so no row stays highlighted.
            MessagingCenter.Subscribe<DayViewModel>(this, "AppointmentsLoaded", sender =>
            {
                if (sender == BindingContext as DayViewModel)
                {
                    lvDayOfWeek.ItemsSource = (BindingContext as DayViewModel).ThisDaysAppointments;
                    lvDayOfWeek.SelectedItem = null;
                }
            }, null);

            lvDayOfWeek.ItemSelected += lvDayOfWeek_ItemSelected;
            Children.Add(lvDayOfWeek);
        }

        /// <summary>
        /// Runs on every selection change, including the null change raised when this handler
        /// clears the selection, which the null check then ignores.
        /// </summary>
        void lvDayOfWeek_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Appointment-control parents take the selection and then fall through to the
                // deselect below. Slot parents return early, so the chosen slot stays highlighted.
                // For any other parent type, the row is only deselected. A selected item that is
                // not an AppointmentInfo is passed on as null.
                if (parentViewModel is AppointmentControlViewModel)
                    ((AppointmentControlViewModel)parentViewModel).SelectedAppointment = e.SelectedItem as AppointmentInfo;
                else if (parentViewModel is AppointmentSlotsPageViewModel)
                {
                    ((AppointmentSlotsPageViewModel)parentViewModel).SelectedAppointment = e.SelectedItem as AppointmentInfo;
                    return;
                }
                ((ListView)sender).SelectedItem = null; //deselect row after transfer to viewmodel

            }
        }

        /// <summary>
        /// Binds the given property through a fresh AppointmentColorConverter. It is used for text
        /// colours, the colour swatch and row backgrounds.
        /// </summary>
        void BindApptColor(View ctl, BindableProperty prop, string path)
        {
            ctl.SetBinding(prop,
                           path,
                           converter: new AppointmentColorConverter());
        }

        /// <summary>
        /// Builds the standard row. The factory runs once per created cell, so each cell gets its
        /// own controls and converters, and the system check at creation time is re-read for every
        /// cell.
        /// </summary>
        DataTemplate LoadTemplate()
        {
            var template = new DataTemplate(
            () =>
            {
                // Phones use the wide separator image and other idioms use the narrow one. The
                // separator is a 2-unit-high strip above each row.
                var separator = new Image
                {
                    Source = Device.Idiom == TargetIdiom.Phone ? ImageSource.FromFile("apptseparatorwide.png") : ImageSource.FromFile("apptseparator.png"),
                    HeightRequest = 2d
                };
                // The reversed IsPreviousApptTimeTheSame flag hides the separator when this
                // appointment has the same time as the one before it.
                separator.SetBinding(IsVisibleProperty, "IsPreviousApptTimeTheSame",
                                                converter: new ReverseBooleanConverter());

                var startTimeLabel = new Label
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    XAlign = TextAlignment.End
                };
                if (Device.Idiom == TargetIdiom.Phone)
                    startTimeLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                startTimeLabel.SetBinding(Label.TextProperty, "Start");
                // Opacity follows the same reversed flag, so the start time fades out on a row
                // that repeats the previous row's time.
                startTimeLabel.SetBinding(OpacityProperty, "IsPreviousApptTimeTheSame",
                                                converter: new ReverseBooleanConverter());

                var apptDescriptionLabel = new Label
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                if (Device.Idiom == TargetIdiom.Phone)
                    apptDescriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                apptDescriptionLabel.SetBinding(Label.TextProperty, "PatientName");

                // For this system value, the start time and patient name take their colour from
                // the appointment instead of staying black.
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Tsheets)
                {
                    BindApptColor(startTimeLabel, Label.TextColorProperty, nameof(AppointmentInfo.AppointmentTextColor));
                    BindApptColor(apptDescriptionLabel, Label.TextColorProperty, nameof(AppointmentInfo.AppointmentTextColor));
                }

                var checkIntakes = new Image
                {
                    Source = ImageSource.FromFile("icon_pi_complete.png"),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Opacity comes straight from the IntakeDone flag, and the billing icon below
                // follows ChargesSent in the same way.
                checkIntakes.SetBinding(OpacityProperty, "IntakeDone");
                var checkClaims = new Image
                {
                    Source = ImageSource.FromFile("icon_bill_complete.png"),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                checkClaims.SetBinding(OpacityProperty, "ChargesSent");

                // Icons and the swatch are 20 units on every platform. The corner radius is 10 on
                // iOS and Windows Phone and 20 on Android, in OnPlatform's iOS, Android, Windows
                // Phone order.
                var checkSize = Device.OnPlatform(20, 20, 20);
                var circleSize = Device.OnPlatform(10, 20, 10);
                var eligibilityIcon = new Image
                {
                    HeightRequest = checkSize,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The eligibility image is chosen by the converter from EligibilityStatus and
                // shown only for rows flagged IsRealAppointment.
                eligibilityIcon.SetBinding(Image.SourceProperty, "EligibilityStatus", converter: new EligibilityImageSourceConverter(""));
                eligibilityIcon.SetBinding(IsVisibleProperty, "IsRealAppointment");

                // Wraps the start time so it pushes to the right edge of its fixed-width column.
                var wrap = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = 0,
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                wrap.Children.Add(startTimeLabel);

                // Colour swatch holding the appointment's colour. It is hidden later when the
                // whole row is tinted instead.
                var color = new RoundedBoxView
                {
                    WidthRequest = checkSize,
                    HeightRequest = checkSize,
                    CornerRadius = circleSize,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                BindApptColor(color, RoundedBoxView.ColorProperty, nameof(AppointmentInfo.AppointmentColor));

                var wrap2 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Start,
                    Padding = 0,
                    Spacing = 0
                };
                wrap2.Children.Add(apptDescriptionLabel);
                // Eleven columns in one row that is 18 units high on phones and 28 elsewhere.
                // Content sits in the even columns 0, 2, 4, 6, 8 and 10. The odd columns are fixed
                // gaps of 0 or 5 units, column 2 is a fixed 55 units for the time, and the star
                // column 6 gives the patient name all the remaining width.
                var textWrap = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = {
                        new RowDefinition {
                            Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 18 : 28)
                        }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(0) },
                        new ColumnDefinition {
                            Width = new GridLength(55)
                        },
                        new ColumnDefinition { Width = new GridLength(5) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(5) },
                        new ColumnDefinition {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition { Width = new GridLength(5) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(5) },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    ColumnSpacing = 1,
                    RowSpacing = 0,
                    Padding = 0
                };
                // Icon in col #0
                textWrap.Children.Add(eligibilityIcon, 0, 0);
                // Start time in col #2
                textWrap.Children.Add(wrap, 2, 0);
                // Color swatch in col #4
                textWrap.Children.Add(color, 4, 0);
                // Patient details in col #6
                textWrap.Children.Add(wrap2, 6, 0);
                // The completion icons get the same 20-unit height as the eligibility icon, so the
                // row's icons line up.
                checkIntakes.HeightRequest = checkSize;
                // Intakes checkbox in col #8
                textWrap.Children.Add(checkIntakes, 8, 0);
                checkClaims.HeightRequest = checkSize;
                // Bills checkbox in col #10
                textWrap.Children.Add(checkClaims, 10, 0);

                var cellWrap = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = textWrap
                };
                // Outer padding is 2 horizontally and 5 vertically around the grid.
                var wrapper = new StackLayout
                {
                    Padding = new Thickness(2, 5),
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical
                };
                wrapper.Children.Add(cellWrap);
                // In this system mode, the row body and separator are tinted with the appointment
                // colour, which makes the small swatch redundant, so it is hidden.
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Tsheets)
                {
                    BindApptColor(wrapper, BackgroundColorProperty, nameof(AppointmentInfo.AppointmentColor));
                    BindApptColor(separator, BackgroundColorProperty, nameof(AppointmentInfo.AppointmentColor));
                    color.IsVisible = false;
                }

                // The cell stacks the separator above the row. Its background is the light grey
                // app colour on iOS and transparent on Android and Windows Phone.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        BackgroundColor = Device.OnPlatform(Color.LightGreyBackground.ToFormsColor(),
                                                            Xamarin.Forms.Color.Transparent,
                                                            Xamarin.Forms.Color.Transparent),
                        Spacing = 0,
                        Padding = 0,
                        Children = { separator, wrapper }
                    }
                };
            });

            return template;
        }

        /// <summary>
        /// Builds the two-line row used on slot-booking pages. Colour and opacity come from whether
        /// the slot is in use, and there are no completion icons.
        /// </summary>
        DataTemplate LoadScheduleApptTemplate()
        {
            var template = new DataTemplate(
            () =>
            {
                var separator = new Image
                {
                    Source = ImageSource.FromFile("apptseparatorwide.png"),

                    HeightRequest = 2d
                };
                // The same reversed flag as in the standard template hides the separator, and
                // below it fades the start time, for rows that repeat the previous time.
                separator.SetBinding(IsVisibleProperty, "IsPreviousApptTimeTheSame", converter: new ReverseBooleanConverter());

                var startTimeLabel = new Label
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    XAlign = TextAlignment.End
                };
                if (Device.Idiom == TargetIdiom.Phone)
                    startTimeLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                startTimeLabel.SetBinding(Label.TextProperty, "Start");
                startTimeLabel.SetBinding(OpacityProperty, "IsPreviousApptTimeTheSame", converter: new ReverseBooleanConverter());

                var apptDescriptionLabel = new Label
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                if (Device.Idiom == TargetIdiom.Phone)
                    apptDescriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                // Shows LongPatientName rather than the PatientName used by the standard template.
                apptDescriptionLabel.SetBinding(Label.TextProperty, "LongPatientName");

                // The secondary text lines use Micro size on iOS and Small on Android and Windows
                // Phone.
                var smallLabelSize = Device.OnPlatform<NamedSize>(NamedSize.Micro, NamedSize.Small, NamedSize.Small);

                // Right-aligned column holding the start time with the appointment's Duration
                // beneath it.
                var co0 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = 0,
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                co0.Children.Add(startTimeLabel);
                var duration = new Label { Font = Font.SystemFontOfSize(smallLabelSize), HorizontalOptions = LayoutOptions.End, LineBreakMode = LineBreakMode.NoWrap };
                duration.SetBinding(Label.TextProperty, "Duration");
                co0.Children.Add(duration);
                // Every platform gets the same value: a 5-unit-wide colour bar, 30 units tall (5 ×
                // 6). Its corner radius is 0, so it draws as a square-cornered strip. The
                // eligibility icon is 25 units tall (5 × 5).
                var widthDimension = Device.OnPlatform(5, 5, 5);
                var colorHeightRequest = Device.OnPlatform(0, 0, 0);
                var color = new RoundedBoxView
                {
                    WidthRequest = widthDimension,
                    HeightRequest = widthDimension * 6,
                    CornerRadius = colorHeightRequest,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                BindApptColor(color, RoundedBoxView.ColorProperty, nameof(AppointmentInfo.AppointmentColor));

                var eligibilityIcon = new Image
                {
                    HeightRequest = widthDimension * 5
                };
                eligibilityIcon.SetBinding(Image.SourceProperty, "EligibilityStatus", converter: new EligibilityImageSourceConverter(""));
                eligibilityIcon.SetBinding(IsVisibleProperty, "IsRealAppointment");

                // Left column holding the patient name with AppointmentLine2 beneath it.
                var c3 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Start,
                    Padding = 0,
                    Spacing = 0
                };
                c3.Children.Add(apptDescriptionLabel);
                var additionalLabel = new Label { Font = Font.SystemFontOfSize(smallLabelSize),HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.NoWrap };
                additionalLabel.SetBinding(Label.TextProperty, "AppointmentLine2");
                c3.Children.Add(additionalLabel);

                // Seven columns in one auto-height row: the 55-unit time column, the colour bar,
                // the eligibility icon and the star-width text column, separated by 5-unit gaps.
                // The auto height lets the two-line content set the row height.
                var r1 = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(55) },
                        new ColumnDefinition { Width = new GridLength(5) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(5) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(5) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnSpacing = 1,
                    RowSpacing = 0,
                    Padding = 0,
                };
                r1.Children.Add(co0, 0, 0);
                r1.Children.Add(color, 2, 0);
                r1.Children.Add(eligibilityIcon, 4, 0);
                r1.Children.Add(c3, 6, 0);

                var co1 = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = r1
                };
                // Padding is 10 horizontally and 5 vertically, with 5 units between stacked
                // children.
                var wrapper = new StackLayout
                {
                    Padding = new Thickness(10, 5),
                    Spacing = 5,
                    Orientation = StackOrientation.Vertical
                };

                wrapper.Children.Add(co1);

                // IsSlotInUse drives the row background and, on the next binding, its opacity
                // through the two slot converters, so a taken slot and a free slot look different.
                wrapper.SetBinding(VisualElement.BackgroundColorProperty, "IsSlotInUse",
                                                converter: new SlotsBackgroundConverter());

                wrapper.SetBinding(VisualElement.OpacityProperty, "IsSlotInUse",
                                                converter: new SlotsOpacityConverter());

                // Same cell structure as the standard template, except that the root background is
                // transparent on every platform.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        BackgroundColor = Device.OnPlatform(Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Transparent),
                        Spacing = 0,
                        Padding = 0,
                        Children = { separator, wrapper }
                    }
                };
            });

            return template;
        }
    }
}
