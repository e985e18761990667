/*
 * Switches the intake page between its sections and restores entry backgrounds when fields lose
 * focus. Each section handler runs the same sequence: close the keyboard, validate the section
 * being left, and mark it done if the Continue button started the move. It then records the new
 * section, highlights its button, shows only its view and arrow, and yields once before scrolling
 * the detail pane to the top. Validation and the check mark both read currentPatientIntakeSection,
 * so they must run before it is reassigned. The lose-focus handlers rebind an entry's background
 * to a view-model property and pass its text through PerformCapitalization.
 */
#region Usings
using ELLERA.Common.Services;
using ELLERA.Common.ViewModels;
using Common.Controls;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ELLERA.Common.Helpers;
using ELLERA.Common.Extensions;
using ELLERA.Common.Models;
using Color = ELLERA.Common.Helpers.Color;

#endregion

namespace ELLERA.Common.Pages
{
	[XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class NewPatientIntakePage : BaseContentPage
	{
        #region Events
        /// <summary>
        /// Runs from the Employment button, and from OnContinueClicked with null arguments when
        /// leaving Demographics; sender and e are never read, so nulls are fine.
        /// </summary>
        private async void OnEmploymentClickedAsync(object sender, EventArgs e)
        {
            // Unfocuses the last focused control before the section being left is validated.
            DismissKeyboard();
            // A failed check keeps the user on the current section; ValidateSection has already
            // put the error list in an alert.
            if (!ValidateSection())
                return;

            // The flag is set only by OnContinueClicked. UpdateSectionCheckMark marks the section
            // still held in currentPatientIntakeSection and clears the flag.
            if (bContinueButtonClicked)
                UpdateSectionCheckMark();

            // Assigned only after validation and the check mark, which both act on the section
            // being left.
            this.currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Employment;
            // Exactly one of the eight section buttons gets LightBackground. The rest are reset to
            // LightGreyBackground, so the previous highlight is cleared whichever section it was.
            btnDemographics.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Color.LightBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            
            // All eight views are set explicitly, so the result does not depend on which section
            // was showing before.
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = true;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            vwFinishSection.IsVisible = false;

            // The arrows are numbered in section order, Demographics 1 through Finish 8, so
            // Employment shows arrow 2.
            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = true;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;

            // Yields once to the UI before the scroll reset, so the newly visible view is in place
            // when svDetail moves back to its top-left corner.
            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Runs from the Guarantor button, or from OnContinueClicked when leaving Employment.
        /// </summary>
        private async void OnGuarantorClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
                return;

            // Leaving Employment through Continue puts the check mark on btnEmployment here.
            if (bContinueButtonClicked)
                UpdateSectionCheckMark();

            // The Guarantor view and button become current only once Employment has passed
            // validation.
            this.currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Guarantor;
            btnDemographics.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Color.LightBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = true;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            vwFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            // Arrow 3 marks Guarantor, third in the section order.
            rightArrow3.IsVisible = true;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;

            // Same yield-then-scroll order as every section handler.
            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Runs from its button, or from OnContinueClicked when leaving Guarantor; if Guarantor
        /// fails validation, nothing on screen changes.
        /// </summary>
        private async void OnEmergencyContactClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
                return;

            if (bContinueButtonClicked)
                UpdateSectionCheckMark();

            // Emergency contact becomes the section that the next validation will check.
            this.currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.EmergencyContact;
            btnDemographics.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Color.LightBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = true;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            vwFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            // Arrow 4 marks EmergencyContact, fourth in the section order.
            rightArrow4.IsVisible = true;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;
            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Runs from its button, or from OnContinueClicked when leaving EmergencyContact.
        /// </summary>
        private async void OnInsuranceClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
                return;

            if (bContinueButtonClicked)
                UpdateSectionCheckMark();

            // Insurance becomes current, so the next section change validates the insurance
            // fields.
            this.currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Insurance;
            btnDemographics.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Color.LightBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = true;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            vwFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            // Arrow 5 marks Insurance, fifth in the section order.
            rightArrow5.IsVisible = true;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;
            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Runs from its button, or from OnContinueClicked when leaving Insurance. The view's
        /// content comes from the MedHistoryTemplateLoaded handler, not from here.
        /// </summary>
        private async void OnMedHistoryClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
                return;

            if (bContinueButtonClicked)
                UpdateSectionCheckMark();

            // Medical history becomes current, so the next change validates the answers to its
            // questions.
            this.currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.MedHistory;
            btnDemographics.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Color.LightBackground.ToFormsColor();
            btnForms.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = true;
            vwFormsView.IsVisible = false;
            vwFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            // Arrow 6 marks MedHistory, sixth in the section order.
            rightArrow6.IsVisible = true;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;
            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Runs from its button, or from OnContinueClicked when leaving MedHistory. The view's
        /// content comes from the PracticeFormListLoaded handler, not from here.
        /// </summary>
        private async void OnFormsClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
                return;

            if (bContinueButtonClicked)
                UpdateSectionCheckMark();

            // Forms becomes current, so leaving it through Continue leads to Finish.
            this.currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Forms;
            btnDemographics.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Color.LightBackground.ToFormsColor();
            btnFinish.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = true;
            vwFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            // Arrow 7 marks Forms, seventh in the section order.
            rightArrow7.IsVisible = true;
            rightArrow8.IsVisible = false;
            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// The last section: OnContinueClicked and UpdateSectionCheckMark have no Finish case, so a
        /// Continue press here does nothing further.
        /// </summary>
        private async void OnFinishClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection())
                return;

            // Leaving Forms through Continue puts the check mark on btnForms here.
            if (bContinueButtonClicked)
                UpdateSectionCheckMark();

            // Finish is the only section that no check mark is ever drawn for.
            this.currentPatientIntakeSection = PatientIntakeViewModel.PatientIntakeSection.Finish;
            btnDemographics.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Color.LightBackground.ToFormsColor();
            
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            vwFinishSection.IsVisible = true;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            // Arrow 8 marks Finish, the last in the section order.
            rightArrow8.IsVisible = true;

            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Must be attached only to ExtendedEntry controls, because the direct casts throw
        /// InvalidCastException for any other sender. The background becomes a one-way binding to
        /// EmploymentInfoBackground on the entry's binding context. The text is replaced by
        /// PerformCapitalization's result, which turns blank text into an empty string.
        /// </summary>
        private void OnEmploymentControlLoseFocus(object sender, EventArgs e)
        {
            ((ExtendedEntry)sender).SetBinding(VisualElement.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);
            ((ExtendedEntry)sender).Text = this.PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
        }

        /// <summary>
        /// Same as the employment handler, but the background follows
        /// SelectedSelfGuarantorBackground passed through ReverseBooleanConverter.
        /// </summary>
        private void OnGurarnatorControlLoseFocus(object sender, EventArgs e)
        {
            ((ExtendedEntry)sender).SetBinding(VisualElement.BackgroundColorProperty, "SelectedSelfGuarantorBackground", BindingMode.OneWay, converter: new ValueConverters.ReverseBooleanConverter());
            ((ExtendedEntry)sender).Text = this.PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
        }

        /// <summary>
        /// Accepts entry and picker senders. An ExtendedEntry gets its background rebound to
        /// PrimaryInsuranceBackground and its text capitalized, a BindablePicker gets only the
        /// rebinding, and any other sender is left as it is.
        /// </summary>
        private void OnPrimaryInsControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry entry)
            {
                // The placeholder is passed along because PerformCapitalization uppercases the
                // whole value when the placeholder contains State (xx).
                entry.SetBinding(VisualElement.BackgroundColorProperty, "PrimaryInsuranceBackground", BindingMode.OneWay);
                entry.Text = this.PerformCapitalization(entry.Text, entry.Placeholder);
                return;
            }
            // Pickers hold no free text, so only the background binding is restored.
            if (sender is BindablePicker picker)
            {
                picker.SetBinding(VisualElement.BackgroundColorProperty, "PrimaryInsuranceBackground", BindingMode.OneWay);
                return;
            }
        }

        /// <summary>
        /// Same shape as the primary handler, bound to SecondaryInsuranceBackground.
        /// </summary>
        private void OnSecondaryInsControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry entry)
            {
                // Entries for the second insurance get the same rebinding and capitalization as
                // primary ones.
                entry.SetBinding(VisualElement.BackgroundColorProperty, "SecondaryInsuranceBackground", BindingMode.OneWay);
                entry.Text = this.PerformCapitalization(entry.Text, entry.Placeholder);
                return;
            }
            if (sender is BindablePicker picker)
            {
                picker.SetBinding(VisualElement.BackgroundColorProperty, "SecondaryInsuranceBackground", BindingMode.OneWay);
                return;
            }
        }

        /// <summary>
        /// Same shape again for the third insurance, bound to TertiaryInsuranceBackground.
        /// </summary>
        private void OnTertiaryInsControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry entry)
            {
                entry.SetBinding(VisualElement.BackgroundColorProperty, "TertiaryInsuranceBackground", BindingMode.OneWay);
                entry.Text = this.PerformCapitalization(entry.Text, entry.Placeholder);
                return;
            }
            if (sender is BindablePicker picker)
            {
                // A picker for the third insurance only has its background binding restored.
                picker.SetBinding(VisualElement.BackgroundColorProperty, "TertiaryInsuranceBackground", BindingMode.OneWay);
                return;
            }
        }
        #endregion
    }
}
