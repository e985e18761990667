/*
 * Builds the medical-history section from the view model's selected template. It produces an
 * introduction frame, then one horizontal row per question block, with the question on the left
 * and its answer controls on the right, then a Continue button. The result goes into the shared
 * spMedHistoryInformation stack only once, guarded by medHistoryLoaded. Each answer control is
 * bound two-way to its answer block through Answer, BoolAnswer or IntAnswer. Its focus events feed
 * currentControl, which DismissKeyboard and OnContinueClicked later unfocus.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.ViewModels;
using Common.Controls;
using System;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.Pages
{
    public partial class NewPatientIntakePage : BaseContentPage
    {
        /// <summary>
        /// Called from the MedHistoryTemplateLoaded message handler, which then places the returned
        /// stack in vwMedHistoryView.
        /// </summary>
        private StackLayout BuildMedHistoryInformation() 
        {
            PatientIntakeViewModel patientVM = ViewModel as PatientIntakeViewModel;

            // Returns the stack unchanged when no template is selected yet or the stack was
            // already built, so a repeated load message cannot append a second copy of every
            // question.
            if (patientVM.SelectedMedHistoryTemplate == null || medHistoryLoaded == true)
            {
                return spMedHistoryInformation;
            }
            else
            {
                // Set before any child is added, so from here on every later call takes the early
                // return above.
                medHistoryLoaded = true;
            }

            // The introduction frame uses the same question styling fields as each question header
            // below.
            Frame headerFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label
                {
                    Text = patientVM.SelectedMedHistoryTemplate.Introduction,
                    Font = Font.SystemFontOfSize(QuestionFontSize),
                    TextColor = QuestionFontColor.ToFormsColor()
                },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                CornerRadius = 20,
                BorderColor = Color.Black
            };
            spMedHistoryInformation.Children.Add(headerFrame);

            // Rows appear in the order of the template's Questions collection.
            foreach (MedHistoryQuestionBlock block in patientVM.SelectedMedHistoryTemplate.Questions)
            {
                StackLayout letterFrame = BuildQuestionBlock(block);
                spMedHistoryInformation.Children.Add(letterFrame);
            }

            Button contButton = new Button()
            {
                Text = "Continue to next section",
                BorderWidth = 1,
                BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
                TextColor = Helpers.Color.ButtonDarkText.ToFormsColor(),
                WidthRequest = 250
            };
            // OnContinueClicked moves from MedHistory on to Forms, check-marking this section if
            // it validates.
            contButton.Clicked += OnContinueClicked;

            Frame buttonFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = 20,
                Content = contButton,
                HasShadow = false,
                BackgroundColor = Helpers.Color.PatientIntakeBackground.ToFormsColor()
            };

            // The button frame is added last, so Continue always sits below every question row.
            spMedHistoryInformation.Children.Add(buttonFrame);

            return spMedHistoryInformation;
        }

        /// <summary>
        /// Returns one row for a question block: a 300-wide question frame, then a frame holding
        /// label and control pairs for each answer. An answer whose field type matches none of the
        /// four branches adds nothing, not even its label.
        /// </summary>
        private StackLayout BuildQuestionBlock(MedHistoryQuestionBlock questionBlock)
        {
            StackLayout outerQuestionFrame = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10
            };

            Frame headerFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label
                {
                    Text = questionBlock.Question,
                    Font = Font.SystemFontOfSize(QuestionFontSize),
                    TextColor = QuestionFontColor.ToFormsColor()
                },
                Padding = QuestionPadding,
                HasShadow = true,
                CornerRadius = 20,
                BorderColor = Color.Black,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                WidthRequest = 300
            };
            outerQuestionFrame.Children.Add(headerFrame);

            StackLayout innerQuestionStack = new StackLayout { };

            foreach (MedHistoryAnswerBlock ansBlock in questionBlock.Answers)
            {
                Label lblAnswer = new Label
                {
                    Text = ansBlock.Label,
                    Font = Font.SystemFontOfSize(AnswerFontSize),
                    TextColor = AnswerFontColor.ToFormsColor()
                };
                // Text answers split on MaxLength. Up to 50 gets a 250-wide entry, and 51 or more
                // gets a 450-wide one; for example MaxLength 50 lands here and 51 in the next
                // branch.
                if (ansBlock.FieldType == MedHistoryFieldTypeEnum.TextAnswer && ansBlock.MaxLength < 51)
                {
                    
                    ExtendedEntry entry = new ExtendedEntry
                    {
                        BindingContext = ansBlock,
                        Keyboard = Keyboard.Default,
                        Placeholder = "Please enter",
                        WidthRequest = 250,
                        MaxLength = ansBlock.MaxLength
                    };
                    // Focus records the entry as currentControl, losing focus runs
                    // OnMedHistoryTextControlLoseFocus, and TextChanged trims anything past
                    // MaxLength.
                    entry.Focused += OnControlReceivedFocus;
                    entry.Unfocused += OnMedHistoryTextControlLoseFocus;
                    entry.TextChanged += OnTextChanged;
                    // The two-way binding writes typed text straight into the answer block's
                    // Answer property.
                    entry.SetBinding(Entry.TextProperty, new Binding("Answer", BindingMode.TwoWay));
                    innerQuestionStack.Children.Add(lblAnswer);
                    innerQuestionStack.Children.Add(entry);
                }
                else if (ansBlock.FieldType == MedHistoryFieldTypeEnum.TextAnswer && ansBlock.MaxLength > 50)
                {
                    ExtendedEntry entry = new ExtendedEntry
                    {
                        BindingContext = ansBlock,
                        Keyboard = Keyboard.Default,
                        Placeholder = "Please enter",
                        WidthRequest = 450,
                        MaxLength = ansBlock.MaxLength
                    };
                    entry.Focused += OnControlReceivedFocus;
                    entry.Unfocused += OnMedHistoryTextControlLoseFocus;
                    entry.TextChanged += OnTextChanged;
                    entry.SetBinding(Entry.TextProperty, new Binding("Answer", BindingMode.TwoWay));
                    innerQuestionStack.Children.Add(lblAnswer);
                    innerQuestionStack.Children.Add(entry);
                }
                else if (ansBlock.FieldType == MedHistoryFieldTypeEnum.Toggle)
                {
                    // Toggle answers bind to BoolAnswer and use the general OnControlLoseFocus,
                    // which leaves a switch unchanged.
                    Switch toggleSwitch = new Switch
                    {
                        BindingContext = ansBlock
                    };
                    toggleSwitch.SetBinding(Switch.IsToggledProperty, new Binding("BoolAnswer", BindingMode.TwoWay));
                    toggleSwitch.Focused += OnControlReceivedFocus;
                    toggleSwitch.Unfocused += OnControlLoseFocus;
                    StackLayout switchStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };
                    // Labels longer than 42 characters get a 45-unit height request; for example a
                    // 50-character label gets it and a 42-character one does not.
                    if (ansBlock.Label.Length > 42)
                    {
                        lblAnswer.HeightRequest = 45;
                    }
                    lblAnswer.WidthRequest = 400;
                    lblAnswer.VerticalOptions = LayoutOptions.Center;
                    toggleSwitch.VerticalOptions = LayoutOptions.Center;
                    switchStack.Children.Add(lblAnswer);
                    switchStack.Children.Add(toggleSwitch);
                    innerQuestionStack.Children.Add(switchStack);
                }
                else if (ansBlock.FieldType == MedHistoryFieldTypeEnum.Picker)
                {
                    Picker picker = new Picker
                    {
                        BindingContext = ansBlock,
                        WidthRequest = 250,
                    };
                    // SelectedIndex is bound to IntAnswer, so IntAnswer holds a position in
                    // ValueList rather than a value. The items below are added in ValueList order,
                    // which keeps those positions aligned.
                    picker.SetBinding(Picker.SelectedIndexProperty, new Binding("IntAnswer", BindingMode.TwoWay));
                    picker.Focused += OnControlReceivedFocus;
                    picker.Unfocused += OnControlLoseFocus;
                    
                    foreach (MedHistoryPickerValue pickValue in ansBlock.ValueList)
                    {
                        picker.Items.Add(pickValue.PickerValue);
                    }

                    innerQuestionStack.Children.Add(lblAnswer);
                    innerQuestionStack.Children.Add(picker);
                }
            }

            // Add content to the answers Block. It may our NOT be a text area.
            Frame ansFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = innerQuestionStack,
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = false,
                CornerRadius = 20,
                BorderColor = Color.Black
            };

            outerQuestionFrame.Children.Add(ansFrame);

            return outerQuestionFrame;
        }

        /// <summary>
        /// Handles only ExtendedEntry senders. It sets a white background and, when auto-capitalize
        /// is on, uppercases all non-blank text. Unlike PerformCapitalization, it leaves the text
        /// as typed when the setting is off and ignores the placeholder.
        /// </summary>
        private void OnMedHistoryTextControlLoseFocus(object sender, System.EventArgs e)
        {
            if (sender is ExtendedEntry)
            {
                (sender as ExtendedEntry).BackgroundColor = Color.White;
                if (this.autoCapitalizeSetting == true)
                {
                    // Blank or whitespace-only text is left as typed rather than being replaced by
                    // an empty string.
                    if (string.IsNullOrEmpty((sender as ExtendedEntry).Text) || string.IsNullOrWhiteSpace((sender as ExtendedEntry).Text))
                    {
                        return;
                    }
                    else
                    {
                        (sender as ExtendedEntry).Text = (sender as ExtendedEntry).Text.ToUpper();
                    }
                }
            }
        }
    }
}
