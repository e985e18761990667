/*
 * Builds the strip of action buttons shown for the selected appointment and places it in a
 * left/center/right toolbar that fills this view. Every button shows its image above its text. Its
 * text color, image, enabled state and command all come from bindings to boolean and command
 * properties, so this view holds no state of its own and reacts only through those bindings. On
 * phones the first button finds a patient; on every other idiom it opens patient intake, which can
 * also be hidden. Add Charges and Schedule Appt follow on every device.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.ValueConverters;
using ELLERA.Common.ViewModels;
using Common.Controls;
using Common.Controls.Enums;
using Xamarin.Forms;
using ImageButton = Common.Controls.ImageButton;

namespace ELLERA.Common.Views
{
    class SelectedAppointmentToolbarView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// The string binding paths below are resolved only at run time, so a renamed view model
        /// property leaves its button unbound instead of failing to compile.
        /// </summary>
        public SelectedAppointmentToolbarView(SelectedAppointmentViewModel saVM)
        {
            BackgroundColor = ELLERA.Common.Helpers.Color.SelectedAppointmentBackground.ToFormsColor();
            var toolbar = new LRCToolbarView<SelectedAppointmentViewModel>(saVM, true, false, true) { BackgroundColor = ELLERA.Common.Helpers.Color.SelectedAppointmentBackground.ToFormsColor() };
            // Any idiom other than phone, tablet and desktop included, takes the patient intake
            // branch.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                var addPatientButton = new ImageButton()
                {
                    WidthRequest = 100,
                    Source = Device.OnPlatform(ImageSource.FromFile("add_patient.png"), ImageSource.FromFile("add_patient.png"), ImageSource.FromFile("add_patient.png")),
                    Text = "Find Patient",
                    Font = Xamarin.Forms.Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                    Orientation = ImageOrientation.Top,
                    BorderWidth = 0,
                    BorderRadius = 5,
                    BorderColor = Xamarin.Forms.Color.Black,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    ImageWidthRequest = 83,
                    ImageHeightRequest = 62,
                };
                // One flag drives text color, image and enabled state, so a disabled button also
                // looks different. The image converter is given the base image file name.
                addPatientButton.SetBinding(Button.TextColorProperty, "IsPatientAddEnabled", converter: new ButtonTextColorConverter());
                addPatientButton.SetBinding(ImageButton.SourceProperty, "IsPatientAddEnabled", converter: new ImageButtonSourceConverter("add_patient.png"));
                addPatientButton.SetBinding(VisualElement.IsEnabledProperty, "IsPatientAddEnabled");
                addPatientButton.SetBinding(Button.CommandProperty, "PatientAddCommand");
                toolbar.AddToobarView(addPatientButton, LRCPosition.Left);
            }
            else
            {
                var patientIntakeButton = new ImageButton()
                {
                    WidthRequest = 100,
                    Source = Device.OnPlatform(ImageSource.FromFile("add_patient.png"), ImageSource.FromFile("add_patient.png"), ImageSource.FromFile("add_patient.png")),
                    Text = "Patient Intake",
                    Font = Xamarin.Forms.Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                    Orientation = ImageOrientation.Top,
                    BorderWidth = 0,
                    BorderRadius = 5,
                    BorderColor = Xamarin.Forms.Color.Black,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    ImageWidthRequest = 83,
                    ImageHeightRequest = 62,
                };
                // Bound to IsPatientOrPlaceholderSelected, while Add Charges uses
                // IsPatientSelected, so the two buttons can be enabled independently.
                patientIntakeButton.SetBinding(Button.TextColorProperty, "IsPatientOrPlaceholderSelected", converter: new ButtonTextColorConverter());
                patientIntakeButton.SetBinding(ImageButton.SourceProperty, "IsPatientOrPlaceholderSelected", converter: new ImageButtonSourceConverter("add_patient.png"));
                patientIntakeButton.SetBinding(VisualElement.IsEnabledProperty, "IsPatientOrPlaceholderSelected");
                // Unlike the phone button, this one has its own visibility flag, so it disappears
                // entirely while IsPatientIntakeActive is false, whatever its enabled state.
                patientIntakeButton.SetBinding(VisualElement.IsVisibleProperty, "IsPatientIntakeActive");
                patientIntakeButton.SetBinding(Button.CommandProperty, "PatientIntakeCommand");
                toolbar.AddToobarView(patientIntakeButton, LRCPosition.Left);

            }
            // Add Charges and Schedule Appt are built on every idiom, and their images are 62 by
            // 62, narrower than the 83-wide patient image.
            var AddChargesButton = new ImageButton()
            {
                WidthRequest = 100,
                Source = Device.OnPlatform(ImageSource.FromFile("add_charge.png"), ImageSource.FromFile("add_charge.png"), ImageSource.FromFile("add_charge.png")),
                Text = "Add Charges",
                Font = Xamarin.Forms.Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                Orientation = ImageOrientation.Top,
                BorderWidth = 0,
                BorderRadius = 5,
                BorderColor = Xamarin.Forms.Color.Black,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                ImageWidthRequest = 62,
                ImageHeightRequest = 62,
            };
            AddChargesButton.SetBinding(Button.TextColorProperty, "IsPatientSelected", converter: new ButtonTextColorConverter());
            AddChargesButton.SetBinding(ImageButton.SourceProperty, "IsPatientSelected", converter: new ImageButtonSourceConverter("add_charge.png"));
            AddChargesButton.SetBinding(VisualElement.IsEnabledProperty, "IsPatientSelected");
            AddChargesButton.SetBinding(Button.CommandProperty, "AddChargesCommand");
            toolbar.AddToobarView(AddChargesButton, LRCPosition.Left);

            var appointmentScheduling = new ImageButton()
            {
                WidthRequest = 105,
                Text = Device.Idiom == TargetIdiom.Phone ? Device.OnPlatform("Sched Appt", "Schedule Appt", "Schedule Appt") : "Schedule Appt",
                Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                Source = Device.OnPlatform(ImageSource.FromFile("Confirmed.png"), ImageSource.FromFile("Confirmed.png"), ImageSource.FromFile("Confirmed.png")),
                Orientation = ImageOrientation.Top,
                BorderWidth = 0,
                BorderRadius = 5,
                BorderColor = Xamarin.Forms.Color.Black,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                ImageWidthRequest = 62,
                ImageHeightRequest = 62,
            };
            appointmentScheduling.SetBinding(Button.TextColorProperty, "IsApptScheduleEnabled", converter: new ButtonTextColorConverter());
            appointmentScheduling.SetBinding(ImageButton.SourceProperty, "IsApptScheduleEnabled", converter: new ImageButtonSourceConverter("Confirmed.png"));
            appointmentScheduling.SetBinding(VisualElement.IsEnabledProperty, "IsApptScheduleEnabled");
            appointmentScheduling.SetBinding(Button.CommandProperty, "ApptScheduleCommand");
            toolbar.AddToobarView(appointmentScheduling, LRCPosition.Left);
            // The toolbar, now holding every button, becomes this view's only content.
            Content = toolbar;
        }
    }
}
