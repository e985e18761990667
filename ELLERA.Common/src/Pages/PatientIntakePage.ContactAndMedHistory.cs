/*
 * Builds parts of a patient intake form as Xamarin.Forms layouts: a fixed emergency contact
 * section, and a medical history section generated from the view model's selected template. It
 * also handles focus loss on the three sets of insurance controls. Each question is shown as a
 * LeftFrame holding the question label, followed by a RightFrame holding the answer controls.
 * Those controls bind two-way either to the page's view model or to individual answer blocks.
 * BuildMedHistoryInformation fills the shared spMedHistoryInformation layout only once, guarded by
 * medHistoryLoaded, and hands each template question to BuildQuestionBlock. Both section builders
 * end with a continue button wired to OnContinueClicked.
 */
namespace ELLERA.Common.Pages
{
    using System;
    using ELLERA.Common.Helpers;
    using ELLERA.Common.ViewModels;
    using ELLERA.Common.Models;
    using global::Common.Controls;
    using Xamarin.Essentials;
    using Xamarin.Forms;    
    
    partial class PatientIntakePage : BaseContentPage
    {
        /// <summary>
        /// When a primary insurance control loses focus, its BackgroundColor is rebound one-way to
        /// the view model's PrimaryInsuranceBackground. A new SetBinding on the same property
        /// replaces any earlier binding or set value. For an ExtendedEntry, the text is also
        /// rewritten through PerformCapitalization, with the entry's placeholder as the second
        /// argument. A sender that is neither an ExtendedEntry nor a BindablePicker is left
        /// untouched.
        /// </summary>
        private void OnPrimaryInsControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry)
            {
                ((ExtendedEntry)sender).SetBinding(VisualElement.BackgroundColorProperty, new Binding("PrimaryInsuranceBackground", BindingMode.OneWay));
                ((ExtendedEntry)sender).Text = PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
            }
            else if (sender is BindablePicker)
            {
                ((BindablePicker)sender).SetBinding(VisualElement.BackgroundColorProperty, new Binding("PrimaryInsuranceBackground", BindingMode.OneWay));
            }
        }

        /// <summary>
        /// Same steps as the primary handler, but bound to SecondaryInsuranceBackground. Keep the
        /// three insurance handlers in step when changing one.
        /// </summary>
        private void OnSecondaryInsControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry)
            {
                ((ExtendedEntry)sender).SetBinding(VisualElement.BackgroundColorProperty, new Binding("SecondaryInsuranceBackground", BindingMode.OneWay));
                ((ExtendedEntry)sender).Text = PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
            }
            else if (sender is BindablePicker)
            {
                ((BindablePicker)sender).SetBinding(VisualElement.BackgroundColorProperty, new Binding("SecondaryInsuranceBackground", BindingMode.OneWay));
            }
        }

        /// <summary>
        /// Same steps again for the tertiary controls, bound to TertiaryInsuranceBackground.
        /// </summary>
        private void OnTertiaryInsControlLoseFocus(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry)
            {
                ((ExtendedEntry)sender).SetBinding(VisualElement.BackgroundColorProperty, new Binding("TertiaryInsuranceBackground", BindingMode.OneWay));
                ((ExtendedEntry)sender).Text = PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
            }
            else if (sender is BindablePicker)
            {
                ((BindablePicker)sender).SetBinding(VisualElement.BackgroundColorProperty, new Binding("TertiaryInsuranceBackground", BindingMode.OneWay));
            }
        }

        

        /// <summary>
        /// Returns a fresh layout on every call, so nothing is cached here, unlike the med history
        /// section. Its entries set no BindingContext of their own and inherit the page's, so the
        /// SelectedPatient paths resolve against the page view model.
        /// </summary>
        private StackLayout BuildEmergencyContactInformation()
        {
            // The stack layout that will contain the question and answer fields
            var questionGroup = new StackLayout();

            // The intro frame has no WidthRequest, so it sizes to its text; the question frame
            // below is fixed at 300.
            LeftFrame descriptionFrame = new LeftFrame();
            descriptionFrame.HorizontalOptions = LayoutOptions.Start;
            descriptionFrame.Content = new Label() { Text = "I will now ask you some questions about your emergency contact.", Font = Xamarin.Forms.Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() };
            descriptionFrame.Padding = QuestionPadding;
            descriptionFrame.BackgroundColor = QuestionBackgroundColor.ToFormsColor();
            descriptionFrame.HasShadow = true;
            descriptionFrame.OutlineColor = Xamarin.Forms.Color.Black;
            questionGroup.Children.Add(descriptionFrame);
                        
            // Emergency name and phone fields
            var frontQuestionBlock = new StackLayout() { Orientation = StackOrientation.Vertical };
            frontQuestionBlock.Padding = 10;
            LeftFrame personalInfoLabelFrame = new LeftFrame();
            personalInfoLabelFrame.HorizontalOptions = LayoutOptions.Start;
            personalInfoLabelFrame.Content = new Label() { Text = "Who should we contact in case of an emergency?", Font = Xamarin.Forms.Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() };
            personalInfoLabelFrame.Padding = QuestionPadding;
            personalInfoLabelFrame.HasShadow = true;
            personalInfoLabelFrame.OutlineColor = Xamarin.Forms.Color.Black;
            personalInfoLabelFrame.BackgroundColor = QuestionBackgroundColor.ToFormsColor();
            personalInfoLabelFrame.WidthRequest = 300;
            frontQuestionBlock.Children.Add(personalInfoLabelFrame);
            
            // Emergency contact name
            var emergencyConNameLabel = new Label
            {
                Text = "Name",
                Font = Xamarin.Forms.Font.SystemFontOfSize(AnswerFontSize),
                TextColor = AnswerFontColor.ToFormsColor()
            };
            // MaxLength caps the name at 40 characters at input time, and the two-way binding
            // pushes each edit into SelectedPatient.ContactName.
            var emergencyConNameEntry = new ExtendedEntry
            {
                Keyboard = Keyboard.Default,
                Placeholder = "Name",
                WidthRequest = 250,
                MaxLength = 40,
            };
            // These are the generic focus handlers, not the insurance ones, so no insurance
            // background binding is applied to these fields.
            emergencyConNameEntry.Focused += OnControlReceivedFocus;
            emergencyConNameEntry.Unfocused += OnControlLoseFocus;
            emergencyConNameEntry.TextChanged += OnTextChanged;
            emergencyConNameEntry.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.ContactName", BindingMode.TwoWay));

            // Emergency contact phone
            var emergencyConPhoneLabel = new Label
            {
                Text = "Phone",
                Font = Xamarin.Forms.Font.SystemFontOfSize(AnswerFontSize),
                TextColor = AnswerFontColor.ToFormsColor()
            };
            // The placeholder "(xxx)xxx-xxxx" is 13 characters long, which matches the
            // non-orthopedic MaxLength below.
            var emergencyConPhoneEntry = new ExtendedEntry
            {
                Keyboard = Keyboard.Telephone,
                Placeholder = "(xxx)xxx-xxxx",
                WidthRequest = 250,
            };
            // The orthopedic system allows 14 characters, one more than the 13-character
            // placeholder pattern; every other system value allows exactly 13.
            if (Sys == SystemEnum.Orthopedic)
            {
                emergencyConPhoneEntry.MaxLength = 14;
            } else
            {
                emergencyConPhoneEntry.MaxLength = 13;
            }
            emergencyConPhoneEntry.Focused += OnControlReceivedFocus;
            emergencyConPhoneEntry.Unfocused += OnControlLoseFocus;
            emergencyConPhoneEntry.TextChanged += OnTextChanged;
            emergencyConPhoneEntry.SetBinding(Entry.TextProperty, new Binding("SelectedPatient.ContactPhone", BindingMode.TwoWay));

            // End alignment puts the answers on the right, against the Start-aligned question
            // frame, giving the question-left, answer-right pattern used throughout the form.
            RightFrame personalInfoFrame = new RightFrame();
            personalInfoFrame.HorizontalOptions = LayoutOptions.End;
            // Labels and entries alternate in a vertical stack, so each label sits directly above
            // its field.
            personalInfoFrame.Content = new StackLayout()
            {
                Children =
                {
                    emergencyConNameLabel,
                    emergencyConNameEntry,
                    emergencyConPhoneLabel,
                    emergencyConPhoneEntry,
                }
            };
            personalInfoFrame.Padding = AnswerPadding;
            personalInfoFrame.BackgroundColor = AnswerBackgroundColor.ToFormsColor();
            personalInfoFrame.HasShadow = true;
            personalInfoFrame.OutlineColor = Xamarin.Forms.Color.Black;
            frontQuestionBlock.Children.Add(personalInfoFrame);

            questionGroup.Children.Add(frontQuestionBlock);
                        
            // This continue button is built identically at the end of the med history section;
            // change both together so the sections stay consistent.
            Button sectionButton = new Button() { Text = "Continue to next section", BorderWidth = 1, TextColor = Helpers.Color.ButtonDarkText.ToFormsColor() };
            sectionButton.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            sectionButton.WidthRequest = 250;
            sectionButton.Clicked += OnContinueClicked;

            // The frame has no shadow and uses the intake background colour, so only the button
            // itself stands out.
            var sectionButtonFrame = new Frame();
            sectionButtonFrame.HorizontalOptions = LayoutOptions.Center;
            sectionButtonFrame.Padding = 20;
            sectionButtonFrame.Content = sectionButton;
            sectionButtonFrame.HasShadow = false;
            sectionButtonFrame.BackgroundColor = Helpers.Color.PatientIntakeBackground.ToFormsColor();

            questionGroup.Children.Add(sectionButtonFrame);

            return questionGroup;
        }

        /// <summary>
        /// Builds the med history section into the shared spMedHistoryInformation layout and
        /// returns that same instance every time.
        /// </summary>
        private StackLayout BuildMedHistoryInformation()
        {
            // The 'as' cast yields null if ViewModel is not a PatientIntakeViewModel, and the next
            // line would then throw; the page's view model must be of that type.
            var TemplateViewModel = ViewModel as PatientIntakeViewModel;
            // With no template selected, the layout is returned as it stands and the flag stays
            // false, so a later call after a template is chosen still builds. Once built, repeated
            // calls return without adding duplicate children.
            if (TemplateViewModel.SelectedMedHistoryTemplate == null || medHistoryLoaded)
            {
                return spMedHistoryInformation;
            }

            // The flag is set before any children are added, so if building throws partway, later
            // calls will not retry and the partial content remains.
            medHistoryLoaded = true;
                        
            LeftFrame descriptionFrame = new LeftFrame();
            descriptionFrame.HorizontalOptions = LayoutOptions.Start;
            descriptionFrame.Content = new Label() { Text = TemplateViewModel.SelectedMedHistoryTemplate.Introduction, Font = Xamarin.Forms.Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() };
            descriptionFrame.Padding = QuestionPadding;
            descriptionFrame.BackgroundColor = QuestionBackgroundColor.ToFormsColor();
            descriptionFrame.HasShadow = true;
            descriptionFrame.OutlineColor = Xamarin.Forms.Color.Black;
            spMedHistoryInformation.Children.Add(descriptionFrame);

            // One block is added per template question, in the template's order, between the intro
            // frame and the continue button.
            foreach (MedHistoryQuestionBlock questionBlock in TemplateViewModel.SelectedMedHistoryTemplate.Questions)
            {
                StackLayout blockGroup = BuildQuestionBlock(questionBlock);
                spMedHistoryInformation.Children.Add(blockGroup);
            }

            // Button to continue to next page
            Button sectionButton = new Button() { Text = "Continue to next section", BorderWidth = 1, TextColor = Helpers.Color.ButtonDarkText.ToFormsColor() };
            sectionButton.BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
            sectionButton.WidthRequest = 250;
            sectionButton.Clicked += OnContinueClicked;

            var sectionButtonFrame = new Frame();
            sectionButtonFrame.HorizontalOptions = LayoutOptions.Center;
            sectionButtonFrame.Padding = 20;
            sectionButtonFrame.Content = sectionButton;
            sectionButtonFrame.HasShadow = false;
            sectionButtonFrame.BackgroundColor = Helpers.Color.PatientIntakeBackground.ToFormsColor();

            spMedHistoryInformation.Children.Add(sectionButtonFrame);

            return spMedHistoryInformation;
        }

        /// <summary>
        /// Builds one question: a fixed-width question frame followed by an answer frame. For each
        /// answer, the control is chosen by FieldType, and for text answers also by MaxLength.
        /// </summary>
        private StackLayout BuildQuestionBlock(MedHistoryQuestionBlock questionBlock)
        {
            // The stack layout that will contain the question and answer fields
            var blockGroup = new StackLayout() { Orientation = StackOrientation.Vertical };
            blockGroup.Padding = 10;

            // Question frame and label
            LeftFrame questionFrame = new LeftFrame();
            questionFrame.HorizontalOptions = LayoutOptions.Start;
            questionFrame.Content = new Label() { Text = questionBlock.Question, Font = Xamarin.Forms.Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() };
            questionFrame.Padding = QuestionPadding;
            questionFrame.HasShadow = true;
            questionFrame.OutlineColor = Xamarin.Forms.Color.Black;
            questionFrame.BackgroundColor = QuestionBackgroundColor.ToFormsColor();
            questionFrame.WidthRequest = 300;
            blockGroup.Children.Add(questionFrame);
                        
            // Contains the answer label and answer fields
            var questionAnswerGroup = new StackLayout();

            // Right frame has the answer label and answer field(s)
            RightFrame answerFrame = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = questionAnswerGroup,
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };
                        
            // The answer frame was created before this loop with questionAnswerGroup as its
            // content, so controls added here appear inside it. An answer whose FieldType matches
            // none of the branches adds neither a label nor a control.
            foreach (MedHistoryAnswerBlock answerBlock in questionBlock.Answers)
            {
                // Answer label and fields
                var answerLabel = new Label
                {
                    Text = answerBlock.Label,
                    Font = Xamarin.Forms.Font.SystemFontOfSize(AnswerFontSize),
                    TextColor = AnswerFontColor.ToFormsColor()
                };

                // Text answer
                if (answerBlock.FieldType == MedHistoryFieldTypeEnum.Text && answerBlock.MaxLength < 51)
                {
                    // BindingContext is the answer block itself, so "Answer" binds to that block
                    // rather than to the page view model. For example, a text answer with
                    // MaxLength 50 gets this 250-wide entry.
                    var answerEntry = new ExtendedEntry
                    {
                        BindingContext = answerBlock,
                        Keyboard = Keyboard.Default,
                        Placeholder = "Please enter",
                        WidthRequest = 250,
                        MaxLength = answerBlock.MaxLength,
                    };
                    answerEntry.Focused += OnControlReceivedFocus;
                    // Text answers use their own unfocus handler, while the switch and picker
                    // below use the generic OnControlLoseFocus.
                    answerEntry.Unfocused += OnMedHistoryTextControlLoseFocus;
                    answerEntry.TextChanged += OnTextChanged;
                    answerEntry.SetBinding(Entry.TextProperty, new Binding("Answer", BindingMode.TwoWay));
                    questionAnswerGroup.Children.Add(answerLabel);
                    questionAnswerGroup.Children.Add(answerEntry);
                }
                else if (answerBlock.FieldType == MedHistoryFieldTypeEnum.Text && answerBlock.MaxLength > 50)
                {
                    // Text answers with MaxLength 51 or more get a 450-wide entry; for example, 51
                    // lands here and 50 does not. The two conditions, below 51 and above 50,
                    // together cover every MaxLength value.
                    var answerEditor = new ExtendedEntry
                    {
                        BindingContext = answerBlock,
                        Keyboard = Keyboard.Default,
                        Placeholder = "Please enter",
                        WidthRequest = 450,
                        MaxLength = answerBlock.MaxLength,
                    };
                    answerEditor.Focused += OnControlReceivedFocus;
                    answerEditor.Unfocused += OnMedHistoryTextControlLoseFocus;
                    answerEditor.TextChanged += OnTextChanged;
                    answerEditor.SetBinding(Entry.TextProperty, new Binding("Answer", BindingMode.TwoWay));
                    questionAnswerGroup.Children.Add(answerLabel);
                    questionAnswerGroup.Children.Add(answerEditor);
                }
                else if (answerBlock.FieldType == MedHistoryFieldTypeEnum.Bool)
                {
                    // The switch binds BoolAnswer on its own answer block, so toggling it updates
                    // that block directly.
                    var answerSwitch = new Switch
                    {
                        BindingContext = answerBlock
                    };
                    answerSwitch.SetBinding(Switch.IsToggledProperty, new Binding("BoolAnswer", BindingMode.TwoWay));
                    answerSwitch.Focused += OnControlReceivedFocus;
                    answerSwitch.Unfocused += OnControlLoseFocus;
                    // The label goes inside this horizontal group, beside the switch, instead of
                    // being added above the control as in the other branches.
                    var switchGroup = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal
                    };
                    
                    // The long labels get cut off by switch. Current solution increases height & width of the labels containing them
                    if (answerBlock.Label.Length > 42)
                    {
                        // A label of 43 or more characters gets height 45 so it can wrap to a
                        // second line; a 42-character label keeps its default height.
                        answerLabel.HeightRequest = 45;
                    }                    

                    // A fixed 400 width lets the label wrap at the same point for every answer.
                    answerLabel.WidthRequest = 400;
                    answerLabel.VerticalOptions = LayoutOptions.Center;
                    answerSwitch.VerticalOptions = LayoutOptions.Center;
                    
                    switchGroup.Children.Add(answerLabel);
                    switchGroup.Children.Add(answerSwitch);

                    questionAnswerGroup.Children.Add(switchGroup);
                }
                else if (answerBlock.FieldType == MedHistoryFieldTypeEnum.Picker)
                {
                    // A plain Picker is used here, not a BindablePicker, so the insurance-style
                    // picker handling does not apply to it.
                    var answerPicker = new Picker
                    {
                        BindingContext = answerBlock,
                        WidthRequest = 250
                    };
                    // IntAnswer holds a position in the Items list, not the picker's text.
                    answerPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("IntAnswer", BindingMode.TwoWay));
                                        
                    answerPicker.Focused += OnControlReceivedFocus;
                    answerPicker.Unfocused += OnControlLoseFocus;

                    // Items are appended in ValueList order, so IntAnswer i corresponds to
                    // ValueList[i].PickerValue; reordering ValueList changes what a stored index
                    // means.
                    foreach (MedHistoryPickerValue pickerValue in answerBlock.ValueList)
                    {
                        answerPicker.Items.Add(pickerValue.PickerValue);
                    }
                    questionAnswerGroup.Children.Add(answerLabel);
                    questionAnswerGroup.Children.Add(answerPicker);
                }
            }

            // Adding the answer frame after the question frame places the answers below the
            // question within the block.
            blockGroup.Children.Add(answerFrame);
                        
            return blockGroup;
        }


    }
}
