/*
 * Runs a patient intake wizard: a menu of section buttons sits beside a scroll view that stacks
 * one view per section, and only one section view is visible at a time. The constructor creates a
 * PatientIntakeViewModel from the appointment and drop-down lists and builds every section view up
 * front. It then layers the main grid, a practice-form view, a please-wait view and a login view,
 * each filling the page. Each section handler dismisses the keyboard, validates, may check-mark
 * the section being left, then swaps the highlight, visible view and arrow and scrolls to the top.
 * Continue calls the next section's handler with bContinueButtonClicked set, and messaging-center
 * subscriptions rebuild parts of the page when the view model reports loads or errors.
 */
using System;
using Xamarin.Forms;
using Common.Controls;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Views;
using ImageButton = Common.Controls.ImageButton;

namespace ELLERA.Common.Pages
{
    internal partial class PatientIntakePage : BaseContentPage
    {
        /// <summary>
        /// Uses an "as" cast, so this is null if BindingContext is not a
        /// BaseViewModel&lt;PatientIntake&gt;; the constructor sets a PatientIntakeViewModel, which
        /// the direct casts elsewhere in the page depend on.
        /// </summary>
        private BaseViewModel<PatientIntake> ViewModel => BindingContext as BaseViewModel<PatientIntake>;

        private int QuestionPadding = 10;
        private int AnswerPadding = 10;
        private ELLERA.Common.Helpers.Color QuestionBackgroundColor = ELLERA.Common.Helpers.Color.PatientIntakeQuestionBackground;
        private ELLERA.Common.Helpers.Color AnswerBackgroundColor = ELLERA.Common.Helpers.Color.White;
        private NamedSize QuestionFontSize = NamedSize.Medium;
        private NamedSize AnswerFontSize = NamedSize.Medium;
        private ELLERA.Common.Helpers.Color QuestionFontColor = ELLERA.Common.Helpers.Color.LightTextColor;
        private ELLERA.Common.Helpers.Color AnswerFontColor = ELLERA.Common.Helpers.Color.Black;

        private StackLayout spMedHistoryInformation = new StackLayout();
        private StackLayout spFormInformation = new StackLayout();

        /// <summary>
        /// Set by OnContinueClicked just before it calls the next section's handler, so that
        /// handler check-marks the section being left; only UpdateSectionCheckMark resets it to
        /// false.
        /// </summary>
        private bool bContinueButtonClicked = false;
        private bool medHistoryLoaded = false;
        private bool formInfoLoaded = false;
        private bool InAlert = false;
        /// <summary>
        /// The control that DismissKeyboard and OnContinueClicked unfocus; currentControlType must
        /// name its real type, because it picks the cast, and Unknown means nothing is unfocused.
        /// </summary>
        private object currentControl;
        private enum ControlTypes
        {
            ExtendedEntry,
            BindablePicker,
            EntryControl,
            PickerControl,
            SwitchControl,
            Unknown
        }
        private ControlTypes currentControlType = ControlTypes.Unknown;

        private Grid mainGrid;
        private ExtendedScrollView svDetail;

        private RelativeLayout rl;

        private ImageButton btnDemographics;
        private ImageButton btnEmployment;
        private ImageButton btnGuarantor;
        private ImageButton btnEmergencyContact;
        private ImageButton btnInsurance;
        private ImageButton btnMedHistory;
        private ImageButton btnForms;
        private ImageButton btnFinish;

        /// <summary>
        /// One arrow per section in menu order (rightArrow1 is Demographics, rightArrow2 is
        /// Employment); each section handler shows exactly one of them.
        /// </summary>
        private Xamarin.Forms.Image rightArrow1;
        private Xamarin.Forms.Image rightArrow2;
        private Xamarin.Forms.Image rightArrow3;
        private Xamarin.Forms.Image rightArrow4;
        private Xamarin.Forms.Image rightArrow5;
        private Xamarin.Forms.Image rightArrow6;
        private Xamarin.Forms.Image rightArrow7;
        private Xamarin.Forms.Image rightArrow8;

        /// <summary>
        /// The section on screen; handlers read it before overwriting it, which is how
        /// UpdateSectionCheckMark marks the section being left rather than the one being entered.
        /// </summary>
        private PatientIntakeViewModel.PatientIntakeSection currentPatientIntakeSection;

        /// <summary>
        /// One view per section, all built by the constructor; switching sections only toggles
        /// IsVisible, so the views and their controls are kept rather than rebuilt.
        /// </summary>
        private StackLayout vwDemographicsView;
        private StackLayout vwEmploymentView;
        private StackLayout vwGuarantorView;
        private StackLayout vwEmergencyContactView;
        private StackLayout vwInsuranceView;
        private StackLayout vwMedHistoryView;
        private StackLayout vwFormsView;
        private StackLayout spFinishSection;

        private bool autoCapitalizeSetting = false;

        SystemEnum Sys;

        public PatientIntakePage(AppointmentInfo selectedAppointment, PatientDropDownLists patientDropDownLists)
        {
            // Sys is derived from the data provider's API key before the view model or any view is
            // built.
            Sys = SystemEnumConverter.ApiKeyToSystemEnum(XFApp.dsProvider.GetApiKey());

            // Set before anything else that casts ViewModel or BindingContext; the overlay views
            // below receive this same view model.
            BindingContext = new PatientIntakeViewModel(selectedAppointment, patientDropDownLists);

            // Reads the stored auto-capitalize preference, falling back to the default when no
            // setting exists.
            autoCapitalizeSetting = GlobalSettings.Singleton.GetAppSetting(GlobalSettings.AutoCapitalizeSettingKeyName,
                                    GlobalSettings.DefaultAutoCapitalizeValue);

            // Subscribing here covers the first appearance; OnAppearing only resubscribes on later
            // appearances, after OnDisappearing has removed the subscriptions.
            SubscribeToLoadMessages();

            BackgroundColor = ELLERA.Common.Helpers.Color.PatientIntakeBackground.ToFormsColor();

            rl = new RelativeLayout();

            // Row 0 takes all height left after the fixed 50-unit row 1; column 0 holds the
            // section menu and column 1 takes the remaining width for the detail scroll view.
            mainGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(295, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                ColumnSpacing = -1,
                RowSpacing = 1
            };
            // On iOS the grid starts 20 units lower so the content does not sit under the status
            // bar.
            if (Device.OS == TargetPlatform.iOS)
            {
                mainGrid.Padding = new Thickness(0, 20, 0, 0);
            }
            // Added with no row or column, so the menu grid goes into cell (0, 0).
            var SectionGrid = BuildMenuOptions();
            mainGrid.Children.Add(SectionGrid);

            svDetail = new ExtendedScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                AnimateScroll = false
            };
            // Demographics is the only view visible at start, matching currentPatientIntakeSection
            // on the next line, which the handlers read when leaving a section.
            vwDemographicsView = BuildDemographicsInformation();
            vwDemographicsView.IsVisible = true;
            currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Demographics;
            vwEmploymentView = BuildEmploymentInformation();
            vwEmploymentView.IsVisible = false;
            vwGuarantorView = BuildGuarantorInformation();
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView = BuildEmergencyContactInformation();
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView = BuildInsuranceInformation();
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView = BuildMedHistoryInformation();
            vwMedHistoryView.IsVisible = false;
            vwFormsView = BuildFormInformation();
            vwFormsView.IsVisible = false;
            spFinishSection = BuildFinishSection();
            spFinishSection.IsVisible = false;
            // The children's order is the top-to-bottom order, but since only one is visible the
            // scroll view shows a single section.
            svDetail.Content = new StackLayout
            {
                Padding = 20,
                Children =
                {
                    vwDemographicsView,
                    vwEmploymentView,
                    vwGuarantorView,
                    vwEmergencyContactView,
                    vwInsuranceView,
                    vwMedHistoryView,
                    vwFormsView,
                    spFinishSection
                }
            };
            // Column 1, row 0: beside the menu, above the fixed bottom row.
            mainGrid.Children.Add(svDetail, 1, 0);

            // Children added later draw above earlier ones, so the layering is main grid,
            // practice-form view, please-wait view, then login view on top; each is sized to the
            // full page.
            rl.Children.Add(mainGrid,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // A direct cast, so it throws if the binding context is not a PatientIntakeViewModel;
            // the constructor guarantees it is.
            var practiceFormView = new PatientIntakePracticeFormView((PatientIntakeViewModel)ViewModel);
            rl.Children.Add(practiceFormView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            var pleaseWaitView = new PleaseWaitView(BindingContext as BaseViewModel, "Please wait");
            rl.Children.Add(pleaseWaitView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            var loginView = new PatientIntakeLoginView((PatientIntakeViewModel)ViewModel);
            rl.Children.Add(loginView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            Content = rl;
        }

        /// <summary>
        /// False until the first OnAppearing, which uses it to run SetupAsync only once and to
        /// resubscribe on every later appearance.
        /// </summary>
        bool Loaded = false;

        // The page stops listening when it disappears, so it listens again when it reappears.
        void SubscribeToLoadMessages()
        {
            // MessagingCenter matches on the exact type arguments, so only messages sent with
            // BaseViewModel as the sender type (and string as the argument type for the error)
            // reach these handlers.
            MessagingCenter.Subscribe<BaseViewModel>(this, "MedHistoryTemplateLoaded", (sender) =>
            {
                BuildMedHistoryInformation();
            });
            MessagingCenter.Subscribe<BaseViewModel>(this, "PracticeFormListLoaded", (sender) =>
            {
                BuildFormInformation();
            });
            // The string argument is the text passed to DisplayLoadError.
            MessagingCenter.Subscribe<BaseViewModel, string>(this, "DisplayLoadError", (sender, arg) =>
            {
                DisplayLoadError(arg);
            });
        }

        /// <summary>
        /// Enables the view model's overlay each time the page appears; the first time it awaits
        /// SetupAsync, and after that it only restores the subscriptions removed by OnDisappearing.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            PatientIntakeViewModel viewModel = ViewModel as PatientIntakeViewModel;
            viewModel.EnableOverlay();

            if (Loaded)
                SubscribeToLoadMessages();
            else
            {
                // Set before the await, so the page appearing again while SetupAsync is still
                // running takes the resubscribe branch instead of starting a second setup.
                Loaded = true;
                await ((PatientIntakeViewModel)ViewModel).SetupAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The unsubscribe calls use the same message names and type arguments as
            // SubscribeToLoadMessages; with different ones these subscriptions would stay
            // registered.
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "MedHistoryTemplateLoaded");
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "PracticeFormListLoaded");
            MessagingCenter.Unsubscribe<BaseViewModel, string>(this, "DisplayLoadError");
        }

        /// <summary>
        /// First unfocuses the tracked control, the same way DismissKeyboard does, then runs the
        /// handler of the next section with null sender and arguments.
        /// </summary>
        private void OnContinueClicked(object sender, EventArgs e)
        {
            if (currentControlType == ControlTypes.ExtendedEntry)
                ((ExtendedEntry)currentControl).Unfocus();
            else if (currentControlType == ControlTypes.BindablePicker)
                ((BindablePicker)currentControl).Unfocus();
            else if (currentControlType == ControlTypes.EntryControl)
                ((Entry)currentControl).Unfocus();
            else if (currentControlType == ControlTypes.PickerControl)
                ((Picker)currentControl).Unfocus();
            else if (currentControlType == ControlTypes.SwitchControl)
                ((Switch)currentControl).Unfocus();

            // Order: Demographics, Employment, Guarantor, EmergencyContact, Insurance, MedHistory,
            // Forms, Finish. There is no branch for Finish, so Continue does nothing once the
            // Finish section is shown.
            if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Demographics)
            {
                bContinueButtonClicked = true;
                OnEmploymentClickedAsync(null, null);
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Employment)
            {
                bContinueButtonClicked = true;
                OnGuarantorClickedAsync(null, null);
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Guarantor)
            {
                bContinueButtonClicked = true;
                OnEmergencyContactClickedAsync(null, null);
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.EmergencyContact)
            {
                bContinueButtonClicked = true;
                OnInsuranceClickedAsync(null, null);
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Insurance)
            {
                bContinueButtonClicked = true;
                OnMedHistoryClickedAsync(null, null);
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.MedHistory)
            {
                bContinueButtonClicked = true;
                OnFormsClickedAsync(null, null);
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Forms)
            {
                bContinueButtonClicked = true;
                OnFinishClickedAsync(null, null);
            }
        }

        /// <summary>
        /// The cast is chosen by currentControlType, so a mismatched currentControl throws
        /// InvalidCastException, and a null one with a known type throws NullReferenceException;
        /// Unknown leaves focus as it is.
        /// </summary>
        private void DismissKeyboard()
        {
            if (currentControlType == ControlTypes.ExtendedEntry)
                ((ExtendedEntry)currentControl).Unfocus();
            else if (currentControlType == ControlTypes.BindablePicker)
                ((BindablePicker)currentControl).Unfocus();
            else if (currentControlType == ControlTypes.EntryControl)
                ((Entry)currentControl).Unfocus();
            else if (currentControlType == ControlTypes.PickerControl)
                ((Picker)currentControl).Unfocus();
            else if (currentControlType == ControlTypes.SwitchControl)
                ((Switch)currentControl).Unfocus();

        }
        /// <summary>
        /// Runs before the handler overwrites currentPatientIntakeSection, so it check-marks the
        /// button of the section being left. All three platform choices use the same image, and
        /// there is no branch for Finish.
        /// </summary>
        private void UpdateSectionCheckMark()
        {
            if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Demographics)
            {
                btnDemographics.Source = Device.OnPlatform(ImageSource.FromFile("pi_checkmark_blue.png"), 
                                                            ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"));
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Employment)
            {
                btnEmployment.Source = Device.OnPlatform(ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"));
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Guarantor)
            {
                btnGuarantor.Source = Device.OnPlatform(ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"));
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.EmergencyContact)
            {
                btnEmergencyContact.Source = Device.OnPlatform(ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"));
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Insurance)
            {
                btnInsurance.Source = Device.OnPlatform(ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"));
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.MedHistory)
            {
                btnMedHistory.Source = Device.OnPlatform(ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"));
            }
            else if (currentPatientIntakeSection == PatientIntakeViewModel.PatientIntakeSection.Forms)
            {
                btnForms.Source = Device.OnPlatform(ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"),
                                                            ImageSource.FromFile("pi_checkmark_blue.png"));
            }
            // Cleared here so that a later tap on a menu button, without Continue, switches
            // sections without adding a check mark.
            bContinueButtonClicked = false;
        }

        /// <summary>
        /// Order matters: the keyboard is dismissed, then the current (old) section is validated,
        /// and on failure nothing else changes. Only then is the old section check-marked and
        /// Demographics made current, highlighted, shown and given its arrow.
        /// </summary>
        private async void OnDemographicsClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
                return; //don't allow go to next section if some data is not valid

            if (bContinueButtonClicked == true)
                UpdateSectionCheckMark();

            currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Demographics;

            btnDemographics.BackgroundColor = ELLERA.Common.Helpers.Color.LightBackground.ToFormsColor();
            btnEmployment.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();

            vwDemographicsView.IsVisible = true;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            spFinishSection.IsVisible = false;

            rightArrow1.IsVisible = true;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;

            // The scroll reset runs only after this await completes, so it comes after all the
            // visibility changes above rather than in the same pass.
            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Same steps as OnDemographicsClickedAsync. Example: with Demographics shown and valid,
        /// Continue sets the flag and calls this, so the Demographics button gets the check mark.
        /// Employment then becomes current and highlighted, its view and rightArrow2 show, and the
        /// scroll returns to (0, 0).
        /// </summary>
        private async void OnEmploymentClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
                return; //don't allow go to next section if some data is not valid

            if (bContinueButtonClicked == true)
                UpdateSectionCheckMark();

            currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Employment;

            btnDemographics.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = ELLERA.Common.Helpers.Color.LightBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();

            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = true;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            spFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = true;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;

            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }
    }
}
