/*
 * Builds, all in code, a form for creating or editing one appointment, bound to an
 * AppointmentPageViewModel made from the appointment passed in. InitializeComponent adds children
 * to one RelativeLayout in a fixed order, and later children draw over earlier ones. The order is:
 * a toolbar with Cancel and Save, a scrolling form below it, full-size patient search and add
 * overlays, a case list dialog, two native color picker overlays and a loading view. The overlays
 * show or hide through view-model flags. The API key read at build time chooses which fields,
 * labels and color controls appear and their row order. Most controls reach the view model only
 * through bindings, but a few read commands directly and so need the binding context set first.
 */
namespace ELLERA.Common.Pages
{
    using ELLERA.Common.Helpers;
    using ELLERA.Common.Models;    
    using ELLERA.Common.ValueConverters;
    using ELLERA.Common.ViewModels;
    using ELLERA.Common.Views;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Color = Xamarin.Forms.Color;
    using global::Common.Controls;
    using System.Linq.Expressions;

    /// <summary>
    /// Page whose controls are all created in InitializeComponent; the fields below keep the
    /// controls that the constructor and the focus-clearing message handler must reach after
    /// construction.
    /// </summary>
    public class AppointmentPage : BaseContentPage
    {
        /// <summary>
        /// Root of the page; the form and every overlay are its children, so the order they are
        /// added in is the order they are drawn in.
        /// </summary>
        internal RelativeLayout MainLayout;
        internal Button BackToApptSlotsPageButton;
        internal Button SaveAppointmentButton;
        internal LRCToolbarView NavToolBar;
        internal ContentView cvOneAppointmentView;
        internal Picker CurrentProviderOrResourcePicker;
        internal CalendarSelectorView cvCalendarSelectorView;
        internal ContentView cvCSVPlaceHolder;
        internal DialogSimpleListView ProviderListView;
        internal DatePicker DPApptDate;
        internal TimePicker TPApptTime;
        internal Picker ProviderPicker;
        internal Picker ResourcePicker;
        internal Picker ReasonPicker;
        internal Picker StatusPicker;
        internal Picker BackgroundColorPicker;
        internal Picker TextColorPicker;
        internal DialogCaseListView caseSearchView;
        internal Editor txtNote;

        /// <summary>
        /// Tablets get Medium and every other idiom gets Large; it is static, so it is worked out
        /// once per process.
        /// </summary>
        public static readonly NamedSize LabelFontSize = (Device.Idiom == TargetIdiom.Tablet) ? NamedSize.Medium : NamedSize.Large;
        static Color HyperlinkColor = ELLERA.Common.Helpers.Color.Blue.ToFormsColor();
        /// <summary>
        /// Used as the toolbar background.
        /// </summary>
        static Color HeaderBackgroundColor = Color.FromRgb(248, 248, 248);
        /// <summary>
        /// Assigned as the page background in the constructor; the form grid paints its own white
        /// over it.
        /// </summary>
        static Color SeparatorColor = Color.FromRgb(204, 204, 204);
        static Color BlueBackgroundColor = ELLERA.Common.Helpers.Color.DarkBlueBackground.ToFormsColor();
        /// <summary>
        /// Font size and color shared by every bold section heading built in
        /// InitializeAppointmentEditView.
        /// </summary>
        NamedSize AnswerFontSize = NamedSize.Medium;
        ELLERA.Common.Helpers.Color AnswerFontColor = Helpers.Color.Black;

        /// <summary>
        /// Reads the binding context as this page's view model; it yields null if the context holds
        /// any other type, so callers that dereference it rely on the constructor's assignment
        /// having run.
        /// </summary>
        private AppointmentPageViewModel ViewModel => (BindingContext as AppointmentPageViewModel);
        public AppointmentPage(AppointmentInfo appointment)
        {
            // Set before InitializeComponent because several tap gestures take commands straight
            // from ViewModel, and the loading view reads BindingContext while the controls are
            // built; in the reverse order those reads would see null.
            BindingContext = new AppointmentPageViewModel(appointment);

            InitializeComponent();

            BackgroundColor = SeparatorColor;

            // When a NavigationPage sends this message, every input on the form loses focus, which
            // closes any open keyboard or picker. TextColorPicker is created only when the API key
            // isn't Standard, hence its null check; BackgroundColorPicker is assigned on both
            // paths.
            Xamarin.Forms.MessagingCenter.Subscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn", (arg) =>
            {
                DPApptDate.Unfocus();
                TPApptTime.Unfocus();
                ProviderPicker.Unfocus();
                ResourcePicker.Unfocus();
                ReasonPicker.Unfocus();
                StatusPicker.Unfocus();
                BackgroundColorPicker.Unfocus();
                TextColorPicker?.Unfocus();
                txtNote?.Unfocus();
            });

            // Clicked runs in addition to the bound BackToApptSlotsPageCommand; dropping the
            // subscription stops the handler from touching this page's controls after the user
            // leaves through Cancel.
            BackToApptSlotsPageButton.Clicked += (s, o) =>
            {
                Xamarin.Forms.MessagingCenter.Unsubscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn");
            };
            // Same unsubscribe as Cancel, attached to Save and run in addition to the bound
            // SaveAppointmentCommand.
            SaveAppointmentButton.Clicked += (s, o) =>
            {
                Xamarin.Forms.MessagingCenter.Unsubscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn");
            };
        }

        /// <summary>
        /// The call order here is also the drawing order, because each helper appends to
        /// MainLayout. The loading view, added last, covers everything; the color picker overlays
        /// cover the patient and case overlays, and those cover the form. The toolbar goes first
        /// because the form's constraints are measured from it. Content is assigned last, which
        /// carries the page's binding context into the whole tree.
        /// </summary>
        void InitializeComponent()
        {
            MainLayout = new RelativeLayout();

            InitializeNavigationToolbar();
            InitializeAppointmentEditView();
            InitializeSearchAddPatientViews();
            InitializeSearchAddCaseViews();
            this.InitializeNativeColorPickers();
            InitializePleaseWait();

            Content = MainLayout;
        }

        /// <summary>
        /// Builds the header bar with Cancel on the left, a bound title in the centre and Save on
        /// the right, then pins it to the top of MainLayout at full width. No height constraint is
        /// given, so its HeightRequest decides its height.
        /// </summary>
        internal void InitializeNavigationToolbar()
        {
            NavToolBar = new LRCToolbarView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            // The scrolling form is placed from this view's measured height, so changing this
            // height moves the form with it.
            NavToolBar.HeightRequest = 35;
            NavToolBar.Padding = new Thickness(5, 5, 5, 5);
            NavToolBar.BackgroundColor = HeaderBackgroundColor;

            // Create the button before adding to the RelativeLayout (for the bindings to succeed)
            InitializeBackToApptSlotsPageButton();
            NavToolBar.AddToobarView(BackToApptSlotsPageButton, LRCPosition.Left);

            var lbl = new Label()
            {
                Text = "New Appointment"
            };
            // "New Appointment" is only the starting text; this binding replaces it with the view
            // model's NewOrEditHeader once the context reaches the label.
            lbl.SetBinding(Label.TextProperty, "NewOrEditHeader");

            NavToolBar.AddToobarView(lbl, LRCPosition.Center);

            // Create the button before adding to the RelativeLayout (for the bindings to succeed)
            InitializeSaveAppointmentButton();
            NavToolBar.AddToobarView(SaveAppointmentButton, LRCPosition.Right);

            // Only x, y and width are constrained; the scroll view's RelativeToView constraints
            // read this view's resulting bounds.
            MainLayout.Children.Add(NavToolBar,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width));
        }

        /// <summary>
        /// Cancel button. Navigation is left to the view model's BackToApptSlotsPageCommand, while
        /// the constructor adds the unsubscribe step to Clicked.
        /// </summary>
        private void InitializeBackToApptSlotsPageButton()
        {
            // Create the button before adding to the RelativeLayout (for the bindings to succeed)
            BackToApptSlotsPageButton = new Button()
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Text = "Cancel"
            };
            BackToApptSlotsPageButton.SetBinding(Button.CommandProperty, "BackToApptSlotsPageCommand");
        }

        /// <summary>
        /// Save button, wired the same way to SaveAppointmentCommand.
        /// </summary>
        private void InitializeSaveAppointmentButton()
        {
            // Create the button before adding to the RelativeLayout (for the bindings to succeed)
            SaveAppointmentButton = new Button()
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Text = "Save"
            };
            SaveAppointmentButton.SetBinding(Button.CommandProperty, "SaveAppointmentCommand");
        }

        void AddTopPaddingForNotOverlappingiOSDeviceTopStatusBar()
        {
        }

        /// <summary>
        /// Builds one small grid per section, each a bold heading row above a value row, then
        /// stacks the sections in finalGrid and puts that grid in a scroll view under the toolbar.
        /// The API key decides the length controls (hours and minutes, or minutes only), the note
        /// length limit and the color section. It also decides whether the case and resource
        /// sections are placed at all.
        /// </summary>
        void InitializeAppointmentEditView()
        {
            // Read once while the page is built; the layout isn't rebuilt if the key changes
            // later.
            SystemEnum apiKey = SystemEnumConverter.ApiKeyToSystemEnum(XFApp.dsProvider.GetApiKey());

            #region Read-only Patient
            var patientLabel = new Label
            {
                Text = "Patient",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            // Disabled so the name can't be typed; a patient is chosen through
            // PatientSelectionCommand, reached by tapping this entry or the search icon.
            var patientShow = new ExtendedEntry
            {
                Keyboard = Keyboard.Default,
                Placeholder = "Please select (required)",
                IsEnabled = false
            };
            // Shows the selected patient's FN_LN; while nothing is selected the text is empty and
            // the placeholder marks the field as required.
            patientShow.SetBinding(Entry.TextProperty, "SelectedPatientInfo.FN_LN");
            patientShow.SetBinding(Entry.TextColorProperty, "PatientSelectedColor");
            var patientClickGesture = new TapGestureRecognizer();
            // Bound rather than assigned, so the entry follows the view model if the command
            // property changes; the search icon below instead captures the command object present
            // at build time.
            patientClickGesture.SetBinding(TapGestureRecognizer.CommandProperty, "PatientSelectionCommand");
            patientShow.GestureRecognizers.Add(patientClickGesture);
            var patientSearchImage = new Image
            {
                Source = Device.OnPlatform(ImageSource.FromFile("search_icon.png"),
                    ImageSource.FromFile("search_icon.png"),
                    ImageSource.FromFile("search_icon.png"))
            };
            // Reads ViewModel directly, so this throws if BindingContext isn't yet an
            // AppointmentPageViewModel; the constructor sets the context before building to avoid
            // that.
            patientSearchImage.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = this.ViewModel.PatientSelectionCommand
                }
            );
            var patientGrid = new Grid();
            patientGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            patientGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            patientGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            patientGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Add(view, left, right, top, bottom) takes exclusive end indexes, so the heading
            // spans columns 0 and 1 of row 0, while the entry and icon share row 1.
            patientGrid.Children.Add(patientLabel, 0, 2, 0, 1);
            patientGrid.Children.Add(patientShow, 0, 1);
            patientGrid.Children.Add(patientSearchImage, 1, 1);
            #endregion Read-only Patient

            #region Appointment Date/Time
            var dateLabel = new Label
            {
                Text = "Appointment Date/Time",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            DPApptDate = new DatePicker();
            // Date and time are separate view-model properties; DatePicker.Date and
            // TimePicker.Time bind two-way by default, so a pick flows back without an explicit
            // mode.
            DPApptDate.SetBinding(DatePicker.DateProperty, new Binding("AppointmentDate"));
            TPApptTime = new TimePicker();
            TPApptTime.SetBinding(TimePicker.TimeProperty, new Binding("AppointmentTime"));
            var dateTimeGrid = new Grid();
            dateTimeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dateTimeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dateTimeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dateTimeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dateTimeGrid.Children.Add(dateLabel, 0, 2, 0, 1);
            dateTimeGrid.Children.Add(DPApptDate, 0, 1);
            // Two equal star columns give the date and time pickers half the width each.
            dateTimeGrid.Children.Add(TPApptTime, 1, 1);
            #endregion Appointment Date/Time

            #region Read-only Case
            var caseLabel = new Label
            {
                Text = "Case",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            var caseShow = new ExtendedEntry
            {
                Keyboard = Keyboard.Default,
                Placeholder = "Please select",
                IsEnabled = false
            };
            // The case number and description both take their text color from
            // PatientSelectedColor, the same property the patient entry uses.
            caseShow.SetBinding(Entry.TextProperty, "SelectedCaseInfo.CaseNumber");
            caseShow.SetBinding(Entry.TextColorProperty, "PatientSelectedColor");
            var caseClickGesture = new TapGestureRecognizer();
            caseClickGesture.SetBinding(TapGestureRecognizer.CommandProperty, "CaseSelectionCommand");
            caseShow.GestureRecognizers.Add(caseClickGesture);

            var caseDesc = new ExtendedEntry
            {
                Keyboard = Keyboard.Default,
                Placeholder = "",
                IsEnabled = false
            };
            caseDesc.SetBinding(Entry.TextProperty, "SelectedCaseInfo.Description");
            caseDesc.SetBinding(Entry.TextColorProperty, "PatientSelectedColor");

            var caseSearchImage = new Image
            {
                Source = Device.OnPlatform(ImageSource.FromFile("search_icon.png"),
                    ImageSource.FromFile("search_icon.png"),
                    ImageSource.FromFile("search_icon.png"))
            };
            caseSearchImage.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = this.ViewModel.CaseSelectionCommand
                }
            );
            // Tapping the clear icon runs CaseClearCommand to drop the chosen case.
            var caseClearImage = new Image
            {
                Source = Device.OnPlatform(ImageSource.FromFile("clear_icon.png"),
                    ImageSource.FromFile("clear_icon.png"),
                    ImageSource.FromFile("clear_icon.png"))
            };
            caseClearImage.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = this.ViewModel.CaseClearCommand
                }
            );

            // Four columns: number (auto), search icon (auto), description (star, takes the
            // leftover width) and clear icon (auto); the heading spans the first two.
            var caseGrid = new Grid();
            caseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            caseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            caseGrid.Children.Add(caseLabel, 0, 2, 0, 1);
            caseGrid.Children.Add(caseShow, 0, 1);
            caseGrid.Children.Add(caseSearchImage, 1, 1);
            caseGrid.Children.Add(caseDesc, 2, 1);
            caseGrid.Children.Add(caseClearImage, 3, 1);
            #endregion Read-only Case

            #region Duration/Length
            // EssentialsNDB keys call this section Duration and edit hours and minutes; every
            // other key calls it Length and edits minutes only.
            var lengthLabel = new Label
            {
                Text = apiKey == SystemEnum.EssentialsNDB ? "Duration" : "Length",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            var lengthGrid = new Grid();
            lengthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lengthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lengthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            lengthGrid.Children.Add(lengthLabel, 0, 0);

            var lengthValueGrid = new Grid();
            lengthValueGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lengthValueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Each unit has a numeric entry bound to a string property and a stepper bound to a
            // number property. This page doesn't link the two, so keeping AppointmentHoursString
            // and AppointmentHours (and the minute pair) in step is left to the view model.
            if (apiKey == SystemEnum.EssentialsNDB)
            {
                // HOURS
                Label hourLabel = new Label { Text = "Hours: ", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment= TextAlignment.Center };
                ExtendedEntry hourEntry = new ExtendedEntry { WidthRequest = 50, Keyboard = Keyboard.Numeric, SelectOnFocus = true };
                hourEntry.SetBinding(Entry.TextProperty, "AppointmentHoursString");

                // Hours run from 0 to 99 in steps of 1; the initial Value of 0 holds only until
                // the binding supplies AppointmentHours.
                Stepper hourStepper = new Stepper { Value = 0, Minimum = 0, Maximum = 99, Increment = 1, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                hourStepper.SetBinding(Stepper.ValueProperty, "AppointmentHours");

                // MINUTES
                Label minuteLabel = new Label { Text = "Minutes: ", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                ExtendedEntry minuteEntry = new ExtendedEntry { WidthRequest = 60, Keyboard = Keyboard.Numeric, SelectOnFocus = true };
                minuteEntry.SetBinding(Entry.TextProperty, "AppointmentMinutesString");

                // Minutes run from 0 to 60 in steps of 1 here; a Stepper clamps its Value into
                // Minimum..Maximum, so a bound count above 60 shows as 60 on the stepper.
                Stepper minuteStepper = new Stepper { Value = 0, Minimum = 0, Maximum = 60, Increment = 1, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center};
                minuteStepper.SetBinding(Stepper.ValueProperty, "AppointmentMinutes");

                // Check if Device should use Grid with rows or not
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // Align all controls vertically on a Grid
                    var grid = new Grid();
                    // Tablet layout: a nested grid of two rows and three auto columns, indented 10
                    // units, placed in the single cell of lengthValueGrid; hours use row 0 and
                    // minutes row 1.
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.Margin = new Thickness(10, 0, 0, 0);
                    // Exclusive end indexes again: (0, 1, 0, 1) is column 0 of row 0 only.
                    grid.Children.Add(hourLabel, 0, 1, 0, 1);
                    grid.Children.Add(hourEntry, 1, 2, 0, 1);
                    grid.Children.Add(hourStepper, 2, 3, 0, 1);
                    grid.Children.Add(minuteLabel, 0, 1, 1, 2);
                    grid.Children.Add(minuteEntry, 1, 2, 1, 2);
                    grid.Children.Add(minuteStepper, 2, 3, 1, 2);

                    lengthValueGrid.Children.Add(grid, 0, 0);
                }
                else
                {
                    // Align all controls horizontally
                    lengthValueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    // lengthValueGrid started with one auto column and one auto row. With two more
                    // columns and one more row it has three columns and two rows, so hours fill
                    // row 0 and minutes row 1, as in the tablet grid but without its indent.
                    lengthValueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    lengthValueGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    lengthValueGrid.Children.Add(hourLabel, 0, 0);
                    lengthValueGrid.Children.Add(hourEntry, 1, 0);
                    lengthValueGrid.Children.Add(hourStepper, 2, 0);
                    lengthValueGrid.Children.Add(minuteLabel, 0, 1);
                    lengthValueGrid.Children.Add(minuteEntry, 1, 1);
                    lengthValueGrid.Children.Add(minuteStepper, 2, 1);
                }
            }
            else
            {
                // Apply minutes only
                Label minutesLabel = new Label
                {
                    Text = "Minutes: ",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };

                // Wider than the hour and minute entries of the other branch, since this field can
                // hold counts up to 720.
                ExtendedEntry minutesEntry = new ExtendedEntry { WidthRequest = 75, Keyboard = Keyboard.Numeric, SelectOnFocus = true };
                minutesEntry.SetBinding(Entry.TextProperty, "AppointmentMinutesString");

                // Defaults to 0 to 720 minutes (12 hours) in steps of 15; the next line binds
                // Increment to MinuteStepperIncrement, so the view model's value replaces the 15
                // once bound. Example with an increment of 15: a tap up from 30 gives 45.
                Stepper minutesStepper = new Stepper { Value = 0, Minimum = 0, Maximum = 720, Increment = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                minutesStepper.SetBinding(Stepper.IncrementProperty, "MinuteStepperIncrement");
                minutesStepper.SetBinding(Stepper.ValueProperty, "AppointmentMinutes");

                // Adds two columns to the one already present, giving the label, entry and stepper
                // a column each in the single row.
                lengthValueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                lengthValueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                lengthValueGrid.Children.Add(minutesLabel, 0, 0);
                lengthValueGrid.Children.Add(minutesEntry, 1, 0);
                lengthValueGrid.Children.Add(minutesStepper, 2, 0);
            }
            // Whichever branch built it, the value grid goes under the heading in row 1 of
            // lengthGrid.
            lengthGrid.Children.Add(lengthValueGrid, 0, 1);
            #endregion Duration/Length

            #region Provider
            var providerLabel = new Label
            {
                Text = "Provider",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            // Items are shown by their Name property, so whatever ProviderList holds must expose
            // one.
            ProviderPicker = new Picker
            {
                Title = "Please select",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemDisplayBinding = new Binding("Name")
            };
            // On iOS the selection is committed only when the user finishes with the picker, not
            // at each scroll step, so SelectedProvider changes once per pick.
            iOSSpecific.Picker.SetUpdateMode(ProviderPicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            ProviderPicker.TextColor = Color.Blue;
            // Two-way on both properties: a pick writes SelectedProvider back, and changes the
            // view model makes to the list or the selection show in the picker.
            ProviderPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedProvider", BindingMode.TwoWay));
            ProviderPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ProviderList", BindingMode.TwoWay));
            var providerGrid = new Grid();
            providerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            providerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            providerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            providerGrid.Children.Add(providerLabel, 0, 0);
            providerGrid.Children.Add(ProviderPicker, 0, 1);
            #endregion Provider

            #region Resource
            var resourceLabel = new Label
            {
                Text = "Resource",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            // Built like the provider picker, against ResourceList and SelectedResource; its
            // section is placed on the form only for the Standard key.
            ResourcePicker = new Picker
            {
                Title = "Please select",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemDisplayBinding = new Binding("Name")
            };
            iOSSpecific.Picker.SetUpdateMode(ResourcePicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            ResourcePicker.TextColor = Color.Blue;
            ResourcePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedResource", BindingMode.TwoWay));
            ResourcePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ResourceList", BindingMode.TwoWay));
            var resourceGrid = new Grid();
            resourceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resourceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resourceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            resourceGrid.Children.Add(resourceLabel, 0, 0);
            resourceGrid.Children.Add(ResourcePicker, 0, 1);
            #endregion Resource

            #region Reason
            var reasonLabel = new Label
            {
                Text = "Reason",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            // Same pattern as the provider picker, against ReasonList and SelectedReason.
            ReasonPicker = new Picker
            {
                Title = "Please select",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemDisplayBinding = new Binding("Name")
            };
            iOSSpecific.Picker.SetUpdateMode(ReasonPicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            ReasonPicker.TextColor = Color.Blue;
            ReasonPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedReason", BindingMode.TwoWay));
            ReasonPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ReasonList", BindingMode.TwoWay));
            var reasonGrid = new Grid();
            reasonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            reasonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            reasonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            reasonGrid.Children.Add(reasonLabel, 0, 0);
            reasonGrid.Children.Add(ReasonPicker, 0, 1);
            #endregion Reason

            #region Note
            var noteLabel = new Label
            {
                Text = "Note",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            // TextChanges auto-sizing lets the editor grow as text is entered instead of keeping a
            // fixed height.
            txtNote = new Editor
            {
                Keyboard = Keyboard.Default,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Please enter",
                AutoSize = EditorAutoSizeOption.TextChanges,
            };
            if (apiKey == SystemEnum.EssentialsNDB)
            {
                // For EssentialsNDB the editor refuses input past 255 characters; other keys leave
                // MaxLength at its default.
                txtNote.MaxLength = 255;
            }
            // Two-way, so typed text reaches Note and a note loaded by the view model shows here.
            txtNote.SetBinding(Editor.TextProperty, new Binding("Note", BindingMode.TwoWay));
            var noteGrid = new Grid();
            noteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star row gives the editor whatever height is left in the note section's row.
            noteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            noteGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            noteGrid.Children.Add(noteLabel, 0, 0);
            noteGrid.Children.Add(txtNote, 0, 1);
            #endregion Note

            #region Status
            var statusLabel = new Label
            {
                Text = "Status",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            // Same pattern as the other pickers, against StatusList and SelectedStatus.
            StatusPicker = new Picker
            {
                Title = "Please select",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemDisplayBinding = new Binding("Name")
            };
            iOSSpecific.Picker.SetUpdateMode(StatusPicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            StatusPicker.TextColor = Color.Blue;
            StatusPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedStatus", BindingMode.TwoWay));
            StatusPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("StatusList", BindingMode.TwoWay));
            var statusGrid = new Grid();
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            statusGrid.Children.Add(statusLabel, 0, 0);
            statusGrid.Children.Add(StatusPicker, 0, 1);
            #endregion Status

            #region Colors
            // Any key other than Standard shows text and background color rows; Standard shows a
            // background color row only.
            var colorLabel = new Label
            {
                Text = (apiKey == SystemEnum.EssentialsNDB) ? "Colors" : "Color",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                FontAttributes = FontAttributes.Bold,
                TextColor = this.AnswerFontColor.ToFormsColor()
            };
            var colorsGrid = new Grid();
            colorsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            colorsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            colorsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            colorsGrid.Children.Add(colorLabel, 0, 0);
            // The test is != Standard, so EssentialsNDB and any other non-Standard key get both
            // rows; TextColorPicker is assigned only on this path.
            if (apiKey != SystemEnum.Standard)
            {
                // Show both BackgroundColor AND TextColor

                #region Text color box and native text color picker view
                Grid textColorGrid = new Grid();
                // Three auto rows: text color, background color, then a sample. Columns hold the
                // caption, the swatch, the picker and, in a fourth column added before the "..."
                // buttons are placed, those buttons.
                textColorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textColorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textColorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textColorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                textColorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                textColorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                textColorGrid.Margin = new Thickness(10, 0, 0, 0);
                Label textLabel = new Label { Text = "Text:", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                BoxView textColor = new BoxView { WidthRequest = 30, HeightRequest = 20, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
                // The swatch shows SelectedAppointmentTextColor through the color converter, the
                // same property the native text color overlay edits.
                this.BindApptColor(textColor, BoxView.ColorProperty, "SelectedAppointmentTextColor");
                // No ItemDisplayBinding is set, so items in TextColorList are shown by their
                // string form.
                TextColorPicker = new Picker
                {
                    Title = "Please select",
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                TextColorPicker.TextColor = Color.Blue;
                TextColorPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedTextColor", BindingMode.TwoWay));
                TextColorPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("TextColorList", BindingMode.TwoWay));
                textColorGrid.Children.Add(textLabel, 0, 0);
                textColorGrid.Children.Add(textColor, 1, 0);
                textColorGrid.Children.Add(TextColorPicker, 2, 0);
                // Column 3 holds the "..." buttons; adding it after other children is fine because
                // grid cells are resolved at layout time.
                textColorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Button btnTextColorPicker = new Button
                {
                    Text = "...",
                    HeightRequest = 35
                };
                // On iOS the "..." button gets a border of width 1; other platforms keep their
                // default look.
                if (Device.RuntimePlatform == "iOS")
                {
                    btnTextColorPicker.BorderWidth = 1;
                }
                // Sets the flag that the text color overlay from InitializeNativeColorPickers
                // binds to, which shows its dim background and picker frame; that frame's Done
                // button clears the flag again.
                btnTextColorPicker.Clicked += (sender, e) =>
                {
                    this.ViewModel.IsNativeTextColorPickerVisible = true;
                };
                textColorGrid.Children.Add(btnTextColorPicker, 3, 0);

                Label backLabel = new Label { Text = "Background:", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                BoxView backgroundColor = new BoxView { WidthRequest = 30, HeightRequest = 20, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
                // The background swatch is bound to SelectedAppointmentColor, which the native
                // background color overlay also edits.
                this.BindApptColor(backgroundColor, BoxView.ColorProperty, "SelectedAppointmentColor");
                BackgroundColorPicker = new Picker
                {
                    Title = "Please select",
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                BackgroundColorPicker.TextColor = Color.Blue;
                BackgroundColorPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedColor", BindingMode.TwoWay));
                BackgroundColorPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ColorList", BindingMode.TwoWay));
                textColorGrid.Children.Add(backLabel, 0, 1);
                textColorGrid.Children.Add(backgroundColor, 1, 1);
                textColorGrid.Children.Add(BackgroundColorPicker, 2, 1);

                // Shows both chosen colors together: the background from SelectedAppointmentColor
                // and the text from SelectedAppointmentTextColor. The spaces pad the text so the
                // background shows around it.
                Label label = new Label { Text = "   Sample of Selected Colors   ", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, HeightRequest = 30 };
                this.BindApptColor(label, Label.BackgroundColorProperty, "SelectedAppointmentColor");
                this.BindApptColor(label, Label.TextColorProperty, "SelectedAppointmentTextColor");

                // Spans columns 0 through 2 of row 2; column 3 stays empty on this row.
                textColorGrid.Children.Add(label, 0, 3, 2, 3);

                Button btnColorPicker = new Button
                {
                    Text = "...",
                    HeightRequest = 35
                };
                if (Device.RuntimePlatform == "iOS")
                {
                    btnColorPicker.BorderWidth = 1;
                }
                // Opens the background color overlay, the counterpart of the text color "..."
                // button above.
                btnColorPicker.Clicked += (sender, e) =>
                {
                    this.ViewModel.IsNativeColorPickerVisible = true;
                };
                textColorGrid.Children.Add(btnColorPicker, 3, 1);

                colorsGrid.Children.Add(textColorGrid, 0, 1);
                #endregion
            }
            else
            {
                // Only show BackgroundColor
                Grid backColorGrid = new Grid();
                // Standard layout: a single row with a 20-wide swatch and the background picker,
                // indented 10 units, with no "..." button.
                backColorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                backColorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                backColorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                backColorGrid.Margin = new Thickness(10, 0, 0, 0);
                BoxView backColor = new BoxView { WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
                this.BindApptColor(backColor, BoxView.ColorProperty, "SelectedAppointmentColor");

                // Assigned on this path too, so BackgroundColorPicker is set for every key and the
                // constructor's focus handler can call it without a null check.
                BackgroundColorPicker = new Picker
                {
                    Title = "Please select",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                BackgroundColorPicker.TextColor = Color.Blue;
                BackgroundColorPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedColor", BindingMode.TwoWay));
                BackgroundColorPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ColorList", BindingMode.TwoWay));
                backColorGrid.Children.Add(backColor, 0, 0);
                backColorGrid.Children.Add(BackgroundColorPicker, 1, 0);
                colorsGrid.Children.Add(backColorGrid, 0, 1);
            }
            #endregion Colors

            // Add controls to final grid
            var finalGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                ColumnSpacing = 10,
                Padding = 5
            };
            // Every section goes in column 0 of this white grid, one section per row.
            finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Row 7 has a fixed height of 160 instead of sizing to its content. With the Standard
            // key row 7 holds the note section; with any other key it holds the colors section,
            // and the note sits in an auto row.
            finalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(160)});


            finalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Standard adds two auto rows, giving ten rows (0 to 9) for ten sections including
            // case and resource. Other keys use the eight rows above for eight sections, with no
            // case or resource section.
            if (apiKey == SystemEnum.Standard)
            {
                finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                finalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Add Patient Section
                finalGrid.Children.Add(patientGrid, 0, 0);

                // Add Date/Time Section
                finalGrid.Children.Add(dateTimeGrid, 0, 1);

                // Add Caseload Section
                finalGrid.Children.Add(caseGrid, 0, 2);

                // Add Reason Section
                finalGrid.Children.Add(reasonGrid, 0, 3);

                // Add Length Section
                finalGrid.Children.Add(lengthGrid, 0, 4);

                // Add Provider Section
                finalGrid.Children.Add(providerGrid, 0, 5);

                // Add Resource Section
                finalGrid.Children.Add(resourceGrid, 0, 6);

                // Add Note Section
                finalGrid.Children.Add(noteGrid, 0, 7);

                // Add Status Section
                finalGrid.Children.Add(statusGrid, 0, 8);

                // Add Colors Section
                finalGrid.Children.Add(colorsGrid, 0, 9);
            }
            else
            {
                // Add Patient Section
                finalGrid.Children.Add(patientGrid, 0, 0);

                // Add Date/Time Section
                finalGrid.Children.Add(dateTimeGrid, 0, 1);

                // Add Reason Section
                finalGrid.Children.Add(reasonGrid, 0, 2);

                // Add Length Section
                finalGrid.Children.Add(lengthGrid, 0, 3);

                // Add Provider Section
                finalGrid.Children.Add(providerGrid, 0, 4);

                // Add Note Section
                finalGrid.Children.Add(noteGrid, 0, 5);

                // Add Status Section
                finalGrid.Children.Add(statusGrid, 0, 6);

                // Add Colors Section
                finalGrid.Children.Add(colorsGrid, 0, 7);
            }


            // The scroll view starts at the toolbar's left edge just below its bottom, spans the
            // full width and is as tall as the parent minus the toolbar. Example: a parent 800
            // high with a 35-high toolbar at y 0 gives a scroll view at y 35 that is 765 high.
            // These constraints read the toolbar's bounds, so the toolbar must already be a child
            // of MainLayout.
            MainLayout.Children.Add(new ScrollView { Content = finalGrid },
                Constraint.RelativeToView(NavToolBar, (parent, sibling) =>
                {
                    return sibling.X + 0;
                }),
                Constraint.RelativeToView(NavToolBar, (parent, sibling) =>
                {
                    return sibling.Y + sibling.Height;
                }),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToView(NavToolBar, (parent, sibling) =>
                {
                    return parent.Height - sibling.Height;
                }));
        }

        /// <summary>
        /// Adds two full-screen overlays, patient search and add patient, each visible only while
        /// its view-model flag is true. Both report the chosen patient by setting
        /// SelectedPatientInfo, which the patient entry on the form displays.
        /// </summary>
        void InitializeSearchAddPatientViews()
        {
            // The callback reads BindingContext when it runs, so it writes to whichever
            // AppointmentPageViewModel the page holds then; with any other context type it would
            // fail with a null reference.
            var patientSearchView = new PatientSearchView(
                  patientInfo =>
                  {
                      (BindingContext as AppointmentPageViewModel).SelectedPatientInfo = patientInfo;
                  }, true
               );

            var searchView = new ContentView
            {
                Content = patientSearchView
            };
            searchView.SetBinding(ContentView.IsVisibleProperty, "IsPatientSearchVisible");

            var patientAddView = new AddPatientView(
            patientInfo =>
            {
                (BindingContext as AppointmentPageViewModel).SelectedPatientInfo = patientInfo;
            }
         );


            var addView = new ContentView
            {
                Content = patientAddView
            };
            addView.SetBinding(ContentView.IsVisibleProperty, "IsPatientAddVisible");

            // Both overlays cover the whole layout from 0,0; the add view is added second, so it
            // draws over the search view when both are visible.
            MainLayout.Children.Add(searchView, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));

            MainLayout.Children.Add(addView, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));
        }

        /// <summary>
        /// The case list dialog fills MainLayout. Its bounds expression is evaluated again on each
        /// layout pass, so it follows MainLayout's size. Its visibility isn't bound on this page.
        /// </summary>
        void InitializeSearchAddCaseViews()
        {
            const string dialogName = "CaseListDialogViewModel";
            // Clipping keeps the dialog's content from drawing outside its rectangle.
            caseSearchView = new ELLERA.Common.Views.DialogCaseListView(dialogName) { IsClippedToBounds = true };

            MainLayout.Children.Add(caseSearchView,
                () => new Rectangle(0, 0,
                    MainLayout.Bounds.Width,
                    MainLayout.Bounds.Height
                ));
        }
        /// <summary>
        /// Creates one modal overlay per color, each a 70% black background plus a picker frame,
        /// and binds each pair to its own visibility flag and color property. Both parts are pinned
        /// to the top-left at full width; the frame's height comes from the layout size and a
        /// per-platform cap.
        /// </summary>
        public void InitializeNativeColorPickers()
        {
            //kludge to get the ColorPicker working in both widths larger and smaller than height, for example a platform fold
            int maxColorPickerHeight = Device.OnPlatform(1000, 700, 700);

            {
                var modalBackground = new ContentView
                {
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0.7)
                };
                modalBackground.SetBinding(VisualElement.IsVisibleProperty, "IsNativeColorPickerVisible");

                // Frame for the background color: its ColorPicker edits SelectedAppointmentColor,
                // and Done clears IsNativeColorPickerVisible, which hides the frame and the dim
                // background together.
                var pickerGrid = CreateCustomAppointmentPickerFrame(
                    "IsNativeColorPickerVisible", "SelectedAppointmentColor",
                    (sender1, e1) =>
                    {
                        ((AppointmentPageViewModel)BindingContext).IsNativeColorPickerVisible = false;
                    }
                );

                // The dim background covers the whole layout and is added before the frame, so the
                // frame draws on top of it.
                MainLayout.Children.Add(modalBackground,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

                // Height rule, with m as the cap. If width and height are both under m + 50, use
                // the smaller side; otherwise, if only the width is, use the width; otherwise, if
                // only the height is, use the height; otherwise use m + 50. With m = 700: 400 by
                // 800 gives 400, 900 by 500 gives 500, and 1200 by 900 gives 750.
                MainLayout.Children.Add(pickerGrid,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Width - 50 < maxColorPickerHeight && parent.Height - 50 < maxColorPickerHeight ?
                        (parent.Width > parent.Height ? parent.Height : parent.Width) :
                        parent.Width - 50 < maxColorPickerHeight ?
                        parent.Width :
                        parent.Height - 50 < maxColorPickerHeight ?
                            parent.Height :
                            maxColorPickerHeight + 50));
            }

            {
                // Second overlay, built the same way for the text color with
                // IsNativeTextColorPickerVisible and SelectedAppointmentTextColor. It is added
                // after the background color overlay, so it draws over that one if both flags are
                // true.
                var modalBackground = new ContentView
                {
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0.7)
                };
                modalBackground.SetBinding(VisualElement.IsVisibleProperty, "IsNativeTextColorPickerVisible");

                var pickerGrid = CreateCustomAppointmentPickerFrame(
                    "IsNativeTextColorPickerVisible", "SelectedAppointmentTextColor",
                    (sender1, e1) =>
                    {
                        ((AppointmentPageViewModel)BindingContext).IsNativeTextColorPickerVisible = false;
                    }
                );

                MainLayout.Children.Add(modalBackground,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));
                // Same height rule as the background color frame.
                MainLayout.Children.Add(pickerGrid,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Width - 50 < maxColorPickerHeight && parent.Height - 50 < maxColorPickerHeight ?
                        (parent.Width > parent.Height ? parent.Height : parent.Width) :
                        parent.Width - 50 < maxColorPickerHeight ?
                        parent.Width :
                        parent.Height - 50 < maxColorPickerHeight ?
                            parent.Height :
                            maxColorPickerHeight + 50));
            }
        }

        /// <summary>
        /// Builds a white frame with a ColorPicker above a Done button. The picker is bound
        /// two-way, through the color converter, to appointmentColorBinding, so the swatches on the
        /// form change as the user picks. The frame, the picker's wrapper and the button all bind
        /// to the same visibility property, which the handlers from InitializeNativeColorPickers
        /// set to false.
        /// </summary>
        Frame CreateCustomAppointmentPickerFrame(
            string isVisiblePropertyBinding, string appointmentColorBinding,
            EventHandler doneClickedHandler)
        {
            var customColorPickerFrame = new Frame
            {
                BackgroundColor = Color.White
            };

            var pickerGrid = new Grid();
            // The star row gives the picker all the height left after the auto row is sized to the
            // Done button.
            pickerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            pickerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var colorPicker = new global::Common.Controls.ColorPicker();
            this.BindApptColor(colorPicker, ColorPicker.SelectedColorProperty, appointmentColorBinding);

            var okControlButton = new Button { Text = "Done" };
            okControlButton.Clicked += doneClickedHandler;
            okControlButton.SetBinding(VisualElement.IsVisibleProperty, isVisiblePropertyBinding);

            var colorPickerContentView = new ContentView { Content = colorPicker };
            colorPickerContentView.SetBinding(VisualElement.IsVisibleProperty, isVisiblePropertyBinding);

            pickerGrid.Children.Add(colorPickerContentView, 0, 0);
            pickerGrid.Children.Add(okControlButton, 0, 1);

            customColorPickerFrame.Content = pickerGrid;
            customColorPickerFrame.SetBinding(VisualElement.IsVisibleProperty, isVisiblePropertyBinding);

            return customColorPickerFrame;
        }

        /// <summary>
        /// Added last, so the loading view covers the whole layout above every other child. It
        /// receives the binding context as a BaseViewModel, which is null if the context isn't one.
        /// </summary>
        public void InitializePleaseWait()
        {
            // Runs inside InitializeComponent, so it gets the view model the constructor set just
            // before.
            var pleaseWaitStackLayout = new PleaseWaitView(this.BindingContext as BaseViewModel, "Loading Data");

            MainLayout.Children.Add(pleaseWaitStackLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
        }

        /// <summary>
        /// Binds a color property two-way through a new AppointmentColorConverter on each call, so
        /// each swatch, sample label and native picker converts between the bound view-model value
        /// and the control's color.
        /// </summary>
        void BindApptColor(
            Xamarin.Forms.View ctl,
            BindableProperty prop, string path)
        {
            ctl.SetBinding(prop, path, BindingMode.TwoWay, new AppointmentColorConverter());
        }
    }
}
