/*
 * Builds the intake page's section menu as an eight-row grid, with one row per intake section.
 * BuildMenuOptions creates an icon ImageButton in column 0 and an arrowhead Image in column 1 for
 * each row, stores all sixteen controls in the page's fields, and subscribes each button's Clicked
 * event to the handler for its section. The section click handlers later recolor these same fields
 * and toggle the arrows. The menu starts with row 0, Patient Information, shown as selected
 * (LightBackground and a visible arrow). The other seven rows start with LightGreyBackground and
 * hidden arrows, which is the same pattern the click handlers apply to whichever row they select.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using Common.Controls;
using Xamarin.Forms;
using ImageButton = Common.Controls.ImageButton;

namespace ELLERA.Common.Pages
{
    partial class PatientIntakePage : BaseContentPage
    {
        /// <summary>
        /// Creates a new grid on every call and overwrites the eight button fields and eight arrow
        /// fields. Row n holds section n, counting from 0 for Patient Information to 7 for Finish.
        /// The click handlers read every one of these fields, so they depend on this method having
        /// assigned them all.
        /// </summary>
        private Grid BuildMenuOptions()
        {
            // Eight rows of an absolute 50 units, with zero row spacing and padding, make the menu
            // 8 × 50 = 400 units tall. Column 0 uses the Auto unit, so its content decides its
            // width rather than the 270 value. Column 1 is a fixed 25 units wide for the arrow.
            Grid mainGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(270, GridUnitType.Auto)},
                    new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Absolute)},
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = 0,
            };
            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, and
            // all three name the same file, so every platform gets the same icon. This is the only
            // button created with LightBackground and the only one given a WidthRequest (280), so
            // Patient Information looks selected when the menu first appears.
            btnDemographics = new ImageButton()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("pi_icon_info.png"),
                    ImageSource.FromFile("pi_icon_info.png"), ImageSource.FromFile("pi_icon_info.png")),
                Text = "Patient Information",
                BorderWidth = 0,
                BackgroundColor = Helpers.Color.LightBackground.ToFormsColor(),
                BorderRadius = 0,
                ImageHeightRequest = 40,
                ImageWidthRequest = 40,
                Orientation = global::Common.Controls.Enums.ImageOrientation.TextOverlay,
                WidthRequest = 280,
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor()
            };
            // Each button is subscribed once, right after it is created. Its handler validates the
            // current section first, so a click can leave the menu unchanged.
            btnDemographics.Clicked += OnDemographicsClickedAsync;
            // Row 0's arrow starts visible to mark the initially selected row. Every later arrow
            // starts hidden, and the click handlers show exactly one arrow at a time.
            rightArrow1 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("arrowhead_white.png"),
                    ImageSource.FromFile("arrowhead_white.png"), ImageSource.FromFile("arrowhead_white.png")),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = true
            };
            // Grid.Children.Add takes the column and then the row, so the button goes to column 0
            // of row 0 and its arrow to column 1 of the same row.
            mainGrid.Children.Add(btnDemographics, 0,0);
            mainGrid.Children.Add(rightArrow1, 1, 0);
            // Employment is row 1. Like every later row, it starts with LightGreyBackground, which
            // is the unselected color the handlers also use.
            btnEmployment = new ImageButton()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("pi_icon_employment.png"),
                    ImageSource.FromFile("pi_icon_employment.png"), ImageSource.FromFile("pi_icon_employment.png")),
                Text = "Employment",
                Orientation = global::Common.Controls.Enums.ImageOrientation.TextOverlay,
                BorderWidth = 0,
                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                BorderRadius = 0,
                ImageHeightRequest = 40,
                ImageWidthRequest = 40,
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor()
            };
            btnEmployment.Clicked += OnEmploymentClickedAsync;
            rightArrow2 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("arrowhead_white.png"),
                    ImageSource.FromFile("arrowhead_white.png"), ImageSource.FromFile("arrowhead_white.png")),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            // Row 1 holds btnEmployment and the hidden rightArrow2.
            mainGrid.Children.Add(btnEmployment, 0, 1);
            mainGrid.Children.Add(rightArrow2, 1, 1);
            btnGuarantor = new ImageButton()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("pi_icon_payment.png"),
                    ImageSource.FromFile("pi_icon_payment.png"), ImageSource.FromFile("pi_icon_payment.png")),
                Text = "Payment Responsibility",
                BorderWidth = 0,
                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                BorderRadius = 0,
                ImageHeightRequest = 40,
                ImageWidthRequest = 40,
                Orientation = global::Common.Controls.Enums.ImageOrientation.TextOverlay,
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor()
            };
            // When validation passes, OnGuarantorClickedAsync highlights this button, shows
            // vwGuarantorView and shows rightArrow3.
            btnGuarantor.Clicked += OnGuarantorClickedAsync;
            // The handlers pair each button with its arrow by the arrow's number (rightArrow3 goes
            // with btnGuarantor), not by looking up the grid row. If a section moves to another
            // row, its numbered arrow must move with it, and the handlers must agree.
            rightArrow3 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("arrowhead_white.png"),
                    ImageSource.FromFile("arrowhead_white.png"), ImageSource.FromFile("arrowhead_white.png")),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            // Row 2 holds btnGuarantor and rightArrow3.
            mainGrid.Children.Add(btnGuarantor, 0, 2);
            mainGrid.Children.Add(rightArrow3, 1, 2);
            btnEmergencyContact = new ImageButton()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("pi_icon_contact.png"),
                    ImageSource.FromFile("pi_icon_contact.png"), ImageSource.FromFile("pi_icon_contact.png")),
                Text = "Emergency Contact",
                BorderWidth = 0,
                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                BorderRadius = 0,
                ImageHeightRequest = 40,
                ImageWidthRequest = 40,
                Orientation = global::Common.Controls.Enums.ImageOrientation.TextOverlay,
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor()
            };
            // OnEmergencyContactClickedAsync selects this row: it gives this button
            // LightBackground and shows vwEmergencyContactView and rightArrow4.
            btnEmergencyContact.Clicked += OnEmergencyContactClickedAsync;
            rightArrow4 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("arrowhead_white.png"),
                    ImageSource.FromFile("arrowhead_white.png"), ImageSource.FromFile("arrowhead_white.png")),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            // Row 3 holds btnEmergencyContact and rightArrow4.
            mainGrid.Children.Add(btnEmergencyContact, 0, 3);
            mainGrid.Children.Add(rightArrow4, 1, 3);
            btnInsurance = new ImageButton()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("pi_icon_insurance.png"),
                    ImageSource.FromFile("pi_icon_insurance.png"), ImageSource.FromFile("pi_icon_insurance.png")),
                Text = "Insurance",
                BorderWidth = 0,
                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                BorderRadius = 0,
                ImageHeightRequest = 40,
                ImageWidthRequest = 40,
                Orientation = global::Common.Controls.Enums.ImageOrientation.TextOverlay,
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor()
            };
            // OnInsuranceClickedAsync selects this row and shows vwInsuranceView with rightArrow5.
            btnInsurance.Clicked += OnInsuranceClickedAsync;
            rightArrow5 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("arrowhead_white.png"),
                    ImageSource.FromFile("arrowhead_white.png"), ImageSource.FromFile("arrowhead_white.png")),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            // Row 4 holds btnInsurance and rightArrow5.
            mainGrid.Children.Add(btnInsurance, 0, 4);
            mainGrid.Children.Add(rightArrow5, 1, 4);
            btnMedHistory = new ImageButton()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("pi_icon_med_history.png"),
                    ImageSource.FromFile("pi_icon_med_history.png"), ImageSource.FromFile("pi_icon_med_history.png")),
                Text = "Medical History",
                BorderWidth = 0,
                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                BorderRadius = 0,
                ImageHeightRequest = 40,
                ImageWidthRequest = 40,
                Orientation = global::Common.Controls.Enums.ImageOrientation.TextOverlay,
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor()
            };
            // OnMedHistoryClickedAsync selects this row and shows vwMedHistoryView with
            // rightArrow6.
            btnMedHistory.Clicked += OnMedHistoryClickedAsync;
            rightArrow6 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("arrowhead_white.png"),
                    ImageSource.FromFile("arrowhead_white.png"), ImageSource.FromFile("arrowhead_white.png")),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            // Row 5 holds btnMedHistory and rightArrow6.
            mainGrid.Children.Add(btnMedHistory, 0, 5);
            mainGrid.Children.Add(rightArrow6, 1, 5);
            btnForms = new ImageButton()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("pi_icon_forms.png"),
                    ImageSource.FromFile("pi_icon_forms.png"), ImageSource.FromFile("pi_icon_forms.png")),
                Text = "Forms & Signatures",
                BorderWidth = 0,
                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                BorderRadius = 0,
                ImageHeightRequest = 40,
                ImageWidthRequest = 40,
                Orientation = global::Common.Controls.Enums.ImageOrientation.TextOverlay,
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor()
            };
            // OnFormsClickedAsync selects this row and shows vwFormsView with rightArrow7.
            btnForms.Clicked += OnFormsClickedAsync;
            rightArrow7 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("arrowhead_white.png"),
                    ImageSource.FromFile("arrowhead_white.png"), ImageSource.FromFile("arrowhead_white.png")),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            // Row 6 holds btnForms and rightArrow7.
            mainGrid.Children.Add(btnForms, 0, 6);
            mainGrid.Children.Add(rightArrow7, 1, 6);
            // Finish is the eighth and last section. Unlike the other rows, its handler shows
            // spFinishSection rather than a vw view.
            btnFinish = new ImageButton()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("pi_icon_finish.png"),
                    ImageSource.FromFile("pi_icon_finish.png"), ImageSource.FromFile("pi_icon_finish.png")),
                Text = "Finish",
                BorderWidth = 0,
                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                BorderRadius = 0,
                ImageHeightRequest = 40,
                ImageWidthRequest = 40,
                Orientation = global::Common.Controls.Enums.ImageOrientation.TextOverlay,
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor()
            };
            // OnFinishClickedAsync selects this row, shows spFinishSection and shows rightArrow8.
            btnFinish.Clicked += OnFinishClickedAsync;
            rightArrow8 = new Image()
            {
                Source = Device.OnPlatform(ImageSource.FromFile("arrowhead_white.png"),
                    ImageSource.FromFile("arrowhead_white.png"), ImageSource.FromFile("arrowhead_white.png")),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            // Row 7 uses the last of the eight RowDefinitions, so adding another section also
            // needs another RowDefinition to keep the 50-unit height.
            mainGrid.Children.Add(btnFinish, 0, 7);
            mainGrid.Children.Add(rightArrow8, 1, 7);

            // The grid is returned holding all sixteen controls, while the fields assigned above
            // keep references to them for the click handlers.
            return mainGrid;
        }
    }
}
