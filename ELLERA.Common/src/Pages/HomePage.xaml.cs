/*
 * Builds the app's main screen in code: a toolbar of navigation icons, an appointment list, a
 * selected-appointment panel and several full-page popup views, all positioned inside one
 * RelativeLayout. The constructor makes a HomePageViewModel the binding context, creates each
 * child view and wires callbacks that write the user's choices back into the view models, such as
 * the selected patient or appointment. It binds each popup wrapper's visibility to a flag on that
 * view model and then calls LoadHomePageControls to place everything. Tablets get a vertical stack
 * with collapsible sections, while other idioms put the appointment list in the left third and the
 * rest to its right. OnAppearing runs setup when no user is authenticated and, only on the first
 * appearance, subscribes to the calendar message and to size changes.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Pages;
using ELLERA.Common.ValueConverters;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Views;
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Pages {
    public class HomePage : BaseContentPage {
        /// <summary>
        /// Font sizes and toolbar icon size are chosen by device idiom; TbIconSize is 46 on a
        /// tablet and 26 otherwise.
        /// </summary>
        public static readonly NamedSize LabelFontSize = Device.Idiom == TargetIdiom.Tablet ? NamedSize.Medium : NamedSize.Medium;
        public static readonly NamedSize IconFontSize = Device.Idiom == TargetIdiom.Tablet ? NamedSize.Small : NamedSize.Small;
        public static readonly int TbIconSize = Device.Idiom == TargetIdiom.Tablet ? 46 : 26;

        /// <summary>
        /// Full-page overlay that LoadHomePageControls adds last, so it sits above every other
        /// child; DisplayOverlay shows or hides it.
        /// </summary>
        StackLayout spBlankOverlay;
        /// <summary>
        /// Root layout of the page; once it is non-null, LoadHomePageControls returns without
        /// rebuilding.
        /// </summary>
        RelativeLayout rl;
        LRCToolbarView<HomePageViewModel> mainTb;
        AppointmentControlView apptControlView;
        ContentView selectedApptView;
        SelectedAppointmentToolbarView selectedApptToolbarView;
        ContentView cvCalendarSelectorView;
        ContentView cvCSVPlaceHolder;
        PatientSearchView patientSearchView;
        /// <summary>
        /// Each placeholder wraps one popup view so its visibility can be bound on the wrapper to a
        /// flag of the page's view model.
        /// </summary>
        ContentView cvPLVPlaceHolder1;
        AddPatientView patientAddView;
        ContentView cvPLVPlaceHolder2;
        WeekAtAGlanceView weekAtAGlanceView;
        EditNotesView editNotesView;

        ContentView cvPLVPlaceHolder3;
        PleaseWaitView pleaseWait;
        /// <summary>
        /// Created only on tablets, and the tablet branch of LoadHomePageControls reads it.
        /// </summary>
        Grid patientDetailsTb;
        ContentView cvPLVPlaceHolder4;
        ContentView cvPLVPlaceHolder5;
        ContentView cvPLVPlaceHolder6;

        /// <summary>
        /// Yields null when the binding context is not a HomePageViewModel.
        /// </summary>
        HomePageViewModel ViewModel => BindingContext as HomePageViewModel;

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // LoggedInUserContext is static, so this checks a login state shared beyond this page;
            // when no one is authenticated the page awaits the view model's setup before going on.
            if (!HomePageViewModel.LoggedInUserContext.IsAuthenticated)
                await (BindingContext as HomePageViewModel).SetupAsync();

            // Resets the view model's busy flag each time the page appears.
            if (ViewModel != null && ViewModel.IsViewModelBusy)
                ViewModel.IsViewModelBusy = false;

            // OnAppearing fires on every return to the page, so this flag keeps the subscription
            // and the SizeChanged handler from being attached more than once.
            if (!isSubscribedToCalendarEvent)
            {
                isSubscribedToCalendarEvent = true;

                // When an AppointmentControlViewModel sends this message, the calendar selector
                // jumps to that view model's SelectedDate; the cast holds because the constructor
                // always builds a CalendarSelectorView here.
                MessagingCenter.Subscribe<AppointmentControlViewModel>(this, "IsCalendarSelectorVisibleChanged", (AppointmentControlViewModel o2) =>
                {
                    (cvCalendarSelectorView as CalendarSelectorView).SetCalendarStartDate(o2.SelectedDate);
                }, null);

                SizeChanged += HomePage_SizeChanged;
                // Called once by hand so the note grid matches the current orientation before any
                // real size change arrives.
                HomePage_SizeChanged(null, null);
            }
        }

        /// <summary>
        /// Icon height for the toolbar buttons; Device.OnPlatform takes iOS, Android and Windows
        /// Phone values in that order, giving 26 on iOS and 24 elsewhere.
        /// </summary>
        double bvSize = Device.OnPlatform(26, 24, 24);

        bool isSubscribedToCalendarEvent;

        public HomePage()
        {
            // Hides the navigation bar; mainTb stands in as the page's toolbar.
            NavigationPage.SetHasNavigationBar(this, false);

            // Must come first: the ViewModel property returns null until this is set, and the icon
            // commands read below would then throw.
            BindingContext = new HomePageViewModel();

            // Any sender that posts this message as a BaseViewModel with a bool shows the overlay
            // for true and hides it for false.
            MessagingCenter.Subscribe<BaseViewModel, bool>(this, "DisplayBlankOverlay", (BaseViewModel sender, bool arg) => {
                DisplayOverlay(arg);
            }, null);

            BackgroundColor = Color.HomePageBorders.ToFormsColor();
            Xamarin.Forms.Color bgColor = Color.DarkBlueBackground.ToFormsColor();

            // Toolbar with left, center and right slots; the views added below fill those slots.
            mainTb = new LRCToolbarView<HomePageViewModel>(BindingContext as HomePageViewModel, true, false, true) {
                BackgroundColor = bgColor
            };

            // Only tablets get a title label in the center slot.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                Label l1 = AppointmentControlView.MakeTitleLabel();
                mainTb.AddToobarView(l1, LRCPosition.Center);
            }

            // Label bound to UserOrProvidername and placed in the left slot; it uses IconFontSize
            // (Small) on tablets and LabelFontSize (Medium) elsewhere.
            Label titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Font = Font.SystemFontOfSize(Device.Idiom == TargetIdiom.Tablet ? IconFontSize : LabelFontSize, FontAttributes.Bold),
                TextColor = Color.White.ToFormsColor(),
            };
            titleLabel.SetBinding(Label.TextProperty, "UserOrProvidername");
            mainTb.AddToobarView(titleLabel, LRCPosition.Left);

            // Icon row: three auto-width columns, and non-tablets add two more, giving five. On
            // tablets refresh, settings and exit take columns 0 to 2; elsewhere calendar, search,
            // refresh, settings and exit take columns 0 to 4.
            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto } },
                ColumnSpacing = Device.Idiom == TargetIdiom.Tablet ? Device.OnPlatform(8, 20, 8) : Device.OnPlatform(20, 30, 20),
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0)
            };

            if (Device.Idiom != TargetIdiom.Tablet)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                Image i1 = new Image()
                {
                    Source = Device.OnPlatform( ImageSource.FromFile("nav_icon_calendar.png"), ImageSource.FromFile("nav_icon_calendar.png"), ImageSource.FromFile("nav_icon_calendar.png")),
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = bvSize
                };
                // The binding replaces the fixed Source with an image picked by
                // ImageButtonSourceConverter from IsWeekAtAGlanceEnabled.
                i1.SetBinding(Image.SourceProperty, "IsWeekAtAGlanceEnabled", BindingMode.Default, new ImageButtonSourceConverter("nav_icon_calendar.png"));
                i1.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ViewModel.WeekAtAGlanceCommand });
                grid.Children.Add(i1, 0, 0);
            }

            Image i2 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("nav_icon_search.png"), ImageSource.FromFile("nav_icon_search.png"), ImageSource.FromFile("nav_icon_search.png")),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = bvSize
            };
            // The search icon is always built and wired, but only non-tablets add it to the row.
            i2.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ViewModel.PatientSelectionCommand });
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                grid.Children.Add(i2, 1, 0);
            }

            Image i3 = new Image()
            {
                Source = Device.OnPlatform( ImageSource.FromFile("reload_24.png"), ImageSource.FromFile("reload_24.png"), ImageSource.FromFile("reload_24.png")),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = bvSize
            };
            i3.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ViewModel.RefreshCommand });
            // Column index depends on idiom: for example refresh sits in column 0 on a tablet and
            // column 2 otherwise, after calendar and search.
            grid.Children.Add(i3, Device.Idiom == TargetIdiom.Tablet ? 0 : 2, 0);

            Image i4 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("nav_icon_settings.png"), ImageSource.FromFile("nav_icon_settings.png"), ImageSource.FromFile("nav_icon_settings.png")),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = bvSize
            };
            i4.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ViewModel.SettingsCommand });
            grid.Children.Add(i4, Device.Idiom == TargetIdiom.Tablet ? 1 : 3, 0);

            Image i5 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("nav_icon_exit.png"), ImageSource.FromFile("nav_icon_exit.png"), ImageSource.FromFile("nav_icon_exit.png")),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = bvSize
            };
            i5.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ViewModel.LogoutCommand });
            grid.Children.Add(i5, Device.Idiom == TargetIdiom.Tablet ? 2 : 4, 0);

            mainTb.AddToobarView(grid, LRCPosition.Right);
            // Padding of 10 on every side of the whole toolbar.
            mainTb.Padding = new Thickness(10, 10, 10, 10);

            // Its binding context is an AppointmentControlViewModel, which later lines cast to and
            // share with the calendar selector, popup lists and edit-notes callback.
            apptControlView = new AppointmentControlView();

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Patient details bar: title in column 0, a star column in 1 that takes the free
                // width, contact button in 2, and collapse/expand in 3.
                patientDetailsTb = new Grid()
                {
                    Padding = new Thickness(0),
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto },  new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto } },
                    ColumnSpacing = Device.OnPlatform(8, 20, 8),
                    RowSpacing = 0
                };
                patientDetailsTb.BackgroundColor = Color.HomePageBorders.ToFormsColor();

                // Picture buttons get their command by name, so the name must match a command on
                // the inherited binding context.
                Image i7 = PlatformUtil.CreatePictureButton("pc_open_centered.png", (int)bvSize, "CollapseCommand", IconFontSize, 0, 10);
                i7.SetBinding(Image.IsVisibleProperty, "IsCollapseVisible");
                patientDetailsTb.Children.Add(i7, 3, 0);

                Image i8 = PlatformUtil.CreatePictureButton("pc_closed_centered.png", (int)bvSize, "ExpandCommand", IconFontSize, 0, 10);
                // Same cell as i7 but with the inverse visibility, so exactly one of collapse or
                // expand shows at a time.
                i8.SetBinding(Image.IsVisibleProperty, "IsCollapseVisible", mode: BindingMode.Default, converter: new ReverseBooleanConverter());
                patientDetailsTb.Children.Add(i8, 3, 0);

                Image i6 = PlatformUtil.CreatePictureButton("pi_icon_contact.png", (int)bvSize, "MakeCallCommand", IconFontSize, 0, 10);
                patientDetailsTb.Children.Add(i6, 2, 0);

                Label l1 = new Label
                {
                    Text = "Patient Details",
                    Font = Font.SystemFontOfSize(LabelFontSize, FontAttributes.Bold),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.End,
                    TextColor = Color.Black.ToFormsColor()
                };
                patientDetailsTb.Children.Add(l1, 0, 0);

                // Tablets use SelectedAppointmentPhoneView and other idioms
                // SelectedAppointmentView; HomePage_SizeChanged casts to SelectedAppointmentView,
                // and it does so only on Desktop.
                selectedApptView = new SelectedAppointmentPhoneView( (HomePageViewModel)BindingContext);
            }
            else
            {
                selectedApptView = new SelectedAppointmentView( (HomePageViewModel)BindingContext);
            }

            // The toolbar shares the selected-appointment view's own view model, so both act on
            // the same appointment.
            selectedApptToolbarView = new SelectedAppointmentToolbarView( selectedApptView.BindingContext as SelectedAppointmentViewModel);

            // The selector reports a picked date through ProcessSelectedDateAsync of the
            // appointment view model and also receives that view model.
            cvCalendarSelectorView = new CalendarSelectorView((apptControlView.BindingContext as AppointmentControlViewModel).ProcessSelectedDateAsync, apptControlView.BindingContext as BaseViewModel);
            cvCSVPlaceHolder = new ContentView() { Content = (View)cvCalendarSelectorView };
            // The wrapper itself sets no binding context, so this flag is read from the page's
            // HomePageViewModel.
            cvCSVPlaceHolder.SetBinding(ContentView.IsVisibleProperty, "IsCalendarSelectorVisible");

            // Picking a patient in search sets the page's SelectedPatientInfo, and the search view
            // model is handed to the home view model.
            patientSearchView = new PatientSearchView((PatientInfo o) => { ViewModel.SelectedPatientInfo = o; });
            ViewModel.MyPatientSearchVM = patientSearchView.BindingContext as PatientSearchViewModel;
            cvPLVPlaceHolder1 = new ContentView() { Content = (View)patientSearchView };
            cvPLVPlaceHolder1.SetBinding(ContentView.IsVisibleProperty, "IsPatientSearchVisible");

            patientAddView = new AddPatientView((PatientInfo o) => { ViewModel.SelectedPatientInfo = o; });
            cvPLVPlaceHolder2 = new ContentView() { Content = (View)patientAddView };
            cvPLVPlaceHolder2.SetBinding(ContentView.IsVisibleProperty, "IsPatientAddVisible");

            // A null appointment means the view closed without a choice; either way the popup is
            // hidden afterwards.
            weekAtAGlanceView = new WeekAtAGlanceView((AppointmentInfo o2) => { if (o2 != null) { ViewModel.SelectedPatientInfo = o2.Patient; } ViewModel.IsWeekAtAGlanceVisible = false; });
            cvPLVPlaceHolder3 = new ContentView() { Content = (View)weekAtAGlanceView };
            cvPLVPlaceHolder3.SetBinding(ContentView.IsVisibleProperty, "IsWeekAtAGlanceVisible");

            // A non-null result becomes the selected appointment of the appointment list's view
            // model, then the edit popup closes.
            editNotesView = new EditNotesView( (AppointmentInfo o2) => { if (o2 != null) { ((AppointmentControlViewModel)apptControlView.BindingContext).SelectedAppointment = o2; } ViewModel.IsEditNotesVisible = false; });
            cvPLVPlaceHolder6 = new ContentView() { Content = (View)editNotesView };
            cvPLVPlaceHolder6.SetBinding(ContentView.IsVisibleProperty, "IsEditNotesVisible");

            // Waiting view tied to the page's view model, showing the text "Loading Data".
            pleaseWait = new PleaseWaitView( BindingContext as BaseViewModel, "Loading Data");

            // Starts hidden until a DisplayBlankOverlay message shows it.
            spBlankOverlay = new BlankOverlayView() { IsVisible = false };

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Tablet-only provider and resource pickers pass their selections to the
                // appointment list's view model.
                AppointmentControlViewModel acVM = apptControlView.BindingContext as AppointmentControlViewModel;

                cvPLVPlaceHolder4 = new ContentView() { Content = (View)new PopupListView<ProviderInfo>(acVM.ProcessSelectedProvidersAsync) };
                cvPLVPlaceHolder4.SetBinding(ContentView.IsVisibleProperty, "IsProviderListVisible");

                cvPLVPlaceHolder5 = new ContentView() { Content = (View)new PopupListView<ResourceInfo>((ObservableCollection<ResourceInfo> selectedRIList) => { acVM.ProcessSelectedResourcesAstync(selectedRIList); }) };
                cvPLVPlaceHolder5.SetBinding(ContentView.IsVisibleProperty, "IsResourceListVisible");
            }

            // Runs last because the layout code positions every view built above.
            LoadHomePageControls();
        }

        void DisplayOverlay(bool displayOverlay)
        {
            spBlankOverlay.IsVisible = displayOverlay;
        }

        /// <summary>
        /// Each time the page activates, the current Android activity's window is set to pan rather
        /// than resize when the soft keyboard opens.
        /// </summary>
        public override void OnPageActivated()
        {
            base.OnPageActivated();

            PlatformUtil.CurrentActivity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustPan);
        }

        /// <summary>
        /// Builds the layout once; the rl check makes later calls return at once.
        /// </summary>
        void LoadHomePageControls() {
            if (rl != null) return;

            Content = null;

            try
            {
                rl = new RelativeLayout();
            }
            catch (Exception e)
            {
                DisplayAlert("Exception", e.Message, "OK");
            }

            // Tablet stack from top to bottom: main toolbar, appointment toolbar, appointment
            // list, patient details bar, selected appointment, each placed at the bottom of the
            // one before it.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                rl.Children.Add(mainTb, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), null);

                rl.Children.Add(selectedApptToolbarView, Constraint.Constant(0), Constraint.RelativeToView(mainTb, (parent, sibling) => { return sibling.Bounds.Bottom; }), Constraint.RelativeToParent(parent => { return parent.Width; }), null);

                patientDetailsTb.Padding = new Thickness(5, 5, 5, 10);

                AppointmentControlViewModel acVM = apptControlView.BindingContext as AppointmentControlViewModel;
                SelectedAppointmentViewModel sAppVM = selectedApptView.BindingContext as SelectedAppointmentViewModel;

                // Both height constraints below capture and rewrite detailsMinHeight on each
                // layout pass: 200 when the home view model's IsCollapseVisible is true, 40
                // otherwise.
                double detailsMinHeight = 40;
                double detailsAdjust = 0;

                // A view reports a negative height before its first layout, so the header height
                // is clamped to 0.
                double acvMinHeight = apptControlView.lcrPhoneHeader.Height;
                if (acvMinHeight < 0)
                {
                    acvMinHeight = 0;
                }

                // List height: when the list's IsCollapseVisible is true it fills what is left;
                // for example parent 1000, toolbar at Y 80 with height 60, details 40 and bar 50
                // gives 1000-80-60-40-50 = 770. Otherwise it shrinks to its header height when
                // that is above 0.
                rl.Children.Add(apptControlView, Constraint.Constant(0), Constraint.RelativeToView(selectedApptToolbarView, (parent, sibling) => { return sibling.Y + sibling.Height; }), Constraint.RelativeToParent(parent => { return parent.Width; }),
                    Constraint.RelativeToView(selectedApptToolbarView, (parent, sibling) => {

                        if (ViewModel.IsCollapseVisible == true)
                        {
                            detailsMinHeight = 200;
                        }
                        else
                        {
                            detailsMinHeight = 40;
                        }

                        if (acVM.IsCollapseVisible == true)
                        {
                            return parent.Height - sibling.Y - sibling.Height - detailsMinHeight - patientDetailsTb.Height;
                        }
                        else
                        {
                            acvMinHeight = apptControlView.lcrPhoneHeader.Height;

                            if (acvMinHeight < 0)
                            {
                                acvMinHeight = 0;
                            }

                            if (acvMinHeight == 0)
                            {
                                return parent.Height - sibling.Y - sibling.Height - detailsMinHeight - patientDetailsTb.Height;

                            }
                            else
                            {
                                return acvMinHeight;

                            }
                        }

                    }));

                // Details bar sits right under the appointment list at full width.
                rl.Children.Add(patientDetailsTb, Constraint.Constant(0), Constraint.RelativeToView(apptControlView, (parent, sibling) => { return sibling.Y + sibling.Height; }), Constraint.RelativeToParent(parent => { return parent.Width; }), null);

                // Selected appointment height: when the list's IsCollapseVisible is true it is
                // detailsMinHeight (200 or 40); otherwise 40 stays 40, else it takes the rest
                // below the details bar, e.g. 1000-140-100-50 = 710.
                rl.Children.Add(selectedApptView, Constraint.Constant(0), Constraint.RelativeToView(patientDetailsTb, (parent, sibling) => { return sibling.Bounds.Bottom; }), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToView(apptControlView, (parent, sibling) => {

                    if (ViewModel.IsCollapseVisible == true)
                    {
                        detailsMinHeight = 200;
                        detailsAdjust = 0;
                    }
                    else
                    {
                        detailsMinHeight = 40;
                    }

                    if (acVM.IsCollapseVisible == true)
                    {
                        return detailsMinHeight;
                    }
                    else
                    {
                        if (detailsMinHeight == 40)
                        {
                            return detailsMinHeight;
                        }
                        return parent.Height - sibling.Y - sibling.Height - patientDetailsTb.Height + detailsAdjust;
                    }

                }));
            }
            else
            {
                // Non-tablet layout: the appointment list takes the left third of the width at its
                // own height, anchored at the top-left.
                rl.Children.Add(apptControlView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width / 3; }), null);

                // Toolbar starts 2 units right of the list and fills the rest; for a 1200-wide
                // parent the list is 400, so X is 402 and width 798.
                rl.Children.Add(mainTb, Constraint.RelativeToView(apptControlView, (parent, sibling) => { return sibling.X + sibling.Width + 2; }), Constraint.Constant(0), Constraint.RelativeToView(apptControlView, (parent, sibling) => {
                    return (parent.Width - sibling.Width - 2);
                }), null);

                rl.Children.Add(selectedApptToolbarView, Constraint.RelativeToView(apptControlView, (parent, sibling) => { return sibling.X + sibling.Width + 2; }), Constraint.RelativeToView(mainTb, (parent, sibling) => { return sibling.Y + sibling.Height + 2; }), Constraint.RelativeToView(apptControlView, (parent, sibling) => {
                    return (parent.Width - sibling.Width - 2);
                }), null);

                // On each layout pass this Y constraint also walks the toolbar's children and
                // renames its second button "Add Charges"; if the tree does not have that shape,
                // the exception is caught and the Y value is still returned.
                rl.Children.Add(selectedApptView, Constraint.RelativeToView(apptControlView, (parent, sibling) => { return sibling.X + sibling.Width + 2; }), Constraint.RelativeToView(selectedApptToolbarView, (parent, sibling) => {
                    try {
                        View lrcgView = ((SelectedAppointmentToolbarView)sibling).Content;
                        View itemsSL = ((LRCToolbarView<SelectedAppointmentViewModel>)lrcgView).Children[0];
                        View bthNotes = ((StackLayout)itemsSL).Children[1];
                        ((Button)bthNotes).Text = "Add Charges";
                    }
                    catch { }
                    return sibling.Y + sibling.Height + 2;
                }),Constraint.RelativeToView(apptControlView, (parent, sibling) => {
                    return (parent.Width - sibling.Width - 2);
                }), Constraint.RelativeToView(selectedApptToolbarView, (parent, sibling) => {
                    // Height is the parent height minus the toolbar, a 2-unit gap and the main
                    // toolbar; e.g. 800-50-2-60 = 688.
                    return (parent.Height - sibling.Height - 2 - mainTb.Height);
                }));
            }

            // Calendar selector at the top-left, full height, as wide as the appointment list but
            // at least 330: a 400-wide list gives 400, a 250-wide one gives 330.
            rl.Children.Add(cvCSVPlaceHolder, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToView(apptControlView, (parent, sibling) => { return (sibling.Width < 330) ? 330 : sibling.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            // Popups are full-page and added after the main content, so when their bound flag
            // shows them they cover it.
            rl.Children.Add(cvPLVPlaceHolder1, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            rl.Children.Add(cvPLVPlaceHolder2, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            rl.Children.Add(cvPLVPlaceHolder3, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Provider, resource and edit-notes popups are placed only on tablets, though the
                // edit-notes wrapper is built on every idiom.
                rl.Children.Add(cvPLVPlaceHolder4, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
                rl.Children.Add(cvPLVPlaceHolder5, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
                rl.Children.Add(cvPLVPlaceHolder6, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            }

            // Waiting view and then the blank overlay are added last, so the overlay is drawn
            // above everything.
            rl.Children.Add(pleaseWait, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            rl.Children.Add(spBlankOverlay, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

            Content = rl;
        }

        /// <summary>
        /// Only on Desktop: portrait gives the note grid's second row 160 units and landscape 80,
        /// while a square size changes nothing. Raising ApptNotes afterwards makes bound note views
        /// refresh, and a failed cast or missing row is caught and ignored.
        /// </summary>
        private void HomePage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.Idiom == TargetIdiom.Desktop)
            {
                if (Height > Width)
                {
                    try {
                        Grid grid = ((SelectedAppointmentView)selectedApptView).NoteGrid;
                        grid.RowDefinitions[1].Height = new GridLength(160);

                        SelectedAppointmentViewModel sAVM = (SelectedAppointmentViewModel)((SelectedAppointmentView)selectedApptView).BindingContext;
                        sAVM.OnPropertyChanged("ApptNotes");
                    } catch { }
                }
                else if (Width > Height)
                {
                    try
                    {
                        Grid grid = ((SelectedAppointmentView)selectedApptView).NoteGrid;
                        grid.RowDefinitions[1].Height = new GridLength(80);

                        SelectedAppointmentViewModel sAVM = (SelectedAppointmentViewModel)((SelectedAppointmentView)selectedApptView).BindingContext;
                        sAVM.OnPropertyChanged("ApptNotes");
                    } catch { }
                }
            }
        }
    }
}
