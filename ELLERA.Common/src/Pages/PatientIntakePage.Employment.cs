/*
 * Builds the employment section of the patient intake page as one vertical layout. It holds an
 * intro question, then three rows that each pair a left-hand question frame with a right-hand
 * answer frame: employment status, employer, and employer address. A continue button comes last.
 * The answer controls get their values through string binding paths resolved against the inherited
 * BindingContext. Employment entries share the focus, text-changed and lose-focus handlers, so
 * editing state and capitalization are handled outside this file. The employment lose-focus
 * handler re-applies the background binding and normalizes each entry's text once the user leaves
 * it.
 */
using System;
using Xamarin.Forms;
using Common.Controls;
using ELLERA.Common.Models;
using ELLERA.Common.Helpers;
using Xamarin.Essentials;
using System.Windows.Input;

namespace ELLERA.Common.Pages {
    partial class PatientIntakePage : BaseContentPage {

        /// <summary>
        /// Returns a new layout on every call and sets no BindingContext, so every binding path
        /// below resolves against whatever context the layout inherits once it is placed on the
        /// page.
        /// </summary>
        StackLayout BuildEmploymentInformation() {
            // Children stack in the order they are added: intro frame, status row, employer row,
            // address row, then the button frame.
            StackLayout View = new StackLayout();


            // The intro statement has no answer side and no fixed width, unlike the question
            // frames in the rows below, which request a width of 300.
            View.Children.Add(new Common.Helpers.LeftFrame() {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label() {
                    Text = "I will now ask you some questions about your job.",
                    Font = Font.SystemFontOfSize(QuestionFontSize),
                    TextColor = QuestionFontColor.ToFormsColor()
                },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            });

            // Each row is a horizontal stack, so the question sits on the left and the answer
            // frame sits beside it on the right.
            StackLayout EmploymentStatusStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 10, IsVisible = true };
            EmploymentStatusStack.Children.Add(new Common.Helpers.LeftFrame() {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label() {
                    Text = "What is your employment status?",
                    Font = Font.SystemFontOfSize(QuestionFontSize),
                    TextColor = QuestionFontColor.ToFormsColor()
                },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            });
            // The title tells the user this field is required, but this method does not enforce
            // it.
            Helpers.BindablePicker EmploymentStatusPicker = new Helpers.BindablePicker {
                Title = "Please Select (required)",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 250,
            };
            // The picker uses the general OnControlLoseFocus rather than
            // OnEmploymentControlLoseFocus, so its value is never passed through
            // PerformCapitalization.
            EmploymentStatusPicker.Focused += OnControlReceivedFocus;
            EmploymentStatusPicker.Unfocused += OnControlLoseFocus;
            // A two-way binding writes the user's choice back to SelectedEmploymentStatus on the
            // context, and a change made in code updates the picker.
            EmploymentStatusPicker.SetBinding(Helpers.BindablePicker.SelectedItemProperty, "SelectedEmploymentStatus", BindingMode.TwoWay);
            // The choices come from EmploymentStatusList, so the picker is empty until the context
            // supplies that list.
            EmploymentStatusPicker.SetBinding(Helpers.BindablePicker.ItemsSourceProperty, "EmploymentStatusList", BindingMode.TwoWay);

            // The answer frame stacks a lead-in label above the picker inside a RightFrame.
            EmploymentStatusStack.Children.Add(new Common.Helpers.RightFrame() {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout {
                    Children = {
                        new Label() { Text = "My employment status is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() },
                        EmploymentStatusPicker
                    }
                },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            });

            // The status row is added before the employer row, which fixes the on-screen order.
            View.Children.Add(EmploymentStatusStack);

            StackLayout EmployerStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 10, IsVisible = true };
            EmployerStack.Children.Add(new Common.Helpers.LeftFrame() {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label() {
                    Text = "Who is your employer?",
                    Font = Font.SystemFontOfSize(QuestionFontSize),
                    TextColor = QuestionFontColor.ToFormsColor()
                },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            });

            Label EmployerStatementText = new Label() {
                Text = "I work for",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                TextColor = AnswerFontColor.ToFormsColor()
            };
            // The length limit depends on the system setting: Zenvavan allows 40 characters and
            // any other value allows 30.
            ExtendedEntry EmployerEntry = new ExtendedEntry {
                Keyboard = Keyboard.Default,
                Placeholder = "Please enter",
                WidthRequest = 250,
                MaxLength = Sys == SystemEnum.Zenvavan ? 40 : 30
            };
            // Each employment entry uses the shared focus handler but its own lose-focus handler,
            // defined at the end of this file.
            EmployerEntry.Focused += OnControlReceivedFocus;
            EmployerEntry.Unfocused += OnEmploymentControlLoseFocus;
            // Every employment entry also reports keystrokes through the shared OnTextChanged
            // handler.
            EmployerEntry.TextChanged += OnTextChanged;
            // The two-way binding stores the typed text straight into SelectedPatient.Employer, so
            // no separate save step is needed here.
            EmployerEntry.SetBinding(ExtendedEntry.TextProperty, "SelectedPatient.Employer", BindingMode.TwoWay);
            // One-way bindings let the context turn the employment fields on or off together
            // through EnableEmploymentInfo and tint them through EmploymentInfoBackground.
            EmployerEntry.SetBinding(ExtendedEntry.IsEnabledProperty, "EnableEmploymentInfo", BindingMode.OneWay);
            EmployerEntry.SetBinding(ExtendedEntry.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);
            EmployerStack.Children.Add(new Common.Helpers.RightFrame() {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout {
                    Children = { EmployerStatementText, EmployerEntry }
                },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            });

            View.Children.Add(EmployerStack);

            // The address row follows the same question-and-answer pattern, with several entries
            // stacked in one answer frame.
            StackLayout EmpAddressStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 10, IsVisible = true };
            EmpAddressStack.Children.Add(new Common.Helpers.LeftFrame() {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label() {
                    Text = "What is your employer's address?",
                    Font = Font.SystemFontOfSize(QuestionFontSize),
                    TextColor = QuestionFontColor.ToFormsColor()
                },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            });

            Label EmpAddressStatement = new Label() {
                Text = "My employer's address is",
                Font = Font.SystemFontOfSize(AnswerFontSize),
                TextColor = AnswerFontColor.ToFormsColor()
            };
                        
            // The street lines allow 80 characters under Zenvavan and 30 otherwise; the city limit
            // below is 25 or 20 by the same rule.
            ExtendedEntry StreetEntry = new ExtendedEntry {
                Keyboard = Keyboard.Default,
                Placeholder = "Street (required)",
                WidthRequest = 250,
                MaxLength = Sys == SystemEnum.Zenvavan ? 80 : 30
            };
            StreetEntry.Focused += OnControlReceivedFocus;
            StreetEntry.Unfocused += OnEmploymentControlLoseFocus;
            StreetEntry.TextChanged += OnTextChanged;
            StreetEntry.SetBinding(ExtendedEntry.TextProperty, "SelectedPatient.EmpStreet1", BindingMode.TwoWay);
            StreetEntry.SetBinding(ExtendedEntry.IsEnabledProperty, "EnableEmploymentInfo", BindingMode.OneWay);
            StreetEntry.SetBinding(ExtendedEntry.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);
            // The second street line is the only address entry without "(required)" in its
            // placeholder.
            ExtendedEntry StreetEntry2 = new ExtendedEntry {
                Keyboard = Keyboard.Default,
                Placeholder = "Street",
                WidthRequest = 250,
                MaxLength = Sys == SystemEnum.Zenvavan ? 80 : 30
            };
            StreetEntry2.Focused += OnControlReceivedFocus;
            StreetEntry2.Unfocused += OnEmploymentControlLoseFocus;
            StreetEntry2.TextChanged += OnTextChanged;
            StreetEntry2.SetBinding(ExtendedEntry.TextProperty, "SelectedPatient.EmpStreet2", BindingMode.TwoWay);
            StreetEntry2.SetBinding(ExtendedEntry.IsEnabledProperty, "EnableEmploymentInfo", BindingMode.OneWay);
            StreetEntry2.SetBinding(ExtendedEntry.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);
            // The city entry binds to SelectedPatient.EmpCity and reuses the shared handlers and
            // enable and background bindings.
            ExtendedEntry CityEntry = new ExtendedEntry {
                Keyboard = Keyboard.Default,
                Placeholder = "City (required)",
                WidthRequest = 250,
                MaxLength = Sys == SystemEnum.Zenvavan ? 25 : 20
            };
            CityEntry.Focused += OnControlReceivedFocus;
            CityEntry.Unfocused += OnEmploymentControlLoseFocus;
            CityEntry.TextChanged += OnTextChanged;
            CityEntry.SetBinding(ExtendedEntry.TextProperty, "SelectedPatient.EmpCity", BindingMode.TwoWay);
            CityEntry.SetBinding(ExtendedEntry.IsEnabledProperty, "EnableEmploymentInfo", BindingMode.OneWay);
            CityEntry.SetBinding(ExtendedEntry.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);
            // The limit of 2 matches the "(xx)" hint for a two-letter state code; the default
            // keyboard still accepts any character.
            ExtendedEntry StateEntry = new ExtendedEntry {
                Keyboard = Keyboard.Default,
                Placeholder = "State (xx) (required)",
                WidthRequest = 250,
                MaxLength = 2
            };
            StateEntry.Focused += OnControlReceivedFocus;
            StateEntry.Unfocused += OnEmploymentControlLoseFocus;
            StateEntry.TextChanged += OnTextChanged;
            StateEntry.SetBinding(ExtendedEntry.TextProperty, "SelectedPatient.EmpState", BindingMode.TwoWay);
            StateEntry.SetBinding(ExtendedEntry.IsEnabledProperty, "EnableEmploymentInfo", BindingMode.OneWay);
            StateEntry.SetBinding(ExtendedEntry.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);
            // The limit of 10 leaves room for a nine-digit zip code with a hyphen, for example
            // 12345-6789; no format check is made here.
            ExtendedEntry ZipCodeEntry = new ExtendedEntry {
                Keyboard = Keyboard.Default,
                Placeholder = "Zip Code (required)",
                WidthRequest = 200,
                MaxLength = 10
            };
            ZipCodeEntry.Focused += OnControlReceivedFocus;
            ZipCodeEntry.Unfocused += OnEmploymentControlLoseFocus;
            ZipCodeEntry.TextChanged += OnTextChanged;
            ZipCodeEntry.SetBinding(ExtendedEntry.TextProperty, "SelectedPatient.EmpZipCode", BindingMode.TwoWay);
            ZipCodeEntry.SetBinding(ExtendedEntry.IsEnabledProperty, "EnableEmploymentInfo", BindingMode.OneWay);
            ZipCodeEntry.SetBinding(ExtendedEntry.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);
            ExtendedEntry CountryEntry = new ExtendedEntry {
                Keyboard = Keyboard.Default,
                Placeholder = "Country",
                WidthRequest = 80,
                MaxLength = 10
            };
            CountryEntry.Focused += OnControlReceivedFocus;
            CountryEntry.Unfocused += OnEmploymentControlLoseFocus;
            CountryEntry.TextChanged += OnTextChanged;
            CountryEntry.SetBinding(ExtendedEntry.TextProperty, "SelectedPatient.EmpCountry", BindingMode.TwoWay);
            CountryEntry.SetBinding(ExtendedEntry.IsEnabledProperty, "EnableEmploymentInfo", BindingMode.OneWay);
            CountryEntry.SetBinding(ExtendedEntry.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);

            // The answer frame lists the statement, both street lines, city, state and zip, in
            // that top-to-bottom order.
            EmpAddressStack.Children.Add(new Common.Helpers.RightFrame() {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout {
                    Children = { EmpAddressStatement, StreetEntry, StreetEntry2, CityEntry, StateEntry, ZipCodeEntry }
                },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            });

            View.Children.Add(EmpAddressStack);

            // The button takes its colors from the shared helper palette, not from the question
            // and answer color settings.
            Button ContinueButton = new Button() {
                Text = "Continue to next section",
                BorderWidth = 1,

                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor(),
                WidthRequest = 250
            };
            // Moving on to the next section is handled entirely by OnContinueClicked; this method
            // only wires the event.
            ContinueButton.Clicked += OnContinueClicked;
            View.Children.Add(new Frame() {
                HorizontalOptions = LayoutOptions.Center,
                Padding = 20,
                Content = ContinueButton,
                HasShadow = false,

                BackgroundColor = Helpers.Color.PatientIntakeBackground.ToFormsColor()
            });

            // The caller places the returned layout; nothing here is kept in a field.
            return View;
        }
        /// <summary>
        /// Runs when an employment entry loses focus. Setting BackgroundColor directly would
        /// replace a one-way binding, so re-applying the binding first makes the color follow
        /// EmploymentInfoBackground again. The text is then passed, with the entry's placeholder,
        /// to PerformCapitalization. The result is written back through the two-way binding to the
        /// matching SelectedPatient property, and assigning it also raises TextChanged. The cast
        /// assumes every sender is an ExtendedEntry, which holds for all the controls wired to this
        /// handler in this file.
        /// </summary>
        private void OnEmploymentControlLoseFocus(object sender, EventArgs e) {
            ((ExtendedEntry)sender).SetBinding(ExtendedEntry.BackgroundColorProperty, "EmploymentInfoBackground", BindingMode.OneWay);
            ((ExtendedEntry)sender).Text = PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
        }
    }
}
