/*
 * Builds and drives a multi-section patient intake page. The constructor creates a
 * PatientIntakeViewModel, applies per-system field length limits, subscribes to view-model load
 * messages and layers three full-size overlay views over the page. OnAppearing runs the view
 * model's setup on the first appearance and resubscribes on later ones, while OnDisappearing
 * unsubscribes. Focus events record the last focused control so DismissKeyboard and
 * OnContinueClicked can unfocus it. Section changes validate the section being left and can mark
 * it done.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Views;
using Common.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ELLERA.Common.ViewModels.PatientIntakeViewModel;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Pages
{
    public partial class NewPatientIntakePage : BaseContentPage
    {
        /// <summary>
        /// Null whenever BindingContext is not a BaseViewModel of PatientIntake. Every use in this
        /// page casts it on to PatientIntakeViewModel, and the parameterless constructor assigns no
        /// BindingContext.
        /// </summary>
        BaseViewModel<Models.PatientIntake> ViewModel => BindingContext as BaseViewModel<Models.PatientIntake>;
        /// <summary>
        /// Padding, colors and font sizes for the question and answer frames that
        /// BuildMedHistoryInformation and BuildQuestionBlock create in code.
        /// </summary>
        private int QuestionPadding = 10;
        private int AnswerPadding = 10;
        private Color QuestionBackgroundColor = Color.PatientIntakeQuestionBackground;
        private Color AnswerBackgroundColor = Color.White;
        private NamedSize QuestionFontSize = NamedSize.Medium;
        private NamedSize AnswerFontSize = NamedSize.Medium;
        private Color QuestionFontColor = Color.LightTextColor;
        private Color AnswerFontColor = Color.Black;
        /// <summary>
        /// Built once by BuildMedHistoryInformation and reused; the load handler clears its view
        /// and re-adds this same instance.
        /// </summary>
        StackLayout spMedHistoryInformation = new StackLayout();
        StackLayout spFormInformation = new StackLayout();

        /// <summary>
        /// Only inflates the XAML and adjusts iOS padding; it sets no view model, system,
        /// subscriptions or overlays.
        /// </summary>
        public NewPatientIntakePage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the main grid gets 20 units of top padding; other platforms keep the XAML
                // padding.
                mainGrid.Padding = new Thickness(0, 20, 0, 0);
            }
        }

        public NewPatientIntakePage(AppointmentInfo selectedAppointment, PatientDropDownLists patientDropDownLists)
        {
            // Sys comes from the data provider's API key. The auto-capitalize flag comes from app
            // settings, with GlobalSettings.DefaultAutoCapitalizeValue as the fallback.
            Sys = SystemEnumConverter.ApiKeyToSystemEnum(XFApp.dsProvider.GetApiKey());
            autoCapitalizeSetting = GlobalSettings.Singleton.GetAppSetting<bool>(GlobalSettings.AutoCapitalizeSettingKeyName, GlobalSettings.DefaultAutoCapitalizeValue);
            InitializeComponent();
            // Every later step that casts ViewModel, including the overlays below, depends on this
            // assignment.
            BindingContext = new PatientIntakeViewModel(selectedAppointment, patientDropDownLists);
            if (Device.RuntimePlatform == Device.iOS)
            {
                mainGrid.Padding = new Thickness(0, 20, 0, 0);
            }
            // Field length limits depend on the back-end system. PPS gets the shorter limits and
            // also shows the country fields and referral source, while NewEra gets longer ones,
            // for example 80 instead of 30 for address lines. Any other value keeps the XAML
            // defaults.
            switch (Sys)
            {
                case SystemEnum.PPS:
                    txtFirstName.MaxLength = 15;
                    txtAddressLine1.MaxLength = 30;
                    txtAddressLine2.MaxLength = 30;
                    txtCity.MaxLength = 20;
                    txtCountry.IsVisible = true;
                    txtHomePhone.MaxLength = 13;
                    txtCellPhone.MaxLength = 13;
                    txtWorkPhone.MaxLength = 13;
                    txtEmailAddress.MaxLength = 35;
                    txtReferringProvider.MaxLength = 50;
                    spReferralSource.IsVisible = true;
                    txtEmployerName.MaxLength = 30;
                    txtEAddressLine1.MaxLength = 30;
                    txtEAddressLine2.MaxLength = 30;
                    txtECity.MaxLength = 20;
                    txtGFirstName.MaxLength = 15;
                    txtGAddressLine1.MaxLength = 30;
                    txtGAddressLine2.MaxLength = 30;
                    txtGCity.MaxLength = 20;
                    txtGCountry.IsVisible = true;
                    txtGHomePhone.MaxLength = 13;
                    txtGCellPhone.MaxLength = 13;
                    txtGWorkPhone.MaxLength = 13;
                    txtContactPhone.MaxLength = 13;
                    txtIns1FirstName.MaxLength = 15;
                    txtPrimaryInsuranceName.MaxLength = 45;
                    txtPrimaryInsuredAddressLine1.MaxLength = 30;
                    txtPrimaryInsuredAddressLine2.MaxLength = 30;
                    txtPrimaryInsuredCity.MaxLength = 20;
                    txtPrimaryInsuredCountry.IsVisible = true;
                    txtSecondaryInsuranceName.MaxLength = 45;
                    txtSecondaryInsuredFirstName.MaxLength = 15;
                    txtSecondaryInsuredAddressLine1.MaxLength = 30;
                    txtSecondaryInsuredAddressLine2.MaxLength = 30;
                    txtSecondaryInsuredCity.MaxLength = 20;
                    txtSecondaryInsuredCountry.IsVisible = true;
                    txtTertiaryInsuranceName.MaxLength = 45;
                    txtTertiaryInsuredFirstName.MaxLength = 15;
                    txtTertiaryInsuredAddressLine1.MaxLength = 30;
                    txtTertiaryInsuredAddressLine2.MaxLength = 30;
                    txtTertiaryInsuredCity.MaxLength = 20;
                    txtTertiaryInsuredCountry.IsVisible = true;

                    break;
                case SystemEnum.NewEra:
                    txtFirstName.MaxLength = 20;
                    txtAddressLine1.MaxLength = 80;
                    txtAddressLine2.MaxLength = 80;
                    txtCity.MaxLength = 25;
                    txtHomePhone.MaxLength = 14;
                    txtCellPhone.MaxLength = 14;
                    txtWorkPhone.MaxLength = 14;
                    txtEmailAddress.MaxLength = 80;
                    txtReferringProvider.MaxLength = 40;
                    txtEmployerName.MaxLength = 40;
                    txtEAddressLine1.MaxLength = 80;
                    txtEAddressLine2.MaxLength = 80;
                    txtECity.MaxLength = 25;
                    txtGFirstName.MaxLength = 20;
                    txtGAddressLine1.MaxLength = 80;
                    txtGAddressLine2.MaxLength = 80;
                    txtGCity.MaxLength = 25;
                    txtGHomePhone.MaxLength = 14;
                    txtGCellPhone.MaxLength = 14;
                    txtGWorkPhone.MaxLength = 14;
                    txtContactPhone.MaxLength = 14;
                    txtIns1FirstName.MaxLength = 20;
                    txtPrimaryInsuranceName.MaxLength = 40;
                    txtPrimaryInsuredAddressLine1.MaxLength = 80;
                    txtPrimaryInsuredAddressLine2.MaxLength = 80;
                    txtPrimaryInsuredCity.MaxLength = 25;
                    txtSecondaryInsuranceName.MaxLength = 40;
                    txtSecondaryInsuredFirstName.MaxLength = 20;
                    txtSecondaryInsuredAddressLine1.MaxLength = 80;
                    txtSecondaryInsuredAddressLine2.MaxLength = 80;
                    txtSecondaryInsuredCity.MaxLength = 25;
                    txtTertiaryInsuranceName.MaxLength = 40;
                    txtTertiaryInsuredFirstName.MaxLength = 20;
                    txtTertiaryInsuredAddressLine1.MaxLength = 80;
                    txtTertiaryInsuredAddressLine2.MaxLength = 80;
                    txtTertiaryInsuredCity.MaxLength = 25;
                    break;
            }
            // Date of birth and SSN use the default keyboard on every system.
            txtDOB.Keyboard = Keyboard.Default;
            txtSSN.Keyboard = Keyboard.Default;
            lblSelfGuarantorQuestion.Text = "Are you responsible for paying your own medical bills?  Tap the switch to answer.  ON means yes.";
            lblPrimaryInsuranceQuestion.Text = "Do you have a health insurance plan?  Tap the switch to answer.  ON means yes.";
            lblSecondaryInsuranceQuestion.Text = "Do you have another insurance provider?  Tap the switch to answer.  ON means yes.";

            // Subscribed here for the first appearance; OnAppearing only resubscribes after the
            // page has already been shown once.
            SubscribeToLoadMessages();
            // Start on Demographics, the section that the first move will validate.
            currentPatientIntakeSection = PatientIntakeSection.Demographics;

            // Three overlays fill the relative layout from its origin at the parent's full width
            // and height. They are added in the order practice forms, please-wait, login, so the
            // login view is drawn on top of the other two.
            View practiceFormView = new PatientIntakePracticeFormView(ViewModel as PatientIntakeViewModel);
            rl.Children.Add(practiceFormView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                })
                );

            View pleaseWaitView = new PleaseWaitView(BindingContext as BaseViewModel, "Please wait");
            rl.Children.Add(pleaseWaitView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                })
                );

            View loginView = new PatientIntakeLoginView(ViewModel as PatientIntakeViewModel);
            rl.Children.Add(loginView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                })
                );
        }

        // The page stops listening when it disappears, so it listens again when it reappears.
        void SubscribeToLoadMessages()
        {
            // The med-history stack is built at most once, then the view is cleared and given that
            // same stack, so repeated messages leave a single copy.
            MessagingCenter.Subscribe<BaseViewModel>(this, "MedHistoryTemplateLoaded", (sender) =>
            {
                BuildMedHistoryInformation();
                vwMedHistoryView.Children.Clear();
                vwMedHistoryView.Children.Add(spMedHistoryInformation);
            });
            // Same pattern for practice forms: BuildFormInformation runs, then spFormInformation
            // becomes the forms view's only child.
            MessagingCenter.Subscribe<BaseViewModel>(this, "PracticeFormListLoaded", (sender) =>
            {
                BuildFormInformation();
                vwFormsView.Children.Clear();
                vwFormsView.Children.Add(spFormInformation);
            });
            // A load failure message carries its text as the string argument and is shown by
            // DisplayLoadError.
            MessagingCenter.Subscribe<BaseViewModel, string>(this, "DisplayLoadError", (sender, arg) =>
            {
                DisplayLoadError(arg);
            });
        }

        /// <summary>
        /// EnableOverlay runs on every appearance. The first appearance only awaits SetupAsync,
        /// because the constructor already subscribed. Later appearances resubscribe what
        /// OnDisappearing removed.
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
                // Set before awaiting setup, so any later appearance resubscribes instead of
                // running setup again.
                Loaded = true;
                await (ViewModel as PatientIntakeViewModel).SetupAsync();
            }
        }

        protected override void OnDisappearing()
        {
            // Closes the keyboard before unsubscribing. The three message names here must match
            // those in SubscribeToLoadMessages, or a handler stays registered.
            DismissKeyboard();
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "MedHistoryTemplateLoaded");
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "PracticeFormListLoaded");
            MessagingCenter.Unsubscribe<BaseViewModel, string>(this, "DisplayLoadError");
        }

        /// <summary>
        /// Wired to focus events of the intake controls; records the sender and its kind for
        /// DismissKeyboard and OnContinueClicked.
        /// </summary>
        private void OnControlReceivedFocus(object sender, FocusEventArgs e)
        {
            currentControl = sender;
            // The tests run in this order, so a control matching more than one type records the
            // first listed: ExtendedEntry before Entry, and BindablePicker before Picker. Anything
            // else records None.
            if (sender is ExtendedEntry)
            {
                currentControlType = ControlTypes.ExtendedEntry;
            }
            else if (sender is BindablePicker)
            {
                currentControlType = ControlTypes.BindablePicker;
            }
            else if (sender is Entry)
            {
                currentControlType = ControlTypes.EntryControl;
            }
            else if (sender is Picker)
            {
                currentControlType = ControlTypes.PickerControl;
            }
            else if (sender is Switch)
            {
                currentControlType = ControlTypes.SwitchControl;
            }
            else
            {
                currentControlType = ControlTypes.None;
            }
        }

        /// <summary>
        /// Entries get their text recapitalized; pickers and any other sender are left unchanged.
        /// </summary>
        private void OnControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry)
            {
                ExtendedEntry control = sender as ExtendedEntry;
                string value = control.Text;
                string placeholder = control.Placeholder;
                control.Text = PerformCapitalization(value, placeholder);
            }
            else if (sender is BindablePicker)
            {
            }
            else if (sender is Entry)
            {
                Entry control = sender as Entry;
                string value = control.Text;
                string placeholder = control.Placeholder;
                control.Text = PerformCapitalization(value, placeholder);
            }
            else if (sender is Picker)
            {
            }
        }

        /// <summary>
        /// Returns an empty string for null, empty or whitespace-only input. With auto-capitalize
        /// on, the whole value is uppercased. With it off, a field whose placeholder contains State
        /// (xx) is still fully uppercased. Any other value gets only its first character and each
        /// character after whitespace uppercased, the rest kept as typed: new york becomes New
        /// York, and mcDONALD becomes McDONALD.
        /// </summary>
        private string PerformCapitalization(string value, string placeholder)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                return "";
            }
            if (!autoCapitalizeSetting)
            {
                if (placeholder != null && placeholder.Contains("State (xx)"))
                {
                    return value.ToUpper();
                }
                // Title-casing walks the string once, looking back one character to decide whether
                // the current one starts a word.
                StringBuilder sb = new StringBuilder(value.Length);
                sb.Append(char.ToUpper(value[0]));

                for (int i = 1; i < value.Length; i++)
                {
                    char c = value[i];
                    if (char.IsWhiteSpace(value[i - 1]))
                    {
                         c = char.ToUpper(c);
                    }
                    sb.Append(c);
                }

                return sb.ToString();
            }

            return value.ToUpper();
        }

        /// <summary>
        /// Trims an ExtendedEntry's text to its MaxLength; for example, a 14-character paste into a
        /// 10-character field keeps the first 10. The alert shows the untrimmed value.
        /// </summary>
        private async void OnTextChanged(object sender, EventArgs e)
        {
            ExtendedEntry control = sender as ExtendedEntry;
            var val = control.Text;
            if (val == null)
            {
                return;
            }
            if (val.Length > control.MaxLength)
            {
                // InAlert keeps a second alert from opening while one is showing; in that case the
                // text is trimmed at once.
                if (!InAlert)
                {
                    InAlert = true;
                    await DisplayAlert("Warning", $"Field length exceeded (value '{val}')", "OK");
                    InAlert = false;
                }
                // When this call showed the alert, trimming waits until the user dismisses it.
                val = val.Substring(0, control.MaxLength);
                // Setting Text raises TextChanged again, but the new length equals MaxLength, so
                // the second call returns without trimming.
                control.Text = val;
            }
        }

        /// <summary>
        /// Unfocuses the last focused control, then moves to the next section by calling that
        /// section's handler with null arguments. The section being left is validated and, if
        /// valid, check-marked. In Finish the default case does nothing.
        /// </summary>
        private void OnContinueClicked(object sender, EventArgs e)
        {
            if (currentControlType == ControlTypes.ExtendedEntry)
            {
                ExtendedEntry ee = currentControl as ExtendedEntry;
                ee.Unfocus();
            }
            else if (currentControlType == ControlTypes.BindablePicker)
            {
                BindablePicker ee = currentControl as BindablePicker;
                ee.Unfocus();
            }
            else if (currentControlType == ControlTypes.EntryControl)
            {
                Entry ee = currentControl as Entry;
                ee.Unfocus();
            }
            else if (currentControlType == ControlTypes.PickerControl)
            {
                Picker ee = currentControl as Picker;
                ee.Unfocus();
            }
            else if (currentControlType == ControlTypes.SwitchControl)
            {
                Switch ee = currentControl as Switch;
                ee.Unfocus();
            }
            switch (this.currentPatientIntakeSection)
            {
                case PatientIntakeViewModel.PatientIntakeSection.Demographics:
                    // The flag must be set before the call, because the handler reads it right
                    // after validation.
                    this.bContinueButtonClicked = true;
                    this.OnEmploymentClickedAsync(null, null);
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.Employment:
                    this.bContinueButtonClicked = true;
                    this.OnGuarantorClickedAsync(null, null);
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.Guarantor:
                    this.bContinueButtonClicked = true;
                    this.OnEmergencyContactClickedAsync(null, null);
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.EmergencyContact:
                    this.bContinueButtonClicked = true;
                    this.OnInsuranceClickedAsync(null, null);
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.Insurance:
                    this.bContinueButtonClicked = true;
                    this.OnMedHistoryClickedAsync(null, null);
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.MedHistory:
                    this.bContinueButtonClicked = true;
                    this.OnFormsClickedAsync(null, null);
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.Forms:
                    this.bContinueButtonClicked = true;
                    this.OnFinishClickedAsync(null, null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Unfocuses whatever control last reported focus; with None recorded, for example before
        /// any control was focused, it does nothing.
        /// </summary>
        private void DismissKeyboard()
        {
            if (currentControlType == ControlTypes.ExtendedEntry)
            {
                ExtendedEntry ee = currentControl as ExtendedEntry;
                ee.Unfocus();
            }
            else if (currentControlType == ControlTypes.BindablePicker)
            {
                BindablePicker ee = currentControl as BindablePicker;
                ee.Unfocus();
            }
            else if (currentControlType == ControlTypes.EntryControl)
            {
                Entry ee = currentControl as Entry;
                ee.Unfocus();
            }
            else if (currentControlType == ControlTypes.PickerControl)
            {
                Picker ee = currentControl as Picker;
                ee.Unfocus();
            }
            else if (currentControlType == ControlTypes.SwitchControl)
            {
                Switch ee = currentControl as Switch;
                ee.Unfocus();
            }

        }

        /// <summary>
        /// Marks the section still recorded in currentPatientIntakeSection, so it must run before a
        /// section handler changes it. Every case uses the same image on all platforms, and Finish
        /// has no case. The flag is cleared on every call, even when no case matched.
        /// </summary>
        private void UpdateSectionCheckMark()
        {
            switch (currentPatientIntakeSection)
            {
                case PatientIntakeViewModel.PatientIntakeSection.Demographics:
                    btnDemographics.Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("pi_checkmark_blue.png"),
                        Android: ImageSource.FromFile("pi_checkmark_blue.png"),
                        WinPhone: ImageSource.FromFile("pi_checkmark_blue.png"));
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.Employment:
                    btnEmployment.Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("pi_checkmark_blue.png"),
                        Android: ImageSource.FromFile("pi_checkmark_blue.png"),
                        WinPhone: ImageSource.FromFile("pi_checkmark_blue.png"));
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.Guarantor:
                    btnGuarantor.Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("pi_checkmark_blue.png"),
                        Android: ImageSource.FromFile("pi_checkmark_blue.png"),
                        WinPhone: ImageSource.FromFile("pi_checkmark_blue.png"));
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.EmergencyContact:
                    btnEmergencyContact.Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("pi_checkmark_blue.png"),
                        Android: ImageSource.FromFile("pi_checkmark_blue.png"),
                        WinPhone: ImageSource.FromFile("pi_checkmark_blue.png"));
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.Insurance:
                    btnInsurance.Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("pi_checkmark_blue.png"),
                        Android: ImageSource.FromFile("pi_checkmark_blue.png"),
                        WinPhone: ImageSource.FromFile("pi_checkmark_blue.png"));
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.MedHistory:
                    btnMedHistory.Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("pi_checkmark_blue.png"),
                        Android: ImageSource.FromFile("pi_checkmark_blue.png"),
                        WinPhone: ImageSource.FromFile("pi_checkmark_blue.png"));
                    break;

                case PatientIntakeViewModel.PatientIntakeSection.Forms:
                    btnForms.Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("pi_checkmark_blue.png"),
                        Android: ImageSource.FromFile("pi_checkmark_blue.png"),
                        WinPhone: ImageSource.FromFile("pi_checkmark_blue.png"));
                    break;
            }
            bContinueButtonClicked = false;
        }

        /// <summary>
        /// Returns true at design time without asking the view model. Otherwise it collects the
        /// view model's errors for the current section. If there are any, it shows them in an alert
        /// and returns false; the alert is not awaited, so the caller carries on at once.
        /// </summary>
        private bool ValidateSection()
        {
            bool valuesAreValid = true;

            if (DesignTimeHelper.DesignModeOn)
            {
                return valuesAreValid;
            }
            PatientIntakeViewModel viewModel = ViewModel as PatientIntakeViewModel;
            // The current section is still the one being left, because every handler calls this
            // before reassigning it.
            List<string> Errors = viewModel.ValidateSection(currentPatientIntakeSection);
            if (Errors.Count > 0)
            {
                valuesAreValid = false;
                StringBuilder sb = new StringBuilder();
                foreach (string error in Errors)
                {
                    // Each error ends with a newline, so the alert lists one issue per line.
                    sb.Append(error + "\n");
                }
                DisplayAlert("Please correct the following issues:", sb.ToString(), "OK");
            }
            return valuesAreValid;
        }

        /// <summary>
        /// Waits for the user to dismiss the server error before asking the view model to close its
        /// popup.
        /// </summary>
        private async void DisplayLoadError(string msg)
        {
            await DisplayAlert("Server Error", msg, "OK");
            PatientIntakeViewModel viewModel = ViewModel as PatientIntakeViewModel;
            await viewModel.ClosePopupAsync();
        }

        /// <summary>
        /// Same sequence as the other section handlers; OnContinueClicked has no case leading here,
        /// since Demographics is the first section.
        /// </summary>
        private async void OnDemographicsClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
            {
                return;
            }
            if (bContinueButtonClicked)
            {
                // Leaving a section through Continue and then tapping Demographics puts the check
                // mark on the section being left.
                UpdateSectionCheckMark();
            }
            currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Demographics;
            btnDemographics.BackgroundColor = Color.LightBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            vwDemographicsView.IsVisible = true;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            vwFinishSection.IsVisible = false;
            rightArrow1.IsVisible = true;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;
            // Give iOS a chance to animate.
            await XFApp.PostContinuationAsync();
            // Runs after the yield above, so the scroll applies to the newly shown Demographics
            // view.
            svDetail.Position = new Point(0, 0);
        }
    }
}
