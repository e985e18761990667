/*
 * Switches the intake page from one section to another when a menu button is clicked. Every
 * handler here runs the same steps in the same order. It dismisses the keyboard, stops if
 * ValidateSection returns false, and calls UpdateSectionCheckMark only when bContinueButtonClicked
 * is set. It then records the new currentPatientIntakeSection, gives the chosen button
 * LightBackground and the other seven LightGreyBackground, and shows only that section's container
 * and arrow. Finally, after awaiting XFApp.PostContinuationAsync, it sets svDetail's Position to
 * (0, 0). Because each handler writes all eight buttons, eight containers and eight arrows, the
 * result does not depend on which section was current before.
 */
using System;
using ELLERA.Common;
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Pages;

using Xamarin.Forms;
using Common.Controls;
using Xamarin.Essentials;
using CurrentPlatform = Xamarin.Forms.Device;

namespace ELLERA.Common.Pages
{
    partial class PatientIntakePage : BaseContentPage
    {
        /// <summary>
        /// This is async void because Clicked handlers must return void. An exception thrown after
        /// the await has no Task to carry it, so it is raised on the captured synchronization
        /// context instead of reaching a caller.
        /// </summary>
        private async void OnGuarantorClickedAsync(object sender, EventArgs e)
        {
            // The keyboard is dismissed before validation, so it closes even when the switch is
            // then refused.
            DismissKeyboard();
            // A false result aborts the whole switch: the section field, colors, containers and
            // arrows stay exactly as they were. The call runs while currentPatientIntakeSection
            // still holds the section being left.
            if (!ValidateSection()) return;

            // UpdateSectionCheckMark is called only when the flag is set. It runs before the
            // section field changes, so the field still names the section being left at that
            // point.
            if (bContinueButtonClicked)
            {
                UpdateSectionCheckMark();
            }
            // From here to the end nothing returns early, so once this assignment runs the visual
            // state below is always fully rewritten.
            currentPatientIntakeSection = ViewModels.PatientIntakeViewModel.PatientIntakeSection.Guarantor;
            btnDemographics.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            // LightBackground marks the selected row. It is the same color BuildMenuOptions gives
            // Patient Information at start, and every other button is set back to
            // LightGreyBackground.
            btnGuarantor.BackgroundColor = Helpers.Color.LightBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            // Exactly one section container ends up visible, and it is the one that matches the
            // section just recorded.
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = true;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            spFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            // rightArrow3 sits in row 2 beside btnGuarantor, so it is the only arrow shown.
            rightArrow3.IsVisible = true;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;

            // svDetail is moved only after this awaited call completes, so by then the new
            // section's container is already visible.
            await XFApp.PostContinuationAsync();
            // Sets svDetail's Position back to the origin point (0, 0) for the newly shown
            // section.
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Same steps as the Guarantor handler, targeting btnEmergencyContact,
        /// vwEmergencyContactView and rightArrow4 in row 3.
        /// </summary>
        private async void OnEmergencyContactClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            // If validation fails, the section that was current stays on screen and no field
            // changes.
            if (!ValidateSection()) return;
            if (bContinueButtonClicked)
            {
                UpdateSectionCheckMark();
            }
            // The section is recorded only after validation and the check-mark step, both of which
            // still see the old value.
            currentPatientIntakeSection = ViewModels.PatientIntakeViewModel.PatientIntakeSection.EmergencyContact;
            btnDemographics.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Helpers.Color.LightBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = true;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            spFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            // rightArrow4 is the arrow in row 3, beside btnEmergencyContact.
            rightArrow4.IsVisible = true;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;

            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Selects Insurance, which is row 4. It uses btnInsurance, vwInsuranceView and rightArrow5
        /// and follows the same order of steps as the other handlers.
        /// </summary>
        private async void OnInsuranceClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection()) return;

            if (bContinueButtonClicked)
            {
                UpdateSectionCheckMark();
            }
            // For example, moving from Guarantor to Insurance with validation passing sets
            // btnGuarantor back to LightGreyBackground, hides vwGuarantorView and rightArrow3, and
            // shows vwInsuranceView and rightArrow5.
            currentPatientIntakeSection = ViewModels.PatientIntakeViewModel.PatientIntakeSection.Insurance;
            btnDemographics.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Helpers.Color.LightBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = true;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            spFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = true;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;

            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Selects Medical History, which is row 5, using btnMedHistory, vwMedHistoryView and
        /// rightArrow6.
        /// </summary>
        private async void OnMedHistoryClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection()) return;

            if (bContinueButtonClicked)
            {
                UpdateSectionCheckMark();
            }
            // Setting the section before the visual updates means the field already names
            // MedHistory while the containers are toggled.
            currentPatientIntakeSection = ViewModels.PatientIntakeViewModel.PatientIntakeSection.MedHistory;
            btnDemographics.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Helpers.Color.LightBackground.ToFormsColor();
            btnForms.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = true;
            vwFormsView.IsVisible = false;
            spFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = true;
            rightArrow7.IsVisible = false;
            rightArrow8.IsVisible = false;

            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }

        /// <summary>
        /// Selects Forms &amp; Signatures, which is row 6, using btnForms, vwFormsView and
        /// rightArrow7.
        /// </summary>
        private async void OnFormsClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            if (!ValidateSection()) return;

            if (bContinueButtonClicked)
            {
                UpdateSectionCheckMark();
            }
            currentPatientIntakeSection = ViewModels.PatientIntakeViewModel.PatientIntakeSection.Forms;
            btnDemographics.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Helpers.Color.LightBackground.ToFormsColor();
            btnFinish.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            // vwFormsView is the only container left visible; spFinishSection is hidden here like
            // the vw views.
            vwFormsView.IsVisible = true;
            spFinishSection.IsVisible = false;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = true;
            rightArrow8.IsVisible = false;

            await XFApp.PostContinuationAsync();
            svDetail.Position = new Point(0, 0);
        }



        /// <summary>
        /// Selects Finish, which is row 7. It uses btnFinish and rightArrow8 and shows
        /// spFinishSection instead of a vw view.
        /// </summary>
        private async void OnFinishClickedAsync(object sender, EventArgs e)
        {
            DismissKeyboard();
            // Even Finish is reached only after the current section passes ValidateSection, so the
            // user cannot skip to it past a failing section.
            if (!ValidateSection()) return;

            if (bContinueButtonClicked)
            {
                UpdateSectionCheckMark();
            }
            currentPatientIntakeSection = ViewModels.PatientIntakeViewModel.PatientIntakeSection.Finish;
            btnDemographics.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmployment.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnGuarantor.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnEmergencyContact.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnInsurance.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnMedHistory.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnForms.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            btnFinish.BackgroundColor = Helpers.Color.LightBackground.ToFormsColor();
            vwDemographicsView.IsVisible = false;
            vwEmploymentView.IsVisible = false;
            vwGuarantorView.IsVisible = false;
            vwEmergencyContactView.IsVisible = false;
            vwInsuranceView.IsVisible = false;
            vwMedHistoryView.IsVisible = false;
            vwFormsView.IsVisible = false;
            // Every vw view above is hidden, so spFinishSection is the only content container
            // visible in this state.
            spFinishSection.IsVisible = true;

            rightArrow1.IsVisible = false;
            rightArrow2.IsVisible = false;
            rightArrow3.IsVisible = false;
            rightArrow4.IsVisible = false;
            rightArrow5.IsVisible = false;
            rightArrow6.IsVisible = false;
            rightArrow7.IsVisible = false;
            // rightArrow8 is in the last grid row, beside btnFinish.
            rightArrow8.IsVisible = true;

            await XFApp.PostContinuationAsync();

            // As in the other handlers, Position returns to (0, 0) only after the awaited call has
            // finished.
            svDetail.Position = new Point(0, 0);
        }

    }
}
