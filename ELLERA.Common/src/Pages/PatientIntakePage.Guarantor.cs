/*
 * Builds the guarantor section of the patient intake page. The patient says whether they pay their
 * own medical bills and, if not, gives the payer's name, address and phone numbers.
 * BuildGuarantorInformation returns a new StackLayout of horizontal rows, each with a question
 * frame on the left and an answer frame on the right. The answer controls bind two-way to
 * SelectedSelfGuarantor and to the Guar fields of SelectedPatient. Every guarantor entry is
 * enabled only while SelectedSelfGuarantor is false. Focus tracking, length limits and the
 * continue button reuse the page's shared handlers.
 */
using Xamarin.Forms;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.ValueConverters;
using Common.Controls;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.Pages {
    internal partial class PatientIntakePage : BaseContentPage {
        /// <summary>
        /// Builds the whole section from scratch on each call, with no loaded flag, so two calls
        /// give two separate layouts bound to the same view-model properties. Field limits depend
        /// on Sys: IntegratedPracticeManagement gets longer first names, streets, cities and phone
        /// numbers, and only PracticeManagement shows the country field. No control here sets its
        /// own BindingContext, so all bindings resolve once the layout inherits the page's context.
        /// </summary>
        StackLayout BuildGuarantorInformation() {
            StackLayout layout = new StackLayout();
            // The opening frame has no width request and takes its natural size. The later
            // question frames are fixed at 300.
            LeftFrame qsGuarInfo = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = "I will now ask you some questions about your medical payments.", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = this.QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Color.Black };
            layout.Children.Add(qsGuarInfo);

            // Rows here are horizontal, so each question sits beside its answer, unlike the
            // vertical signer rows built by BuildFormInformation.
            StackLayout rspSelfGuarRow = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 10, IsVisible = true };
            string whoIsGuar = string.Empty;
            // Only the last sentence differs: on iOS the switch's on state is described as Green,
            // on every other platform as ON.
            if (Device.OS == TargetPlatform.iOS) {
                whoIsGuar = "Are you responsible for paying your own medical bills?  Tap the switch to answer.  Green means yes.";
            }
            else {
                whoIsGuar = "Are you responsible for paying your own medical bills?  Tap the switch to answer.  ON means yes.";
            }
            LeftFrame qsPatientGuar = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = whoIsGuar, Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = this.QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Color.Black, WidthRequest = 300 };
            rspSelfGuarRow.Children.Add(qsPatientGuar);
            Label lblGuar = new Label() { Text = "Do I pay my own medical bills?", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            Switch rspGuar = new Switch();
            // This switch controls every guarantor entry below. Each entry binds IsEnabled to
            // SelectedSelfGuarantor through ReverseBooleanConverter, so all of them lock while the
            // switch is on.
            rspGuar.SetBinding(Switch.IsToggledProperty, new Binding("SelectedSelfGuarantor", BindingMode.TwoWay));
            rspGuar.Focused += this.OnControlReceivedFocus;
            // OnControlLoseFocus has no branch for a Switch, so for this switch only the focus
            // tracking in OnControlReceivedFocus has any effect.
            rspGuar.Unfocused += this.OnControlLoseFocus;
            RightFrame rsvSelfGuarRow = new RightFrame() { HorizontalOptions = LayoutOptions.End, Content = new StackLayout() { Children = { lblGuar, rspGuar } }, Padding = this.AnswerPadding, BackgroundColor = AnswerBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Color.Black };
            rspSelfGuarRow.Children.Add(rsvSelfGuarRow);
            layout.Children.Add(rspSelfGuarRow);

            StackLayout pgpBusName = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 10 };
            LeftFrame qsInsuName = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = "Who is responsible for paying your medical bills?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = this.QuestionPadding, HasShadow = true, OutlineColor = Color.Black, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), WidthRequest = 300 };
            pgpBusName.Children.Add(qsInsuName);
            Label lblGuarFirstName = new Label() { Text = "First Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Every entry is set up in the same order: limits and placeholder, then handlers, then
            // bindings. Because TextChanged is hooked before the text binding, OnTextChanged also
            // sees the value the binding loads, and cuts it to MaxLength with a warning if it is
            // too long.
            ExtendedEntry txtGuarFirstName = new ExtendedEntry();
            txtGuarFirstName.Keyboard = Keyboard.Default;
            txtGuarFirstName.Placeholder = "First Name (required)";
            txtGuarFirstName.WidthRequest = 250;
            // 20 characters on IntegratedPracticeManagement, 15 otherwise; the signer first name
            // in BuildFormInformation keys the same split on Optometry instead.
            txtGuarFirstName.MaxLength = Sys == SystemEnum.IntegratedPracticeManagement ? 20 : 15;
            txtGuarFirstName.Focused += this.OnControlReceivedFocus;
            // Guarantor entries use OnGurarnatorControlLoseFocus on focus loss rather than
            // OnControlLoseFocus.
            txtGuarFirstName.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarFirstName.TextChanged += this.OnTextChanged;
            txtGuarFirstName.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarFirstName", BindingMode.TwoWay));
            // IsEnabled is bound one-way, so the switch drives the entry and the entry never
            // writes back.
            txtGuarFirstName.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            // The background follows SelectedSelfGuarantorBackground through the same converter
            // used for IsEnabled.
            txtGuarFirstName.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));

            Label lblGuarMiddle = new Label() { Text = "Middle", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            ExtendedEntry txtGuarMiddle = new ExtendedEntry();
            txtGuarMiddle.Keyboard = Keyboard.Default;
            txtGuarMiddle.Placeholder = "Name or Initial";
            txtGuarMiddle.WidthRequest = 250;
            // The middle name has no "required" marker in its placeholder and a fixed 25-character
            // limit on every system.
            txtGuarMiddle.MaxLength = 25;
            txtGuarMiddle.Focused += this.OnControlReceivedFocus;
            txtGuarMiddle.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarMiddle.TextChanged += this.OnTextChanged;
            txtGuarMiddle.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarMiddleName", BindingMode.TwoWay));
            txtGuarMiddle.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarMiddle.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));

            Label lblGuarLastName = new Label() { Text = "Last Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            ExtendedEntry txtGuarLastName = new ExtendedEntry();
            txtGuarLastName.Keyboard = Keyboard.Default;
            txtGuarLastName.Placeholder = "Last Name (required)";
            txtGuarLastName.WidthRequest = 250;
            // The last name is fixed at 20 characters whatever Sys is, matching the signer last
            // name.
            txtGuarLastName.MaxLength = 20;
            txtGuarLastName.Focused += this.OnControlReceivedFocus;
            txtGuarLastName.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarLastName.TextChanged += this.OnTextChanged;
            txtGuarLastName.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarLastName", BindingMode.TwoWay));
            txtGuarLastName.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarLastName.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            
            // The name answer frame stacks the label and entry pairs in reading order: first,
            // middle, last.
            RightFrame rspGuarname = new RightFrame() { HorizontalOptions = LayoutOptions.End, Content = new StackLayout() { Children = { lblGuarFirstName, txtGuarFirstName, lblGuarMiddle, txtGuarMiddle, lblGuarLastName, txtGuarLastName } }, Padding = this.AnswerPadding, BackgroundColor = AnswerBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Color.Black };
            pgpBusName.Children.Add(rspGuarname);
            layout.Children.Add(pgpBusName);

            StackLayout pgpGuarAddress = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 10, IsVisible = true };
            LeftFrame qsGuarAddress = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = "What is their address?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = this.QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Color.Black, WidthRequest = 300 };
            pgpGuarAddress.Children.Add(qsGuarAddress);
            // This one label heads the whole address block; the street, city, state, zip and
            // country entries have only their placeholders as captions.
            Label lblGuarStreet1 = new Label() { Text = "Their address is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            ExtendedEntry txtGuarStreet1 = new ExtendedEntry();
            txtGuarStreet1.Keyboard = Keyboard.Default;
            txtGuarStreet1.Placeholder = "Street (required)";
            txtGuarStreet1.WidthRequest = 250;
            // 80 characters on IntegratedPracticeManagement, 30 otherwise; the optional second
            // street line below uses the same split.
            txtGuarStreet1.MaxLength = Sys == SystemEnum.IntegratedPracticeManagement ? 80 : 30;
            txtGuarStreet1.Focused += this.OnControlReceivedFocus;
            txtGuarStreet1.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarStreet1.TextChanged += this.OnTextChanged;
            txtGuarStreet1.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarStreet1", BindingMode.TwoWay));
            txtGuarStreet1.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarStreet1.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            
            ExtendedEntry txtGuarStreet2 = new ExtendedEntry();
            txtGuarStreet2.Keyboard = Keyboard.Default;
            txtGuarStreet2.Placeholder = "Street";
            txtGuarStreet2.WidthRequest = 250;
            txtGuarStreet2.MaxLength = Sys == SystemEnum.IntegratedPracticeManagement ? 80 : 30;
            txtGuarStreet2.Focused += this.OnControlReceivedFocus;
            txtGuarStreet2.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarStreet2.TextChanged += this.OnTextChanged;
            txtGuarStreet2.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarStreet2", BindingMode.TwoWay));
            txtGuarStreet2.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarStreet2.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            
            ExtendedEntry txtGuarCity = new ExtendedEntry();
            txtGuarCity.Keyboard = Keyboard.Default;
            txtGuarCity.Placeholder = "City (required)";
            txtGuarCity.WidthRequest = 250;
            // The city allows 25 characters on IntegratedPracticeManagement and 20 otherwise.
            txtGuarCity.MaxLength = Sys == SystemEnum.IntegratedPracticeManagement ? 25 : 20;
            txtGuarCity.Focused += this.OnControlReceivedFocus;
            txtGuarCity.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarCity.TextChanged += this.OnTextChanged;
            txtGuarCity.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarCity", BindingMode.TwoWay));
            txtGuarCity.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarCity.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            
            ExtendedEntry txtGuarState = new ExtendedEntry();
            txtGuarState.Keyboard = Keyboard.Default;
            // The placeholder contains "State (xx)", the text PerformCapitalization looks for
            // before upper-casing a whole value. With MaxLength 2, a third typed letter raises the
            // length warning and is cut off.
            txtGuarState.Placeholder = "State (xx) (required)";
            txtGuarState.WidthRequest = 250;
            txtGuarState.MaxLength = 2;
            txtGuarState.Focused += this.OnControlReceivedFocus;
            txtGuarState.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarState.TextChanged += this.OnTextChanged;
            txtGuarState.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarState", BindingMode.TwoWay));
            txtGuarState.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarState.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            
            ExtendedEntry txtGuarZipCode = new ExtendedEntry();
            txtGuarZipCode.Keyboard = Keyboard.Default;
            txtGuarZipCode.Placeholder = "Zip Code (required)";
            txtGuarZipCode.WidthRequest = 200;
            // Zip and country both take at most 10 characters. Their widths differ from the 250
            // used elsewhere: 200 for zip, 80 for country.
            txtGuarZipCode.MaxLength = 10;
            txtGuarZipCode.Focused += this.OnControlReceivedFocus;
            txtGuarZipCode.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarZipCode.TextChanged += this.OnTextChanged;
            txtGuarZipCode.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarZipCode", BindingMode.TwoWay));
            txtGuarZipCode.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarZipCode.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            
            // The country entry is always created and bound, but it is put on screen only for
            // PracticeManagement.
            ExtendedEntry txtGuarCountry = new ExtendedEntry();
            txtGuarCountry.Keyboard = Keyboard.Default;
            txtGuarCountry.Placeholder = "Country";
            txtGuarCountry.WidthRequest = 80;
            txtGuarCountry.MaxLength = 10;
            txtGuarCountry.Focused += this.OnControlReceivedFocus;
            txtGuarCountry.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarCountry.TextChanged += this.OnTextChanged;
            txtGuarCountry.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarCountry", BindingMode.TwoWay));
            txtGuarCountry.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarCountry.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            
            // Country is left out of this initializer so it can be appended below only for one
            // system.
            RightFrame rspGuarAddress = new RightFrame() { HorizontalOptions = LayoutOptions.End, Content = new StackLayout() { Children = { lblGuarStreet1, txtGuarStreet1, txtGuarStreet2, txtGuarCity, txtGuarState, txtGuarZipCode }}, Padding = this.AnswerPadding, BackgroundColor = AnswerBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Color.Black };
            // The cast relies on Content having been set to a StackLayout in the initializer just
            // above.
            if (Sys == SystemEnum.PracticeManagement) {
                (rspGuarAddress.Content as StackLayout).Children.Add(txtGuarCountry);
            }
            pgpGuarAddress.Children.Add(rspGuarAddress);
            layout.Children.Add(pgpGuarAddress);

            StackLayout pgpGuarPhone = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 10, IsVisible = true };
            LeftFrame qsGuarPhone = new LeftFrame() { HorizontalOptions = LayoutOptions.Start, Content = new Label() { Text = "What phone number(s) are best to reach them?  You must enter at least one phone number.", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = this.QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Color.Black, WidthRequest = 300 };
            pgpGuarPhone.Children.Add(qsGuarPhone);
            Label lblGuarHomePhone = new Label() { Text = "Home Phone", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            ExtendedEntry txtGuarHomePhone = new ExtendedEntry();
            txtGuarHomePhone.Keyboard = Keyboard.Telephone;
            // The placeholder "(xxx)xxx-xxxx" is 13 characters long, which matches the default
            // MaxLength; IntegratedPracticeManagement allows one more.
            txtGuarHomePhone.Placeholder = "(xxx)xxx-xxxx";
            txtGuarHomePhone.WidthRequest = 250;
            // The same 14/13 split is repeated for the cell and work phone entries below.
            if (Sys == SystemEnum.IntegratedPracticeManagement) {
                txtGuarHomePhone.MaxLength = 14;
            } else {
                txtGuarHomePhone.MaxLength = 13;
            }
            txtGuarHomePhone.Focused += this.OnControlReceivedFocus;
            txtGuarHomePhone.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarHomePhone.TextChanged += this.OnTextChanged;
            // Home, cell and work are three separate SelectedPatient fields. SelectedSelfGuarantor
            // locks all three together.
            txtGuarHomePhone.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarHomePhone", BindingMode.TwoWay));
            txtGuarHomePhone.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarHomePhone.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            Label lblGuarCellPhone = new Label() { Text = "Cell Phone", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            ExtendedEntry txtGuarCellPhone = new ExtendedEntry();
            // The phone entries use the telephone keyboard, unlike the zip entry, which keeps the
            // default keyboard.
            txtGuarCellPhone.Keyboard = Keyboard.Telephone;
            txtGuarCellPhone.Placeholder = "(xxx)xxx-xxxx";
            txtGuarCellPhone.WidthRequest = 250;
            if (Sys == SystemEnum.IntegratedPracticeManagement) {
                txtGuarCellPhone.MaxLength = 14;
            } else {
                txtGuarCellPhone.MaxLength = 13;
            }
            txtGuarCellPhone.Focused += this.OnControlReceivedFocus;
            txtGuarCellPhone.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarCellPhone.TextChanged += this.OnTextChanged;
            txtGuarCellPhone.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarCellPhone", BindingMode.TwoWay));
            txtGuarCellPhone.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarCellPhone.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            Label lblGuarWorkPhone = new Label() { Text = "Work Phone", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            ExtendedEntry txtGuarWorkPhone = new ExtendedEntry();
            txtGuarWorkPhone.Keyboard = Keyboard.Telephone;
            txtGuarWorkPhone.Placeholder = "(xxx)xxx-xxxx";
            txtGuarWorkPhone.WidthRequest = 250;
            if (Sys == SystemEnum.IntegratedPracticeManagement) {
                txtGuarWorkPhone.MaxLength = 14;
            } else {
                txtGuarWorkPhone.MaxLength = 13;
            }
            txtGuarWorkPhone.Focused += this.OnControlReceivedFocus;
            txtGuarWorkPhone.Unfocused += this.OnGurarnatorControlLoseFocus;
            txtGuarWorkPhone.TextChanged += this.OnTextChanged;
            txtGuarWorkPhone.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.GuarWorkPhone", BindingMode.TwoWay));
            txtGuarWorkPhone.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedSelfGuarantor", BindingMode.OneWay, new ReverseBooleanConverter()));
            txtGuarWorkPhone.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedSelfGuarantorBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
            
            // The phone answer frame lists the home, cell and work label and entry pairs in that
            // order.
            RightFrame rspGuarPhone = new RightFrame() { HorizontalOptions = LayoutOptions.End, Content = new StackLayout() { Children = { lblGuarHomePhone, txtGuarHomePhone, lblGuarCellPhone, txtGuarCellPhone, lblGuarWorkPhone, txtGuarWorkPhone } }, Padding = this.AnswerPadding, BackgroundColor = AnswerBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Color.Black };
            pgpGuarPhone.Children.Add(rspGuarPhone);
            layout.Children.Add(pgpGuarPhone);

            // Continuing goes through OnContinueClicked, like the other sections, and the button
            // has the same colours and width as the continue button in BuildFormInformation.
            Button btnContinue = new Button() { Text = "Continue to next section", BorderWidth = 1, TextColor = ELLERA.Common.Helpers.Color.ButtonDarkText.ToFormsColor() };
            btnContinue.BackgroundColor = ELLERA.Common.Helpers.Color.LightGreyBackground.ToFormsColor();
            btnContinue.WidthRequest = 250;
            btnContinue.Clicked += OnContinueClicked;
            Frame frContinue = new Frame() { HorizontalOptions = LayoutOptions.Center, Padding = 20, Content = btnContinue, HasShadow = false, BackgroundColor = ELLERA.Common.Helpers.Color.PatientIntakeBackground.ToFormsColor() };
            layout.Children.Add(frContinue);

            // Only the caller holds the new layout; the method keeps no field reference to it,
            // unlike spFormInformation and spFinishSection.
            return layout;
        }
    }
}
