/*
 * Builds a date-picker overlay: a translucent backing frame fills the view, a framed CalendarView
 * is placed over it, and a caret image sits above the calendar. The constructor makes a
 * CalendarSelectorViewModel, which holds the caller's callback, and sets it as the BindingContext.
 * Picking a date or tapping the backing frame runs that view model's
 * SendBackSelectedDateTimeCommand. requestedCalendarWidth feeds the RelativeLayout constraints
 * that size and place the calendar. A "LoginComplete" message sets the selected date back to
 * today.
 */
using System;
using System.Collections.Generic;
using ELLERA.Common.Helpers;
using ELLERA.Common.Pages;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Calendar;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.Views
{
    internal class CalendarSelectorView : ContentView
    {
        /// <summary>
        /// Returns null when BindingContext is not a BaseViewModel, so the casts below depend on
        /// the constructor setting BindingContext first.
        /// </summary>
        private BaseViewModel ViewModel => BindingContext as BaseViewModel;

        private Frame frCalendarSelector { get; set; }

        public Image caratTop;

        /// <summary>
        /// Stays 0 when no width is passed, and the layout constraints read 0 as "use the parent's
        /// width".
        /// </summary>
        public double requestedCalendarWidth;

        /// <summary>
        /// Created when the field is declared, so the constructor and SetCalendarStartDate can use
        /// it straight away.
        /// </summary>
        public CalendarView _calendarView = new CalendarView();

        public CalendarSelectorView(Action<KeyValuePair<int, DateTime>> callback, BaseViewModel parentViewModel,
            DateTime? startingDateTime = null, double? calendarWidth = null)
        {
            if (calendarWidth != null)
                requestedCalendarWidth = calendarWidth.Value;
            var colorDark = Helpers.Color.DarkBackground.ToFormsColor();
            var colorLight = Helpers.Color.LightBackground.ToFormsColor();
            var colorButton = Helpers.Color.ButtonTextColor.ToFormsColor();
            // A null start date falls back to the current moment, so the first displayed month is
            // the current one.
            if (startingDateTime == null)
                startingDateTime = DateTime.Now;
            this._calendarView.DisplayedMonth = startingDateTime.Value;
            // Allows dates from five years before today to five years after today.
            this._calendarView.MinDate = DateTime.Today.AddYears(-5);
            this._calendarView.MaxDate = DateTime.Today.AddYears(5);
            // Must come before the ViewModel casts further down, because those casts read this
            // BindingContext.
            BindingContext = new CalendarSelectorViewModel(startingDateTime.Value, callback);
            // The empty label gives the frame content. The frame is stretched over the whole view
            // as a dimmed background behind the calendar.
            var backingFrame = new Frame
            {
                Content = new Label{Text = ""},
                OutlineColor = Color.FromRgb(r: 6, g: 104, b: 207),
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.4f),
                HasShadow = true
            };
            
            // Tapping the dim area outside the calendar runs the same command as picking a date,
            // so the view model's current SelectedDate is sent back. The command is null if
            // BindingContext is not a CalendarSelectorViewModel.
            backingFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = (BindingContext as CalendarSelectorViewModel)?.SendBackSelectedDateTimeCommand
            });

            var layoutViews = new StackLayout();
            layoutViews.BackgroundColor = colorLight;
            layoutViews.HorizontalOptions = LayoutOptions.CenterAndExpand;

            _calendarView.VerticalOptions = LayoutOptions.Start;
            _calendarView.HorizontalOptions = LayoutOptions.CenterAndExpand;

            // After this binding takes effect, the view model's StartMonthDate decides the
            // displayed month instead of the value assigned above.
            this._calendarView.SetBinding(CalendarView.DisplayedMonthProperty, "StartMonthDate");
            // Stores the picked date on the view model before running the command, so the command
            // reads the new date.
            this._calendarView.DateSelected += (sender, e) =>
            {
                ((CalendarSelectorViewModel)ViewModel).SelectedDate = e;
                ((CalendarSelectorViewModel)ViewModel).SendBackSelectedDateTimeCommand.Execute(null);
                return;
            };

            var calendarDateSelectorToolbarView = new LRCToolbarView<CalendarSelectorViewModel>(BindingContext as CalendarSelectorViewModel, true, false,
                true);
            calendarDateSelectorToolbarView.BackgroundColor = Color.Transparent;
            calendarDateSelectorToolbarView.Padding = 12;

            var iconPrev = new Image
            {
                Source = Device.OnPlatform<ImageSource>(
                    ImageSource.FromFile("arrow_left_24.png"),
                    ImageSource.FromFile("arrow_left_24.png"),
                    ImageSource.FromFile("arrow_left_24.png")),
            };

            iconPrev.VerticalOptions = LayoutOptions.CenterAndExpand;
            iconPrev.HeightRequest = HomePage.TbIconSize;

            iconPrev.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = ((CalendarSelectorViewModel)ViewModel).PreviousMonthCommand,
            });

            var iconNext = new Image
            {
                Source = Device.OnPlatform<ImageSource>(
                    ImageSource.FromFile("arrow_right_24.png"),
                    ImageSource.FromFile("arrow_right_24.png"),
                    ImageSource.FromFile("arrow_right_24.png")),
            };

            iconNext.VerticalOptions = LayoutOptions.CenterAndExpand;
            iconNext.HeightRequest = HomePage.TbIconSize;

            iconNext.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = ((CalendarSelectorViewModel)ViewModel).NextMonthCommand,
            });

            calendarDateSelectorToolbarView.AddToobarView(iconPrev, LRCPosition.Left);
            calendarDateSelectorToolbarView.AddToobarView(iconNext, LRCPosition.Right);

            // Device.OnPlatform takes its values in the order iOS, Android, Windows Phone, so only
            // iOS gets 20 units of top padding.
            this.Padding = new Thickness(0, Device.OnPlatform<int>(20, 0, 0), 0, 0);

            frCalendarSelector = new Frame
            {
                Content = this._calendarView,
                Padding = 5,
                OutlineColor = Color.FromRgb(r: 6, g: 104, b: 207),
                BackgroundColor = Color.White,
                HasShadow = true
            };

            caratTop = new Image
            {
                Source = Device.OnPlatform<ImageSource>(
                    ImageSource.FromFile("CaratTop.png"),
                    ImageSource.FromFile("CaratTop.png"),
                    ImageSource.FromFile("CaratTop.png")),
            };
            var _relativeLayout = new RelativeLayout();
            // Both constraints follow the parent, so the dim layer keeps covering the whole area
            // when the view is resized.
            _relativeLayout.Children.Add(backingFrame,
               xConstraint: Constraint.Constant(0),
               yConstraint: Constraint.Constant(0),
               widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
               heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );
            // Only when a width is given does the calendar get a fixed height, equal to that
            // width, so it is square. Otherwise its height comes from its content.
            if (calendarWidth.HasValue)
            {
                _relativeLayout.Children.Add(frCalendarSelector,
                    xConstraint: Constraint.RelativeToParent(parent =>
                    {
                        // Centres the calendar when it is narrower than the parent. For example, a
                        // parent 768 wide and a requested width of 320 gives 384 - 160 = 224. With
                        // no width, or a parent no wider than the request, it is placed at 0.
                        if (requestedCalendarWidth != 0 && parent.Width > requestedCalendarWidth)
                        {
                            return parent.Width / 2 - requestedCalendarWidth / 2;
                        }
                        else
                        {
                            return 0;
                        }
                    }),
                    yConstraint: Constraint.RelativeToParent(parent =>
                    {
                        // Tablets and desktops always use 100. Phones use 100 when a width is
                        // requested and 163 when it is not.
                        return Device.Idiom != TargetIdiom.Phone ? 100 : (requestedCalendarWidth != 0 ? 100 : (163));
                    }),
                    widthConstraint: Constraint.RelativeToParent(parent => { return requestedCalendarWidth != 0 ? requestedCalendarWidth : parent.Width; }),
                    heightConstraint: Constraint.Constant(requestedCalendarWidth)
                    );
            }
            else
            {
                _relativeLayout.Children.Add(frCalendarSelector,
                    xConstraint: Constraint.RelativeToParent(parent =>
                    {
                        if (requestedCalendarWidth != 0 && parent.Width > requestedCalendarWidth)
                        {
                            return parent.Width / 2 - requestedCalendarWidth / 2;
                        }
                        else
                        {
                            return 0;
                        }
                    }),
                    yConstraint: Constraint.RelativeToParent(parent =>
                    {
                        return Device.Idiom != TargetIdiom.Phone ? 100 : (requestedCalendarWidth != 0 ? 100 : (163));
                    }),
                    widthConstraint: Constraint.RelativeToParent(parent => { return requestedCalendarWidth != 0 ? requestedCalendarWidth : parent.Width; })
                );
            }

            // Centred horizontally using the caret's own current width. Its vertical offset is 140
            // on phones and 77 on other idioms.
            _relativeLayout.Children.Add(caratTop,
                        xConstraint: Constraint.RelativeToParent(parent =>
                        {
                            return parent.Width / 2 - caratTop.Width / 2;
                        }),
                        yConstraint: Constraint.Constant(Device.Idiom == TargetIdiom.Phone ? 140 : 77));
            Content = _relativeLayout;
            
            // The subscription is keyed on this view instance and reacts to any BaseViewModel
            // sending "LoginComplete".
            MessagingCenter.Subscribe<BaseViewModel>(this, "LoginComplete",
                o => { this._calendarView.SelectedDate = DateTime.Today; });
        }

        /// <summary>
        /// Sets the date in two places: the calendar's highlighted selection, and the view model
        /// through SetStartDate. Doing both keeps them in step.
        /// </summary>
        public void SetCalendarStartDate(DateTime selectedDate)
        {
            if (_calendarView != null)
            {
                this._calendarView.SelectedDate = selectedDate;
                ((CalendarSelectorViewModel)this.BindingContext).SetStartDate(selectedDate);
            }
        }
    }
}
