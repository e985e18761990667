/*
 * Builds the forms and finish sections of the patient intake page, and holds the event handlers
 * that the page's section builders attach to their controls. BuildFormInformation and
 * BuildFinishSection create Xamarin.Forms layouts whose controls bind to the page's
 * PatientIntakeViewModel, so answers flow into the view model through bindings rather than code.
 * Focus handlers record the current control in currentControl and currentControlType. On losing
 * focus they rewrite entry text through PerformCapitalization. OnTextChanged trims text to each
 * entry's MaxLength, and the shared InAlert flag keeps it to one length warning at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Helpers;
using Xamarin.Essentials;
using System.Windows.Input;
using System.Net.Mail;
using Common.Controls;
using ELLERA.Common.Models;

namespace ELLERA.Common.Pages
{
    partial class PatientIntakePage : BaseContentPage
    {
        #region Member Fields


        #endregion

        #region Private Methods

        /// <summary>
        /// Fills spFormInformation only on the first call made while PracticeFormList is non-null.
        /// formInfoLoaded is set before building, so later calls return the same layout instead of
        /// appending a second copy of every row. If the list is still null, nothing is added and
        /// the flag stays false, so a later call can still build once the list is set. ViewModel
        /// must be a PatientIntakeViewModel, because the result of the as cast is dereferenced
        /// without a check.
        /// </summary>
        StackLayout BuildFormInformation()
        {
            PatientIntakeViewModel vm = ViewModel as PatientIntakeViewModel;

            if (vm.PracticeFormList != null && !formInfoLoaded)
            {
                formInfoLoaded = true;
                // Please review the following forms
                LeftFrame LeftFrame01 = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = "Please review the following forms.", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, };

                spFormInformation.Children.Add(LeftFrame01);

                StackLayout spForms = new StackLayout();

                // Each practice form gets one horizontal row: its name, a button that runs
                // ReviewPracticeFormCommand with this form as the parameter, and an accept switch.
                foreach (PracticeForm item in vm.PracticeFormList)
                {
                    Label lblFormName = new Label()
                    {
                        Text = item.FormName,
                    };

                    lblFormName.VerticalOptions = LayoutOptions.Center;

                    lblFormName.Font = Font.SystemFontOfSize(AnswerFontSize);

                    lblFormName.TextColor = AnswerFontColor.ToFormsColor();

                    Button btnReviewForm = new Button()
                    {
                        Text = "Review Form",
                        WidthRequest = 100,
                        VerticalOptions = LayoutOptions.Center
                    };

                    btnReviewForm.Command = vm.ReviewPracticeFormCommand;
                    btnReviewForm.CommandParameter = item;
                    
                    // The switch's binding context is the form itself, so toggling it writes that
                    // form's AcceptForm rather than a page-level property.
                    Switch swAcceptForm = new Switch()
                    {
                        BindingContext = item,
                        VerticalOptions = LayoutOptions.Center,
                    };

                    swAcceptForm.SetBinding(Switch.IsToggledProperty, new Binding("AcceptForm", mode: BindingMode.TwoWay));

                    swAcceptForm.Focused += OnControlReceivedFocus;
                    swAcceptForm.Unfocused += OnControlLoseFocus;

                    StackLayout spFormRow = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal
                    };

                    // The fixed label width lines up the buttons and switches of all rows,
                    // whatever the length of each form name.
                    lblFormName.WidthRequest = 200;
 
                    spFormRow.Children.Add(lblFormName);
                    spFormRow.Children.Add(btnReviewForm);
                    spFormRow.Children.Add(swAcceptForm);

                    spForms.Children.Add(spFormRow);
                }

                RightFrame RightFrame01 = new RightFrame() { HorizontalOptions = LayoutOptions.End, Content = spForms, Padding = AnswerPadding, BackgroundColor = AnswerBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, };

                spFormInformation.Children.Add(RightFrame01);

                // Is the patient signing the form

                StackLayout spPatientIsSigning = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = 10,
                    IsVisible = true
                };

                // Only the last sentence differs: on iOS the switch's on state is described as
                // Green, on every other platform as ON.
                string tipText = string.Empty;

                if (Device.OS == TargetPlatform.iOS)
                {
                    tipText = "Is the patient the person reviewing and electronically signing the forms?  Tap the switch to answer.  Green means yes.";
                }
                else
                {
                    tipText = "Is the patient the person reviewing and electronically signing the forms?  Tap the switch to answer.  ON means yes.";
                }

                LeftFrame LeftFrame11 = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = tipText, Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, WidthRequest = 300 };

                spPatientIsSigning.Children.Add(LeftFrame11);

                Label lblPatientSigning = new Label() { Text = "The patient is the person reviewing and signing the forms.", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };

                Switch swPatientIsSigning = new Switch();
                // No BindingContext is set here, so PatientSigningForms resolves against the
                // context the switch inherits from the page, unlike the per-form switches above.
                swPatientIsSigning.SetBinding(Switch.IsToggledProperty, new Binding("PatientSigningForms", mode: BindingMode.TwoWay));


                swPatientIsSigning.Focused += OnControlReceivedFocus;
                swPatientIsSigning.Unfocused += OnControlLoseFocus;

                RightFrame RightFrame11 = new RightFrame() { HorizontalOptions = LayoutOptions.End, Content = new StackLayout() { Children = { lblPatientSigning, swPatientIsSigning } }, Padding = AnswerPadding, BackgroundColor = AnswerBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, };

                spPatientIsSigning.Children.Add(RightFrame11);

                spFormInformation.Children.Add(spPatientIsSigning);

                // Name of the person signing, editable only if the patient is NOT signing the forms

                StackLayout spNotPatientSignerRow = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = 10,
                    IsVisible = true
                };

                LeftFrame LeftFrame21 = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = "The person electronically signing the form is", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, WidthRequest = 300 };

                spNotPatientSignerRow.Children.Add(LeftFrame21);

                Label lblSignatureFirstName = new Label() { Text = "First Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };

                // MaxLength is 20 on the Optometry system and 15 otherwise. It is set before
                // TextChanged is hooked and before the text binding is applied, so OnTextChanged
                // already checks against the right limit when the binding loads a stored name.
                ExtendedEntry SignatureFirstNameEntryControl = new ExtendedEntry() { Keyboard = Keyboard.Default, Placeholder = "First Name (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.Optometry ? 20 : 15 };

                SignatureFirstNameEntryControl.Focused += OnControlReceivedFocus;
                // The signer name entries use their own lose-focus handler, which restores the
                // background binding before capitalizing.
                SignatureFirstNameEntryControl.Unfocused += OnSignatureControlLoseFocus;

                SignatureFirstNameEntryControl.TextChanged += OnTextChanged;
                SignatureFirstNameEntryControl.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.PatientSignatureFirstName", mode: BindingMode.TwoWay));
                // Through ReverseBooleanConverter, both signer name entries are enabled only while
                // PatientSigningForms is false, so a signer name can be typed only when the
                // patient is not the one signing.
                SignatureFirstNameEntryControl.SetBinding(IsEnabledProperty, new Binding("PatientSigningForms", mode: BindingMode.OneWay, converter: new ValueConverters.ReverseBooleanConverter()));
                SignatureFirstNameEntryControl.SetBinding(BackgroundColorProperty, new Binding("PatientSigningFormsBackground", mode: BindingMode.OneWay, converter: new ValueConverters.ReverseBooleanConverter()));

                Label lblSignatureLastName = new Label() { Text = "Last Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };

                ExtendedEntry SignatureLastNameEntryControl = new ExtendedEntry() { Keyboard = Keyboard.Default, Placeholder = "Last Name (required)", WidthRequest = 250, MaxLength = 20 };

                SignatureLastNameEntryControl.Focused += OnControlReceivedFocus;
                SignatureLastNameEntryControl.Unfocused += OnSignatureControlLoseFocus;

                SignatureLastNameEntryControl.TextChanged += OnTextChanged;
                SignatureLastNameEntryControl.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.PatientSignatureLastName", mode: BindingMode.TwoWay));
                SignatureLastNameEntryControl.SetBinding(IsEnabledProperty, new Binding("PatientSigningForms", mode: BindingMode.OneWay, converter: new ValueConverters.ReverseBooleanConverter()));
                SignatureLastNameEntryControl.SetBinding(BackgroundColorProperty, new Binding("PatientSigningFormsBackground", mode: BindingMode.OneWay, converter: new ValueConverters.ReverseBooleanConverter()));

                RightFrame RightFrame21 = new RightFrame() { HorizontalOptions = LayoutOptions.End, Content = new StackLayout() { Children = { lblSignatureFirstName, SignatureFirstNameEntryControl, lblSignatureLastName, SignatureLastNameEntryControl } }, Padding = AnswerPadding, BackgroundColor = AnswerBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, };

                spNotPatientSignerRow.Children.Add(RightFrame21);

                spFormInformation.Children.Add(spNotPatientSignerRow);

                // Add the continue button

                Button btnContinue = new Button()
                {
                    Text = "Continue to next section",
                    BorderWidth = 1,
                    TextColor = ELLERA.Common.Helpers.Color.ButtonDarkText.ToFormsColor(),
                    BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor(),
                    WidthRequest = 250,
                };

                // Moving to the next section goes through OnContinueClicked, the same handler the
                // other section builders use.
                btnContinue.Clicked += OnContinueClicked;

                Frame fmContinue = new Frame
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    Content = btnContinue,
                    HasShadow = false,
                    BackgroundColor = ELLERA.Common.Helpers.Color.PatientIntakeBackground.ToFormsColor()
                };

                spFormInformation.Children.Add(fmContinue);
            }

            // Returned even when nothing was built, so every caller gets the same StackLayout
            // instance.
            return spFormInformation;
        }

        /// <summary>
        /// Re-applies the background binding on every focus loss, then rewrites the text through
        /// PerformCapitalization. A blank or whitespace-only name comes back as an empty string,
        /// and the two-way binding then writes that to the patient's signature name.
        /// </summary>
        private void OnSignatureControlLoseFocus(object sender, EventArgs e)
        {
            ((ExtendedEntry)sender).SetBinding(BackgroundColorProperty, new Binding("PatientSigningFormsBackground", mode: BindingMode.OneWay, converter: new ValueConverters.ReverseBooleanConverter()));
            ((ExtendedEntry)sender).Text = PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
        }

        /// <summary>
        /// Unlike BuildFormInformation, this has no loaded flag: it creates a new spFinishSection
        /// on every call and overwrites the field.
        /// </summary>
        StackLayout BuildFinishSection()
        {
            spFinishSection = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            LeftFrame LeftFrame3 = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = "Thank you for providing us with the information for this questionnaire.  Please press the I am Finished button below and give this device, your insurance card(s) and driver's license/state identification to a staff member.", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = QuestionPadding, HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, BackgroundColor = QuestionBackgroundColor.ToFormsColor() };

            spFinishSection.Children.Add(LeftFrame3);

            Button btnFinish = new Button
            {
                Text = "I am Finished",
                BorderWidth = 1,
                TextColor = ELLERA.Common.Helpers.Color.ButtonDarkText.ToFormsColor(),
                BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor(),
                WidthRequest = 400,
            };

            // The Command is bound by path, not assigned, so SubmitPatientIntakeCommand is looked
            // up on the binding context the button inherits once it sits in the page.
            btnFinish.SetBinding(Button.CommandProperty, "SubmitPatientIntakeCommand");

            Frame fmContinue = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = 100,
                Content = btnFinish,
                HasShadow = false,
                BackgroundColor = ELLERA.Common.Helpers.Color.PatientIntakeBackground.ToFormsColor()
            };

            spFinishSection.Children.Add(fmContinue);

            return spFinishSection;
        }

        /// <summary>
        /// Returns true only when the view model reports no issues for currentPatientIntakeSection.
        /// The alert is not awaited, so false is returned at once while the message is still on
        /// screen. Each issue ends with a newline, so two issues A and B show as "A\nB\n".
        /// </summary>
        bool ValidateSection()
        {
            bool canContinue = true;

            PatientIntakeViewModel vm = ViewModel as PatientIntakeViewModel;

            List<string> validationIssues = vm.ValidateSection(currentPatientIntakeSection);

            if (validationIssues.Count > 0)
            {
                canContinue = false;

                StringBuilder sbIssues = new StringBuilder();

                foreach (string issue in validationIssues)
                {
                    sbIssues.Append($"{issue}\n");
                }

                DisplayAlert("Please correct the following issues:", sbIssues.ToString(), "OK");
            }

            return canContinue;
        }

        /// <summary>
        /// The popup is closed only after the user dismisses the error alert, because the second
        /// await waits on the first.
        /// </summary>
        private async void DisplayLoadError(string msg)
        {
            await DisplayAlert("Server Error", msg, "OK");
            PatientIntakeViewModel vm = ViewModel as PatientIntakeViewModel;
            await vm.ClosePopupAsync();
        }

        // Used to handle entry field lengths
        private async void OnTextChanged(object sender, EventArgs e)
        {
            // Cuts an entry's text down to its MaxLength; the sender is expected to be an
            // ExtendedEntry, and null text is ignored. Example with MaxLength 2: typing a third
            // letter gives "NYC", the warning shows, then the text becomes "NY".
            var control = sender as ExtendedEntry;
            string val = control.Text;

            if (val == null)
            {
                return;
            }

            if (val.Length > control.MaxLength)
            {
                // InAlert is shared page state. While one warning is open, further overlong
                // changes skip the alert and are cut at once, so alerts never stack.
                if (!InAlert)
                {
                    InAlert = true;

                    await DisplayAlert("Warning", $"Field length exceeded (value '{val}')", "OK");

                    InAlert = false;
                }

                // When this call raised the alert, the cut happens only after it is dismissed.
                // Setting Text raises TextChanged again, but the new length equals MaxLength, so
                // that second call does nothing.
                val = val.Substring(0, control.MaxLength);

                control.Text = val;
            }
        }

        /// <summary>
        /// The type tests run in order and the first match wins, so ExtendedEntry is tried before
        /// Entry and BindablePicker before Picker. Any control that matches none of them is
        /// recorded as Unknown.
        /// </summary>
        private void OnControlReceivedFocus(object sender, EventArgs e)
        {
            currentControl = sender;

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
                currentControlType = ControlTypes.Unknown;
            }
        }

        /// <summary>
        /// Sets the background to white directly, which replaces any background binding on the
        /// entry. It upper-cases the text only when autoCapitalizeSetting is on, and leaves blank
        /// text as it was, whereas PerformCapitalization turns blank text into an empty string.
        /// </summary>
        private void OnMedHistoryTextControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry)
            {
                ((ExtendedEntry)sender).BackgroundColor = Xamarin.Forms.Color.White;

                if (autoCapitalizeSetting)
                {
                    if (string.IsNullOrEmpty(((ExtendedEntry)sender).Text) || string.IsNullOrWhiteSpace(((ExtendedEntry)sender).Text))
                    {
                        return;
                    }

                    ((ExtendedEntry)sender).Text = ((ExtendedEntry)sender).Text.ToUpper();
                }
            }
        }

        /// <summary>
        /// Only ExtendedEntry and Entry text is rewritten; pickers, switches and other controls
        /// pass through unchanged, so the switches wired to this handler see no effect.
        /// </summary>
        private void OnControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry)
            {
                ((ExtendedEntry)sender).Text = PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
            }
            else if (sender is BindablePicker)
            {

            }
            else if (sender is Entry)
            {
                ((Entry)sender).Text = PerformCapitalization(((Entry)sender).Text, ((Entry)sender).Placeholder);
            }
            else if (sender is Picker)
            {

            }
        }

        /// <summary>
        /// Null, empty or whitespace-only input returns an empty string. When autoCapitalizeSetting
        /// is on, or the placeholder contains "State (xx)", the whole value is upper-cased. Because
        /// &amp;&amp; binds tighter than ||, the placeholder test only matters when the setting is
        /// off, and a null placeholder simply fails it.
        /// </summary>
        string PerformCapitalization(string value, string placeholder)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                return "";
            }

            if (autoCapitalizeSetting || placeholder != null && placeholder.Contains("State (xx)"))
            {
                return value.ToUpper();
            }
            else
            {
                // Otherwise only the first character and any character that follows whitespace are
                // upper-cased, and the rest keep their case. So "new  york" becomes "New  York",
                // and "mcDONALD" becomes "McDONALD".
                StringBuilder sbValue = new StringBuilder(value.Length);

                sbValue.Append(char.ToUpper(value[0]));

                for (int i = 1; i < value.Length; ++i)
                {
                    char c = value[i];

                    if (char.IsWhiteSpace(value[i - 1]))
                    {
                        c = char.ToUpper(c);
                    }

                    sbValue.Append(c);
                }

                return sbValue.ToString();
            }
        }

        /// <summary>
        /// Each time the page is activated, switches the current Android activity window to
        /// AdjustResize, so the window resizes around the soft keyboard. This calls Android types
        /// directly.
        /// </summary>
        public override void OnPageActivated()
        {
            PlatformUtil.CurrentActivity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
        }
        #endregion
    }
}
