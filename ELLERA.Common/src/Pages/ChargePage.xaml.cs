/*
 * Builds the charge page in code on a single RelativeLayout and binds every control to the view
 * model by property path. The constructor flag chooses between two builds. The setting build edits
 * a template: it adds section and save buttons or a menu icon, a reason picker and the edit,
 * reorder and quick-settings dialogs. The other build enters charges: it adds the patient summary,
 * Clear and Submit buttons, facility, provider and case popups, and a size handler that reshapes
 * the summary columns. InitializeComponent builds the toolbar first, then the summary grid, then
 * the content below it, and adds the full-page overlay dialogs last. MessagingCenter subscriptions
 * toggle and unfocus the pickers and clear the busy flag, and the "UnsubscribeToEvents" message
 * removes them.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Layouts;
using ELLERA.Common.Services;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Views;
using Common.Controls;
using Android.Runtime;
using System;
using System.Linq;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.Pages
{
    public class ChargePage : BaseContentPage
    {
        #region Constructors

        /// <summary>
        /// Static font sizes shared by every instance and read when the custom template selector is
        /// built. They are computed once from the device idiom when the type is first used.
        /// </summary>
        public static readonly NamedSize LabelFontSize = (Device.Idiom == TargetIdiom.Phone) ? NamedSize.Large : NamedSize.Large;
        /// <summary>
        /// Size of the down-arrow glyph in the template selector: Micro on phones and Small on
        /// other idioms.
        /// </summary>
        public static readonly NamedSize IconFontSize = (Device.Idiom == TargetIdiom.Phone) ? NamedSize.Micro : NamedSize.Small;

        #endregion

        #region Fields

        internal Button AddSectionButton;
        internal Label AppointmentReasonNameLabel;
        internal Label AppointmentReasonValueLabel;
        internal Button BackToMainPageButton1;
        internal Image BackToMainPageButton;
        internal Image MoreVerticalButton;
        internal Button ChangeTemplateSettingsButton;
        internal ScrollView ChargesEntrySectionsScrollView;
        internal Button ClearDataEntryButton;
        internal Label DateOfServiceNameLabel;
        internal Label DateOfServiceValueLabel;
        internal SearchDialogView DiagnosisCodeSearchView;
        internal DialogFacilityListView FacilityListView;
        internal Label HeaderLabel;
        internal ExtendedPicker HiddenTemplatePicker;
        internal Frame CurrentTemplatePicker;
        internal Label selectedTemplateLabel;
        internal Label downArrowButtonLabel;
        internal ExtendedPicker TemplatePicker;
        internal RelativeLayout MainLayout;
        internal Grid NavigationToolbar;
        internal Label PatientAddress1CityNameLabel;
        internal Label PatientAddress1CityValueLabel;
        internal Label PatientAgeNameLabel;
        internal Label PatientAgeValueLabel;
        internal Label PatientBirthdayNameLabel;
        internal StackLayout PatientBirthdayValueAgeSexLayout;
        internal Label PatientBirthdayValueLabel;
        internal Label PatientCopayNameLabel;
        internal Label PatientCopayValueLabel;
        internal Label PatientFullNameNameLabel;
        internal Label PatientFullNameValueLabel;
        internal Label PatientGuarantorBalanceNameLabel;
        internal Label PatientGuarantorBalanceValueLabel;
        internal Label PatientHomePhoneNameLabel;
        internal Label PatientHomePhoneValueLabel;
        internal Label PatientInsuranceNameLabel;
        internal Label PatientInsuranceValueLabel;
        internal Label PatientPhysicianNameLabel;
        internal Label PatientPhysicianValueLabel;
        internal Label ChangeProviderButtonLabel;
        internal Label FacilityLabel;
        internal Label FacilityValueLabel;
        internal Label ChangeFacilityButtonLabel;
        internal Label PatientPrimaryStateZipNameLabel;
        internal Label PatientPrimaryStateZipValueLabel;
        internal Label PatientReferringProviderNameLabel;
        internal Label PatientReferringProviderValueLabel;
        internal Label PatientSexNameLabel;
        internal Label PatientSexValueLabel;
        internal Frame PatientSummaryInfoFrame;
        internal Grid PatientSummaryInfoInnerGrid;
        internal Grid PatientSummaryInfoOuterGrid;
        internal PleaseWaitView PleaseWaitMessage;
        internal SearchDialogView ProcedureCodeSearchView;
        internal DialogSimpleListView ProviderListView;
        internal DialogMenuOptionsView MoreMenuOptionsView;
        internal Button SaveTemplateAsButton;
        internal Button SaveTemplateButton;
        internal Button SelectFacilityButton;
        internal Button SelectProviderButton;
        internal Button SubmitChargesButton;
        internal Label TemplateNameLabel;
        internal DialogTextEntryView TextEntryDialogView;
        internal Dialog2TextEntryView TextEntry2DialogView;
        internal DialogTextEntrySwitchView TextEntrySwitchView;
        internal DialogQuickSettingsView QuickSettingsDialogView;
        internal DialogEditProcedureView EditProcedureDialogView;
        internal DialogEditDiagnosisView EditDiagnosisDialogView;
        internal DialogSimpleListView SimpleListDialogView;
        internal DialogMessageView MessageDialogView;
        internal DialogOrderSectionFieldsView OrderSectionFieldsDialogView;
        internal PatientDetailsToolbarView PatientDetailsToolbar;
        internal Picker ReasonPicker;
        internal DialogCaseListView CaseListView;
        internal SearchDialogView MultiItemSearchView;

        /// <summary>
        /// Star weights for summary column 1 in each orientation; column 3 gets the remainder (1
        /// minus the ratio), so the pair always sums to 1.
        /// </summary>
        const double HeaderCol1Ratio_Landscape = 0.65;
        const double HeaderCol1Ratio_Portrait = 0.70;
        /// <summary>
        /// Tapping the template frame once runs TapGestureRecognizer2_Tapped, which opens the
        /// hidden template picker.
        /// </summary>
        internal TapGestureRecognizer pickerGestureRecognizer = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        internal TapGestureRecognizer pickerGestureRecognizer2 = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        internal TapGestureRecognizer pickerGestureRecognizer3 = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        /// <summary>
        /// True when the page is built for template settings rather than charge entry. It is set
        /// before InitializeComponent because nearly every Initialize method branches on it, so it
        /// must not change after construction.
        /// </summary>
        readonly bool _isSettingModel;

        #endregion

        #region Properties

        /// <summary>
        /// Typed view of the binding context. It is null when the context is not a
        /// ChargeSettingViewModel, including before the context is assigned.
        /// </summary>
        ChargeSettingViewModel ViewModel => BindingContext as ChargeSettingViewModel;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Reweights summary columns 1 and 3 when the page turns. In portrait (Height &gt; Width)
        /// they become 0.70* and 0.30*; in landscape they become 0.65* and 0.35*. A square page
        /// matches neither branch and keeps its weights. The grid comes from PatientDetailsView and
        /// must have at least four column definitions. That grid exists only outside setting mode,
        /// which is the only mode where this handler is attached.
        /// </summary>
        void ChargePage_SizeChanged(object sender, EventArgs e)
        {
            if (this.Height > this.Width)
            {
                // Comparing the current weight first skips the reassignment when the orientation
                // has not changed, so repeated size events do not reset the GridLength and re-run
                // the layout.
                if (PatientSummaryInfoInnerGrid.ColumnDefinitions[1].Width.Value != HeaderCol1Ratio_Portrait)
                {
                    PatientSummaryInfoInnerGrid.ColumnDefinitions[1].Width = new GridLength(HeaderCol1Ratio_Portrait, GridUnitType.Star);
                    PatientSummaryInfoInnerGrid.ColumnDefinitions[3].Width = new GridLength((1.0 - HeaderCol1Ratio_Portrait), GridUnitType.Star);
                }
            }
            if (this.Width > this.Height)
            {
                if (PatientSummaryInfoInnerGrid.ColumnDefinitions[1].Width.Value != HeaderCol1Ratio_Landscape)
                {
                    PatientSummaryInfoInnerGrid.ColumnDefinitions[1].Width = new GridLength(HeaderCol1Ratio_Landscape, GridUnitType.Star);
                    PatientSummaryInfoInnerGrid.ColumnDefinitions[3].Width = new GridLength((1.0 - HeaderCol1Ratio_Landscape), GridUnitType.Star);
                }
            }
        }

        #endregion

        /// <summary>
        /// Setting mode builds the template editor; otherwise the page builds the charge-entry
        /// screen. InitializeComponent must run after the flag is stored, and the subscriptions
        /// below need the pickers it creates.
        /// </summary>
        public ChargePage(bool isSettingMode)
        {
            _isSettingModel = isSettingMode;
            InitializeComponent();
            if (!isSettingMode)
            {
                // Only entry mode has the patient summary inner grid that the size handler
                // resizes, so only entry mode listens for size changes.
                SizeChanged += ChargePage_SizeChanged;

                // When a ChargeReviewViewModel sends "CancelOnChargeReview", the busy flag on this
                // page's binding context is cleared so the page leaves its busy state. The null
                // check covers a context that is not a BaseViewModel.
                MessagingCenter.Subscribe<ChargeReviewViewModel>(this, "CancelOnChargeReview", (obj) =>
                {
                    var vm = BindingContext as BaseViewModel;
                    if (vm != null)
                    {
                        if (vm.IsViewModelBusy)
                            vm.IsViewModelBusy = false;
                    }
                });
            }
            // When a NavigationPage sends this message, both pickers lose focus. Both exist in
            // every mode, because InitializeComponent always creates them.
            MessagingCenter.Subscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn", (obj) =>
            {
                HiddenTemplatePicker.Unfocus();
                ReasonPicker.Unfocus();
            });

            // Teardown hook: the first BaseViewModel to send "UnsubscribeToEvents" removes this
            // handler and the other page subscriptions. After that, later picker-state, PIN-entry
            // and cancel messages no longer reach the page. MessagingCenter matches on sender
            // type, so the message must be sent with BaseViewModel as the sender type.
            MessagingCenter.Subscribe<BaseViewModel>(this, "UnsubscribeToEvents", (vm) =>
            {
                MessagingCenter.Unsubscribe<BaseViewModel>(this, "UnsubscribeToEvents");
                // Removes every "IsPickerActiveChanged" subscription held by this page, including
                // the one in InitializeHiddenTemplatePicker and, if it was made, the one in
                // InitializeTemplatePicker.
                MessagingCenter.Unsubscribe<BaseViewModel, bool>(this, "IsPickerActiveChanged");
                MessagingCenter.Unsubscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn");
                MessagingCenter.Unsubscribe<ChargeReviewViewModel>(this, "CancelOnChargeReview");
            });
        }

        void AddTopPaddingForNotOverlappingiOSDeviceTopStatusBar()
        {
        }

        /// <summary>
        /// Builds the three-dot menu icon used on phones. Its tap runs MoreMenuOptionsCommand,
        /// resolved against the binding context the image inherits from the toolbar.
        /// </summary>
        void InitializeMoreVerticalButton()
        {
            // Device.OnPlatform is given the same image file for all three platforms, so every
            // platform shows the same icon.
            MoreVerticalButton = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("more_vert_black.png"), ImageSource.FromFile("more_vert_black.png"), ImageSource.FromFile("more_vert_black.png")),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = HomePage.TbIconSize
            };

            var moreMenuOptionsTGR = new TapGestureRecognizer();
            moreMenuOptionsTGR.SetBinding(TapGestureRecognizer.CommandProperty, "MoreMenuOptionsCommand");
            MoreVerticalButton.GestureRecognizers.Add(moreMenuOptionsTGR);
        }

        /// <summary>
        /// Tablet-only setting-mode button that runs AddSectionCommand. It is placed in toolbar
        /// column 3.
        /// </summary>
        void InitializeAddSectionButton()
        {
            AddSectionButton = new Button
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Padding = new Thickness(0),
                Text = "Add Section"
            };
            // enough to see the description of the button, but should also be scaled
            AddSectionButton.WidthRequest = 120;
            AddSectionButton.SetBinding(Button.CommandProperty, "AddSectionCommand");
        }

        /// <summary>
        /// Builds a name/value label pair: the name label is plain text and the value label is bold
        /// and shows Patient.AppointmentReason from the binding context.
        /// </summary>
        void InitializeAppointmentReason()
        {
            AppointmentReasonNameLabel = new Label
            {
                Text = "Appt Reason",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            AppointmentReasonValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            AppointmentReasonValueLabel.SetBinding(Label.TextProperty, "Patient.AppointmentReason");
        }

        /// <summary>
        /// Exactly one of the two back controls is created per call. Phones get the arrow image
        /// (BackToMainPageButton) with a tap recognizer, and other idioms get a text button
        /// (BackToMainPageButton1). InitializeNavigationToolbar places whichever one matches the
        /// same idiom test in column 0. Both run BackToMainPageCommand.
        /// </summary>
        void InitializeBackToMainPageButton()
        {
            if (Device.Idiom != TargetIdiom.Phone)
            {
                BackToMainPageButton1 = new Button
                {
                    Font = Font.SystemFontOfSize(NamedSize.Small),
                    Padding = new Thickness(0),
                    Text = "Back"
                };
                BackToMainPageButton1.SetBinding(Button.CommandProperty, "BackToMainPageCommand");
            }
            else
            {
                BackToMainPageButton = new Image()
                {
                    Source = Device.OnPlatform(ImageSource.FromFile("left_arrow_595959.png"), ImageSource.FromFile("left_arrow_595959.png"), ImageSource.FromFile("left_arrow_595959.png")),
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = HomePage.TbIconSize
                };

                var showMainPageTGR = new TapGestureRecognizer();
                showMainPageTGR.SetBinding(TapGestureRecognizer.CommandProperty, "BackToMainPageCommand");
                BackToMainPageButton.GestureRecognizers.Add(showMainPageTGR);
            }
        }

        /// <summary>
        /// Creates the invisible picker that actually holds the template list. The visible frame
        /// from InitializeCustomTemplateListSelector only shows the current name, and its tap
        /// focuses this picker to open the list. Each item is shown by its Name property.
        /// </summary>
        void InitializeHiddenTemplatePicker()
        {
            HiddenTemplatePicker = new ExtendedPicker
            {
                Title = "Select Template",
                VerticalOptions = LayoutOptions.StartAndExpand,
                ItemDisplayBinding = new Binding("Name")
            };

            // On iOS the selection is committed only when the user finishes with the picker, not
            // while the wheel scrolls. This keeps SelectedTemplateOption from changing once for
            // every row passed.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(HiddenTemplatePicker.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            HiddenTemplatePicker.TextColor = Color.Blue;
            HiddenTemplatePicker.BackgroundColor = Color.Khaki;
            // Two-way so a template picked by the user updates SelectedTemplateOption, and a
            // change made by the view model updates the picker.
            HiddenTemplatePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedTemplateOption", BindingMode.TwoWay));
            HiddenTemplatePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("AvailableTemplateOptions", BindingMode.OneWay));
            HiddenTemplatePicker.IsVisible = false;

            // A view model can enable or disable template and reason selection together.
            // ReasonPicker is created later in InitializeComponent, so it is checked before use.
            MessagingCenter.Subscribe<BaseViewModel, bool>(this, "IsPickerActiveChanged", (vm, bIsPickerEnabled) =>
            {
                HiddenTemplatePicker.IsEnabled = bIsPickerEnabled;
                if (ReasonPicker != null)
                {
                    ReasonPicker.IsEnabled = bIsPickerEnabled;
                }
            });
        }

        void InitializeChangeTemplateSettingsButton()
        {
            ChangeTemplateSettingsButton = new Button
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Padding = new Thickness(0),
                Text = "Settings"
            };
            ChangeTemplateSettingsButton.SetBinding(Button.CommandProperty, "ChangeTemplateSettingsCommand");
        }

        /// <summary>
        /// Builds the scrolling area that holds the charge sections. The WrapLayout receives the
        /// mode flag and takes its items from ChargeSections.
        /// </summary>
        void InitializeChargesEntrySections()
        {
            var wrapLayout = new WrapLayout(_isSettingModel);

            wrapLayout.SetBinding(WrapLayout.ItemsSourceProperty, nameof(ChargeSettingViewModel.ChargeSections));

            ChargesEntrySectionsScrollView = new ScrollView
            {
                BackgroundColor = Color.White,
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = false,
                Content = wrapLayout
            };

            // The scroll view sits directly under the patient summary grid and fills the rest of
            // the page. Its height is the page height minus the toolbar, the summary and the
            // 2-unit gap that InitializePatientSummaryInfo leaves above the summary. For example,
            // a page 800 high with a 45-high toolbar and a 200-high summary places the summary at
            // Y 47 and the scroll view at Y 247 with height 553, ending at 800. Both the toolbar
            // and PatientSummaryInfoOuterGrid must already exist here.
            MainLayout.Children.Add(ChargesEntrySectionsScrollView,
                Constraint.RelativeToView(PatientSummaryInfoOuterGrid, (parent, sibling) => { return sibling.X + 0; }),
                Constraint.RelativeToView(PatientSummaryInfoOuterGrid, (parent, sibling) => { return sibling.Y + sibling.Height + 0; }),
                Constraint.RelativeToParent((parent) => { return (parent.Width); }),
                Constraint.RelativeToParent((parent) => { return (parent.Height - NavigationToolbar.Height - PatientSummaryInfoOuterGrid.Height - 2); })
            );
        }

        /// <summary>
        /// Entry-mode button that runs ClearDataEntryCommand. The spaces in its text widen it.
        /// </summary>
        void InitializeClearDataEntryButton()
        {
            ClearDataEntryButton = new Button
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Padding = new Thickness(0),
                Text = " Clear "
            };
            // On iOS the button gets a 1-unit border; other platforms keep their default.
            if (Device.RuntimePlatform == "iOS")
            {
                ClearDataEntryButton.BorderWidth = 1;
            }
            ClearDataEntryButton.SetBinding(Button.CommandProperty, "ClearDataEntryCommand");
        }

        /// <summary>
        /// Returns a new filler label for toolbar column 4 between Clear and Submit. On phones it
        /// is empty, and on other idioms two spaces add a small gap.
        /// </summary>
        Label InitializeSpacer()
        {
            var spacer = new Label();
            spacer.Text = Device.Idiom == TargetIdiom.Phone ? "" : "  ";
            return spacer;
        }

        /// <summary>
        /// The call order matters. The toolbar must exist before the summary grid, which is
        /// positioned relative to it. The summary grid must exist before the reason picker is added
        /// to it and before the sections area is placed under it. The overlays come last. Later
        /// children of the RelativeLayout draw above earlier ones, so each dialog covers the
        /// content and the wait message.
        /// </summary>
        void InitializeComponent()
        {
            MainLayout = new RelativeLayout();
            InitializeNavigationToolbar();
            InitializePatientSummaryInfo();
            InitializeReasonPicker();
            InitializeChargesEntrySections();
            InitializePleaseWaitMessage();
            InitializeTerminologySearchPopups();
            InitializeSectionFieldReorderPopup();
            InitializeReusableDialogPopup();
            InitializeFacilityPopup();
            InitializeProviderPopup();
            InitializeCasePopup();
            InitializeSimpleListPopup();
            InitializeMessagePopup();
            InitializeSettingsDialog();
            InitializeTerminologyEditDialogs();
            InitializeMoreMenuOptionsPopup();

            Content = MainLayout;
        }

        /// <summary>
        /// Builds the service date pair. Phones get the shorter caption, and the value shows
        /// Patient.StringDateOfServiceMil.
        /// </summary>
        void InitializeDateOfService()
        {
            DateOfServiceNameLabel = new Label
            {
                Text = Device.Idiom == TargetIdiom.Phone ? "SvcDate" : "Date of Service",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            DateOfServiceValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            DateOfServiceValueLabel.SetBinding(Label.TextProperty, "Patient.StringDateOfServiceMil");
        }

        /// <summary>
        /// Entry mode only: a full-page facility dialog whose constructor receives the view model
        /// name as a string. It stays hidden or shown according to its own bindings.
        /// </summary>
        void InitializeFacilityPopup()
        {
            if (!_isSettingModel)
            {
                FacilityListView = new DialogFacilityListView("FacilityListDialogViewModel")
                {
                    IsClippedToBounds = true
                };
                MainLayout.Children.Add(FacilityListView,
                    Constraint.RelativeToParent((parent) => { return (parent.X); }),
                    Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );
            }
        }

        /// <summary>
        /// Page title label; phones use the Medium size and other idioms Large.
        /// </summary>
        void InitializeHeaderLabel()
        {
            HeaderLabel = new Label
            {
                Text = "Enter Charges",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Medium : NamedSize.Large, FontAttributes.Bold)
            };
        }

        /// <summary>
        /// Builds the top bar as a seven-column grid with one 35-high row. Column 0 holds back,
        /// column 1 (star) the template selector, and column 2 (1 unit wide) the hidden picker.
        /// Columns 3 to 6 are auto-sized slots whose contents depend on the mode and the idiom. The
        /// bar is pinned at the top and spans the page width, and its height comes from its own
        /// measure.
        /// </summary>
        void InitializeNavigationToolbar()
        {
            NavigationToolbar = new Grid
            {
                Padding = new Thickness(5, 5, 5, 5),
                BackgroundColor = Color.White
            };

            NavigationToolbar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });

            NavigationToolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            NavigationToolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // A 1-unit column for the invisible HiddenTemplatePicker, so that the picker exists in
            // the visual tree and can take focus without taking up toolbar space.
            NavigationToolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            NavigationToolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            NavigationToolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            NavigationToolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            NavigationToolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            InitializeBackToMainPageButton();
            if (Device.Idiom == TargetIdiom.Phone)
            {
                NavigationToolbar.Children.Add(BackToMainPageButton, 0, 0);
            }
            else
                NavigationToolbar.Children.Add(BackToMainPageButton1, 0, 0);

            InitializeHiddenTemplatePicker();
            NavigationToolbar.Children.Add(HiddenTemplatePicker, 2, 0);

            // Must run before the StackLayout below, which puts CurrentTemplatePicker into its
            // Children.
            InitializeCustomTemplateListSelector();

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    CurrentTemplatePicker
                },
                Padding = 0,
                Margin = 0
            };

            CurrentTemplatePicker.HorizontalOptions = LayoutOptions.Center;
            CurrentTemplatePicker.VerticalOptions = LayoutOptions.CenterAndExpand;

            // Setting mode on a phone shows only the selector and the three-dot icon in column 5.
            // On larger idioms it shows Add Section, Save, Save As and Settings in columns 3 to 6.
            if (_isSettingModel)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    InitializeMoreVerticalButton();

                    NavigationToolbar.Children.Add(layout, 1, 0);
                    NavigationToolbar.Children.Add(MoreVerticalButton, 5, 0);
                }
                else
                {
                    InitializeAddSectionButton();
                    InitializeSaveTemplateButton();
                    InitializeSaveTemplateAsButton();
                    InitializeChangeTemplateSettingsButton();

                    NavigationToolbar.Children.Add(layout, 1, 0);
                    NavigationToolbar.Children.Add(AddSectionButton, 3, 0);
                    NavigationToolbar.Children.Add(SaveTemplateButton, 4, 0);
                    NavigationToolbar.Children.Add(SaveTemplateAsButton, 5, 0);
                    NavigationToolbar.Children.Add(ChangeTemplateSettingsButton, 6, 0);
                }
            }
            else
            {
                InitializeClearDataEntryButton();

                InitializeSelectFacilityButton();
                InitializeSelectProviderButton();
                InitializeSubmitChargesButton();

                NavigationToolbar.Children.Add(layout, 1, 0);
                NavigationToolbar.Children.Add(ClearDataEntryButton, 3, 0);
                NavigationToolbar.Children.Add(InitializeSpacer(), 4, 0);
                NavigationToolbar.Children.Add(SubmitChargesButton, 5, 0);

                if (Device.Idiom == TargetIdiom.Phone)
                {
                    InitializeMoreVerticalButton();

                    NavigationToolbar.Children.Add(MoreVerticalButton, 6, 0);
                }
            }

            // Only X, Y and width are constrained; the height is left to the grid's own
            // measurement. The views positioned relative to the toolbar read that measured height.
            MainLayout.Children.Add(NavigationToolbar,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return (parent.Width); })
            );
        }

        /// <summary>
        /// Builds an "Associated Reason" row with a bold caption and a picker that fills the rest
        /// of the width. The picker shows each item's Name, takes its items from ReasonList and
        /// binds SelectedReason two-way.
        /// </summary>
        void InitializeReasonPicker()
        {
            var cGrid = new Grid();
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var dataLabel = new Label
            {
                Text = "Associated Reason: ",
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            ReasonPicker = new Picker
            {
                Title = "Please select",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemDisplayBinding = new Binding("Name")
            };

            // As with the template picker, iOS commits the reason only when the user finishes
            // selecting.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(ReasonPicker.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            ReasonPicker.TextColor = Color.Blue;
            ReasonPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedReason", BindingMode.TwoWay));
            ReasonPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ReasonList", BindingMode.OneWay));

            cGrid.Children.Add(dataLabel, 0, 0);
            cGrid.Children.Add(ReasonPicker, 1, 0);

            // The row is shown only in setting mode, where it becomes the sole child of the
            // otherwise empty summary grid. In entry mode ReasonPicker is still created, so the
            // unfocus and enable handlers can reach it.
            if (_isSettingModel)
            {
                PatientSummaryInfoOuterGrid.Children.Add(cGrid);
            }
        }

        /// <summary>
        /// Each of the following Initialize methods builds a caption/value label pair in the same
        /// style: a plain black caption and a bold black value bound to a path on the binding
        /// context. Values that may be long use tail truncation so they end with an ellipsis
        /// instead of wrapping.
        /// </summary>
        void InitializePatientAddress1City()
        {
            PatientAddress1CityNameLabel = new Label
            {
                Text = "Address",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientAddress1CityValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PatientAddress1CityValueLabel.SetBinding(Label.TextProperty, "Patient.Address1City");
        }

        /// <summary>
        /// Age value bound to Patient.Age, with no truncation.
        /// </summary>
        void InitializePatientAge()
        {
            PatientAgeNameLabel = new Label
            {
                Text = "Age",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientAgeValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            PatientAgeValueLabel.SetBinding(Label.TextProperty, "Patient.Age");
        }

        void InitializePatientBirthday()
        {
            PatientBirthdayNameLabel = new Label
            {
                Text = "DOB",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientBirthdayValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            PatientBirthdayValueLabel.SetBinding(Label.TextProperty, "Patient.Birthday");
        }

        /// <summary>
        /// Copay value from Patient.Copay, truncated at the tail when it does not fit.
        /// </summary>
        void InitializePatientCopay()
        {
            PatientCopayNameLabel = new Label
            {
                Text = "Copay",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientCopayValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PatientCopayValueLabel.SetBinding(Label.TextProperty, "Patient.Copay");
        }

        void InitializePatientFullName()
        {
            PatientFullNameNameLabel = new Label
            {
                Text = "Patient",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientFullNameValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PatientFullNameValueLabel.SetBinding(Label.TextProperty, "Patient.FullName");
        }

        /// <summary>
        /// Guarantor balance value from Patient.GuarantorBalance, truncated at the tail.
        /// </summary>
        void InitializePatientGuarantorBalance()
        {
            PatientGuarantorBalanceNameLabel = new Label
            {
                Text = "Guarantor Balance",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientGuarantorBalanceValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PatientGuarantorBalanceValueLabel.SetBinding(Label.TextProperty, "Patient.GuarantorBalance");
        }

        void InitializePatientHomePhone()
        {
            PatientHomePhoneNameLabel = new Label
            {
                Text = "Phone",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientHomePhoneValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            PatientHomePhoneValueLabel.SetBinding(Label.TextProperty, "Patient.HomePhone");
        }

        void InitializePatientInsurance()
        {
            PatientInsuranceNameLabel = new Label
            {
                Text = "Insurance",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientInsuranceValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PatientInsuranceValueLabel.SetBinding(Label.TextProperty, "Patient.Insurance");
        }

        /// <summary>
        /// Unlike the Patient.* pairs, the provider value binds to ProviderName at the top of the
        /// binding context. It also builds a tappable ▶ label that runs SelectProviderCommand, the
        /// same command as SelectProviderButton.
        /// </summary>
        void InitializePatientPhysician()
        {
            PatientPhysicianNameLabel = new Label
            {
                Text = Device.Idiom == TargetIdiom.Phone ? "Provider" : "Provider",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientPhysicianValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PatientPhysicianValueLabel.SetBinding(Label.TextProperty, "ProviderName");
            ChangeProviderButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            var selectProviderTGR = new TapGestureRecognizer();
            selectProviderTGR.SetBinding(TapGestureRecognizer.CommandProperty, "SelectProviderCommand");
            ChangeProviderButtonLabel.GestureRecognizers.Add(selectProviderTGR);
        }

        /// <summary>
        /// The facility value binds to LongFacilityName on the context. The ▶ label runs
        /// SelectFacilityCommand, the same command as SelectFacilityButton.
        /// </summary>
        void InitializeFacility()
        {
            FacilityLabel = new Label
            {
                Text = Device.Idiom == TargetIdiom.Phone ? "Facility" : "Facility",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            FacilityValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            FacilityValueLabel.SetBinding(Label.TextProperty, "LongFacilityName");
            ChangeFacilityButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            var selectFacilityTGR = new TapGestureRecognizer();
            selectFacilityTGR.SetBinding(TapGestureRecognizer.CommandProperty, "SelectFacilityCommand");
            ChangeFacilityButtonLabel.GestureRecognizers.Add(selectFacilityTGR);
        }

        /// <summary>
        /// The caption is empty text, so the state/zip value stands without a heading.
        /// </summary>
        void InitializePatientPrimaryStateZip()
        {
            PatientPrimaryStateZipNameLabel = new Label
            {
                Text = "",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientPrimaryStateZipValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            PatientPrimaryStateZipValueLabel.SetBinding(Label.TextProperty, "Patient.PrimaryStateZip");
        }

        /// <summary>
        /// Referring provider value from Patient.ReferringProvider, truncated at the tail.
        /// </summary>
        void InitializePatientReferringProvider()
        {
            PatientReferringProviderNameLabel = new Label
            {
                Text = "Referring Provider",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientReferringProviderValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PatientReferringProviderValueLabel.SetBinding(Label.TextProperty, "Patient.ReferringProvider");
        }

        void InitializePatientSex()
        {
            PatientSexNameLabel = new Label
            {
                Text = "Sex",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientSexValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            PatientSexValueLabel.SetBinding(Label.TextProperty, "Patient.Sex");
        }

        /// <summary>
        /// Adds the summary grid 2 units below the toolbar at full width. Its height is left to its
        /// own measure; the sections scroll view subtracts that height and the same 2-unit gap.
        /// </summary>
        void InitializePatientSummaryInfo()
        {
            InitializePatientSummaryInfoOuterGrid();

            MainLayout.Children.Add(PatientSummaryInfoOuterGrid,
                Constraint.RelativeToView(NavigationToolbar, (parent, sibling) => { return (sibling.X + 0); }),
                Constraint.RelativeToView(NavigationToolbar, (parent, sibling) => { return (sibling.Y + sibling.Height + 2); }),
                Constraint.RelativeToParent((parent) => { return (parent.Width); })
            );
        }

        /// <summary>
        /// Wraps the inner grid in a gray outline with 5 units of padding. The inner grid must
        /// already be built, because Content takes the reference held at this moment.
        /// </summary>
        void InitializePatientSummaryInfoFrame()
        {
            PatientSummaryInfoFrame = new Frame
            {
                OutlineColor = Color.Gray,
                HasShadow = false,
                Padding = 5,
                Content = PatientSummaryInfoInnerGrid
            };
        }

        /// <summary>
        /// Only the grid is taken from a new PatientDetailsView; that view itself is not added to
        /// the page. ChargePage_SizeChanged later reweights this grid's columns 1 and 3.
        /// </summary>
        void InitializePatientSummaryInfoInnerGrid()
        {
            var patientDetailsView = new PatientDetailsView();
            PatientSummaryInfoInnerGrid = patientDetailsView.PatientSummaryInfoInnerGrid;
        }

        /// <summary>
        /// The summary grid has one auto row and one star column with 5 units of side and bottom
        /// padding. In setting mode nothing is added here, which leaves room for the reason row. In
        /// entry mode phones get a zero-padding, two-row layout: a PatientDetailsToolbarView above
        /// the unframed inner grid. Other idioms get the framed inner grid alone.
        /// </summary>
        void InitializePatientSummaryInfoOuterGrid()
        {
            PatientSummaryInfoOuterGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = new Thickness(5, 0, 5, 5),
            };

            if (!_isSettingModel)
            {
                InitializePatientSummaryInfoInnerGrid();

                InitializePatientSummaryInfoFrame();

                if (Device.Idiom == TargetIdiom.Phone)
                {
                    PatientSummaryInfoOuterGrid.Padding = new Thickness(0, 0, 0, 0);

                    // Second auto row, so the details toolbar (row 0) and the inner grid (row 1)
                    // are stacked instead of overlapping.
                    PatientSummaryInfoOuterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    PatientSummaryInfoOuterGrid.Children.Add(new PatientDetailsToolbarView(), 0, 0);
                    PatientSummaryInfoOuterGrid.Children.Add(PatientSummaryInfoInnerGrid, 0, 1);
                }
                else
                {
                    PatientSummaryInfoOuterGrid.Children.Add(PatientSummaryInfoFrame);
                }
            }
        }

        /// <summary>
        /// Full-page "Loading Data" overlay. It is added before the dialogs, so an open dialog
        /// draws above it.
        /// </summary>
        void InitializePleaseWaitMessage()
        {
            PleaseWaitMessage = new PleaseWaitView("Loading Data")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(PleaseWaitMessage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
        }

        /// <summary>
        /// Shared full-page list dialog for both modes. Each dialog view receives the name of its
        /// view model as a string.
        /// </summary>
        void InitializeSimpleListPopup()
        {
            SimpleListDialogView = new DialogSimpleListView("SimpleListDialogViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(SimpleListDialogView,
                Constraint.RelativeToParent((parent) => { return (parent.X); }),
                Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
        }

        void InitializeMessagePopup()
        {
            MessageDialogView = new DialogMessageView("MessageDialogViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(MessageDialogView,
                Constraint.RelativeToParent((parent) => { return (parent.X); }),
                Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
        }

        /// <summary>
        /// Entry mode only: a separate list dialog, built from the same DialogSimpleListView type,
        /// for choosing a provider.
        /// </summary>
        void InitializeProviderPopup()
        {
            if (!_isSettingModel)
            {
                ProviderListView = new DialogSimpleListView("ProviderListDialogViewModel")
                {
                    IsClippedToBounds = true
                };
                MainLayout.Children.Add(ProviderListView,
                    Constraint.RelativeToParent((parent) => { return (parent.X); }),
                    Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );
            }
        }

        /// <summary>
        /// Setting mode only: full-page dialogs for editing a procedure entry and a diagnosis
        /// entry, added in that order. The diagnosis dialog is therefore drawn above the procedure
        /// dialog.
        /// </summary>
        void InitializeTerminologyEditDialogs()
        {
            if (_isSettingModel)
            {
                EditProcedureDialogView = new DialogEditProcedureView("EditProcedureDialogViewModel")
                {
                    IsClippedToBounds = true
                };
                MainLayout.Children.Add(EditProcedureDialogView,
                    Constraint.RelativeToParent((parent) => { return (parent.X); }),
                    Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );

                EditDiagnosisDialogView = new DialogEditDiagnosisView("EditDiagnosisDialogViewModel")
                {
                    IsClippedToBounds = true
                };
                MainLayout.Children.Add(EditDiagnosisDialogView,
                    Constraint.RelativeToParent((parent) => { return (parent.X); }),
                    Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );
            }
        }

        /// <summary>
        /// Setting mode only: the full-page quick settings dialog.
        /// </summary>
        void InitializeSettingsDialog()
        {
            if (_isSettingModel)
            {
                QuickSettingsDialogView = new DialogQuickSettingsView("QuickSettingsDialogViewModel")
                {
                    IsClippedToBounds = true
                };
                MainLayout.Children.Add(QuickSettingsDialogView,
                    Constraint.RelativeToParent((parent) => { return (parent.X); }),
                    Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );
            }
        }

        /// <summary>
        /// Three general text-entry dialogs, present in both modes: one with a switch, one with a
        /// single field and one with two fields. Each fills the page.
        /// </summary>
        void InitializeReusableDialogPopup()
        {
            TextEntrySwitchView = new DialogTextEntrySwitchView("TextEntrySwitchDialogViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(TextEntrySwitchView,
                Constraint.RelativeToParent((parent) => { return (parent.X); }),
                Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );

            TextEntryDialogView = new DialogTextEntryView("TextEntryDialogViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(TextEntryDialogView,
                Constraint.RelativeToParent((parent) => { return (parent.X); }),
                Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );

            TextEntry2DialogView = new Dialog2TextEntryView("TextEntry2DialogViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(TextEntry2DialogView,
                Constraint.RelativeToParent((parent) => { return (parent.X); }),
                Constraint.RelativeToParent((parent) => { return (parent.Y); }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
        }

        /// <summary>
        /// The menu dialog starts at the toolbar's bottom edge and fills the rest of the page, so
        /// the toolbar stays uncovered. For example, a page 800 high with a 45-high toolbar gives Y
        /// 45 and height 755. Because it is built last, it draws above all other overlays.
        /// </summary>
        void InitializeMoreMenuOptionsPopup()
        {
            MoreMenuOptionsView = new DialogMenuOptionsView("MenuOptionDialogViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(MoreMenuOptionsView,
                Constraint.Constant(0),
                Constraint.RelativeToView(NavigationToolbar, (parent, sibling) => { return sibling.Bounds.Bottom; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToView(NavigationToolbar, (parent, sibling) => { return (parent.Height - sibling.Height); })
            );
        }

        /// <summary>
        /// Tablet setting-mode button that runs SaveTemplateAsCommand, placed in toolbar column 5.
        /// </summary>
        void InitializeSaveTemplateAsButton()
        {
            SaveTemplateAsButton = new Button
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Padding = new Thickness(0),
                Text = "Save As"
            };
            SaveTemplateAsButton.SetBinding(Button.CommandProperty, "SaveTemplateAsCommand");
        }

        /// <summary>
        /// Tablet setting-mode button that runs SaveTemplateCommand, placed in toolbar column 4.
        /// </summary>
        void InitializeSaveTemplateButton()
        {
            SaveTemplateButton = new Button
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Padding = new Thickness(0),
                Text = "Save"
            };
            SaveTemplateButton.SetBinding(Button.CommandProperty, "SaveTemplateCommand");
        }

        /// <summary>
        /// Text button bound to SelectFacilityCommand, the same command as the ▶ label next to the
        /// facility value.
        /// </summary>
        void InitializeSelectFacilityButton()
        {
            SelectFacilityButton = new Button
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Text = "Facility"
            };
            SelectFacilityButton.SetBinding(Button.CommandProperty, "SelectFacilityCommand");
        }

        void InitializeSelectProviderButton()
        {
            SelectProviderButton = new Button
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Text = "Provider"
            };
            SelectProviderButton.SetBinding(Button.CommandProperty, "SelectProviderCommand");
        }

        /// <summary>
        /// Entry-mode button that runs SubmitChargesCommand, placed in toolbar column 5. On iOS it
        /// gets a 1-unit border.
        /// </summary>
        void InitializeSubmitChargesButton()
        {
            SubmitChargesButton = new Button
            {
                Font = Font.SystemFontOfSize(NamedSize.Small),
                Padding = new Thickness(0),
                Text = " Submit "
            };
            if (Device.RuntimePlatform == "iOS")
            {
                SubmitChargesButton.BorderWidth = 1;
            }
            SubmitChargesButton.SetBinding(Button.CommandProperty, "SubmitChargesCommand");
        }

        /// <summary>
        /// Bold label showing the Name property of the current binding context.
        /// </summary>
        void InitializeTemplateNameLabel()
        {
            TemplateNameLabel = new Label
            {
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            TemplateNameLabel.SetBinding(Label.TextProperty, "Name");
        }

        /// <summary>
        /// Builds a visible variant of the template picker. It takes the same bindings as
        /// HiddenTemplatePicker, and its title is bound one way to SelectTemplate, which replaces
        /// the fixed title once the context supplies a value.
        /// </summary>
        void InitializeTemplatePicker()
        {
            TemplatePicker = new ExtendedPicker
            {
                Title = "Select Template",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ItemDisplayBinding = new Binding("Name")
            };
            TemplatePicker.SetBinding(Picker.TitleProperty, new Binding("SelectTemplate", BindingMode.OneWay));

            TemplatePicker.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(ExtendedPicker));
            // GetRealMetrics fills in the full physical display size in pixels, system bars
            // included, through the Android window manager of the application context.
            Android.Util.DisplayMetrics displayMetrics = new Android.Util.DisplayMetrics();

            Android.Views.IWindowManager windowManager = Android.App.Application.Context.GetSystemService(Android.App.Application.WindowService).JavaCast<Android.Views.IWindowManager>(); 
            windowManager.DefaultDisplay.GetRealMetrics(displayMetrics);
            // The test matches a 1920 by 1200 pixel display in either orientation; such a display
            // gets the Small font in place of Medium.
            if (displayMetrics.HeightPixels == 1920 && displayMetrics.WidthPixels == 1200 || displayMetrics.HeightPixels == 1200 && displayMetrics.WidthPixels == 1920)
            {
                TemplatePicker.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(ExtendedPicker));
            }

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(TemplatePicker.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            TemplatePicker.TextColor = Color.Blue;
            TemplatePicker.BackgroundColor = Color.Khaki;
            TemplatePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedTemplateOption", BindingMode.TwoWay));
            TemplatePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("AvailableTemplateOptions", BindingMode.OneWay));

            // A second "IsPickerActiveChanged" subscription from the same page. The teardown in
            // the constructor removes it together with the hidden picker's, because Unsubscribe
            // drops all of the page's subscriptions for that message.
            MessagingCenter.Subscribe<BaseViewModel, bool>(this, "IsPickerActiveChanged", (vm, bIsPickerEnabled) =>
            {
                TemplatePicker.IsEnabled = bIsPickerEnabled;
                if (ReasonPicker != null)
                {
                    ReasonPicker.IsEnabled = bIsPickerEnabled;
                }
            });
        }

        /// <summary>
        /// Builds the visible template selector: a gray label showing SelectTemplate in the star
        /// column and a ▼ glyph in an auto column. Fixed 20- and 5-unit columns pad the sides, and
        /// the grid asks for at least 200 units of width. The grid sits inside a centered
        /// horizontal stack inside a white, black-bordered frame. A tap on the frame goes to
        /// TapGestureRecognizer2_Tapped rather than to a picker of its own.
        /// </summary>
        void InitializeCustomTemplateListSelector()
        {
            var templateSelectorGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(20) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(20) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(5) }
                },
                MinimumWidthRequest = 200
            };

            var moreTemporaryViewFooterStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            selectedTemplateLabel = new Label
            {
                TextColor = Color.FromRgb(153, 153, 153),
                Font = Font.SystemFontOfSize(LabelFontSize, FontAttributes.None),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            selectedTemplateLabel.SetBinding(Label.TextProperty, new Binding("SelectTemplate"));
            templateSelectorGrid.Children.Add(selectedTemplateLabel, 1, 0);

            downArrowButtonLabel = new Label
            {
                Text = "▼",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(IconFontSize, FontAttributes.Bold),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            templateSelectorGrid.Children.Add(downArrowButtonLabel, 3, 0);
            moreTemporaryViewFooterStackLayout.Children.Add(templateSelectorGrid);

            CurrentTemplatePicker = new Frame
            {
                CornerRadius = 2f,
                BackgroundColor = Color.White,
                Content = moreTemporaryViewFooterStackLayout,
                Padding = new Thickness(5, 2, 0, 2), // Forcing no padding causes BorderColor to be black. Adding padding allows border to be gray.
                BorderColor = Color.Black
            };
            pickerGestureRecognizer.Tapped += TapGestureRecognizer2_Tapped;
            CurrentTemplatePicker.GestureRecognizers.Add(pickerGestureRecognizer);
        }

        /// <summary>
        /// Focuses the hidden picker on the UI thread so that its selection list opens. It then
        /// reads the major Android version from the release string, for example "8.1.0" gives 8 and
        /// "10" gives 10. On versions below 9 the picker is unfocused right after the focus call.
        /// </summary>
        private void TapGestureRecognizer2_Tapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                HiddenTemplatePicker.Focus();
                // Android bug in Picker - the spinner drop-down will always render in bottom left corner
                // Android release 9 does not have this bug
                string androidVer = Android.OS.Build.VERSION.Release;
                // Starts at 0, so a release string that fails to convert counts as below 9 and
                // still takes the unfocus path.
                int androidMajorVersion = 0;
                if (androidVer.Contains("."))
                {
                    androidVer = androidVer.Substring(0, androidVer.IndexOf("."));
                }
                // The empty catch treats a release string that cannot be converted as version 0
                // instead of letting the exception escape the UI-thread callback.
                try
                {
                    androidMajorVersion = Convert.ToInt32(androidVer);
                }
                catch
                {
                }
                if (androidMajorVersion < 9)
                    HiddenTemplatePicker.Unfocus();
            });
        }

        /// <summary>
        /// Three full-page search dialogs, for procedure codes, diagnosis codes and multiple items,
        /// present in both modes. Each is sized to MainLayout's own position and bounds.
        /// </summary>
        void InitializeTerminologySearchPopups()
        {
            ProcedureCodeSearchView = new SearchDialogView("ProcedureCodeSearchViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(ProcedureCodeSearchView,
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.X); }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.Y); }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Width; }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Height; })
            );

            DiagnosisCodeSearchView = new SearchDialogView("DiagnosisCodeSearchViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(DiagnosisCodeSearchView,
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.X); }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.Y); }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Width; }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Height; })
            );

            MultiItemSearchView = new SearchDialogView("MultiItemSearchViewModel")
            {
                IsClippedToBounds = true
            };
            MainLayout.Children.Add(MultiItemSearchView,
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.X); }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.Y); }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Width; }),
                Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Height; })
            );
        }

        /// <summary>
        /// Setting mode only: the dialog for changing the order of a section's fields, sized to
        /// MainLayout.
        /// </summary>
        void InitializeSectionFieldReorderPopup()
        {
            if (_isSettingModel)
            {
                OrderSectionFieldsDialogView = new DialogOrderSectionFieldsView("OrderSectionFieldsDialogViewModel")
                {
                    IsClippedToBounds = true
                };
                MainLayout.Children.Add(OrderSectionFieldsDialogView,
                    Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.X); }),
                    Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.Y); }),
                    Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Width; }),
                    Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Height; })
                );
            }
        }

        /// <summary>
        /// Entry mode only: the case list dialog, sized to MainLayout.
        /// </summary>
        private void InitializeCasePopup()
        {
            if (!_isSettingModel)
            {
                CaseListView = new DialogCaseListView("CaseListDialogViewModel")
                {
                    IsClippedToBounds = true
                };
                MainLayout.Children.Add(CaseListView,
                    Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.X); }),
                    Constraint.RelativeToView(MainLayout, (parent, sibling) => { return (sibling.Y); }),
                    Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Width; }),
                    Constraint.RelativeToView(MainLayout, (parent, sibling) => { return sibling.Height; })
                );
            }
        }

        /// <summary>
        /// When the page becomes active, Android resizes the current activity's window for the soft
        /// keyboard instead of panning it. The layout constraints are therefore recomputed against
        /// the smaller height, and the lower entry fields stay reachable.
        /// </summary>
        public override void OnPageActivated()
        {
            PlatformUtil.CurrentActivity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
        }
    }
}
