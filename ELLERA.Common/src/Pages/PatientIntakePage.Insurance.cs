/*
 * Builds the insurance part of the patient intake form as one vertical stack of
 * question-and-answer rows, covering up to three plans in the order primary, secondary, tertiary.
 * Each row pairs a LeftFrame holding the question with a RightFrame holding the answer controls.
 * Every input is bound by property path to the BindingContext the stack inherits, so typed values
 * land in SelectedPatient's Ins1, Ins2 and Ins3 fields without this code reading them back. Yes/no
 * switches gate the rest: each plan's provider and relationship inputs follow that plan's switch,
 * its holder name and address follow a separate NameEnabled property, and each later switch is
 * enabled only by the one before it. Focus, text and continue events go to handlers defined
 * elsewhere in the partial class, and the finished stack is returned for the caller to place.
 */
using Xamarin.Forms;
using ELLERA.Common.Models;
using ELLERA.Common.Helpers;

namespace ELLERA.Common.Pages
{
    internal partial class PatientIntakePage : BaseContentPage
    {
        /// <summary>
        /// Builds a new tree of controls on every call and attaches handlers to each control in it,
        /// with nothing cached. Calling it twice therefore gives two separate trees bound to the
        /// same context properties, each firing the same handlers. The returned StackLayout keeps
        /// the default vertical orientation, so rows appear top to bottom in exactly the order they
        /// are added to insStack below.
        /// </summary>
        private Xamarin.Forms.StackLayout BuildInsuranceInformation()
        {
            // Insurance Information
            Xamarin.Forms.StackLayout insStack = new Xamarin.Forms.StackLayout();

            // Opening prompt with no answer control. It sets no WidthRequest, unlike most question
            // frames further down, so its width follows the length of the label text rather than
            // the fixed 300 used by the other rows.
            LeftFrame lnClearAllQ = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "I will now ask you some questions about your health insurance.", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            insStack.Children.Add(lnClearAllQ);

            // Every question row uses this pattern: a horizontal StackLayout with the question
            // frame added first, aligned to the start edge, and the answer frame added second,
            // aligned to the end edge. A padding of 10 applies on all four sides of each row,
            // spacing rows apart inside insStack.
            StackLayout prInsStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding=10,IsVisible=true };

            // Question row 2
            string prInsMessage = string.Empty;
            // The wording depends on platform because the switch looks different on each: iOS
            // users are told green means yes, everyone else that ON means yes. Device.OS is read
            // once while building, so the text stays fixed for the life of these controls.
            if (Device.OS == TargetPlatform.iOS)
                prInsMessage = "Do you have a health insurance plan?  Tap the switch to answer.  Green means yes.";
            else
                prInsMessage = "Do you have a health insurance plan?  Tap the switch to answer.  ON means yes.";
            // A WidthRequest of 300 on the question frames keeps them roughly the same width from
            // row to row so the answer frames line up. It is a request only, and the layout may
            // still give the frame a different size.
            LeftFrame lnPrInsQ = new LeftFrame {HorizontalOptions = LayoutOptions.Start, Content = new Label { Text = prInsMessage, Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true,OutlineColor=Xamarin.Forms.Color.Black, WidthRequest = 300};

            // add controls to page
            prInsStack.Children.Add(lnPrInsQ);

            // Answer row 2
            Label lbPrInsA = new Label { Text = "Do I have a health insurance plan?  ", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Yes/no answer for the primary plan. It has no IsEnabled binding, so it can always be
            // toggled, and it is the root of the enable chain: the primary provider and
            // relationship inputs and the secondary switch all bind IsEnabled to the same
            // PrimaryInsurance property this switch writes.
            Xamarin.Forms.Switch swPrInsA = new Xamarin.Forms.Switch();
            // TwoWay means a tap writes PrimaryInsurance on the binding context and a change made
            // to that property moves the switch. A path the context does not have does not throw
            // in Xamarin.Forms; the switch simply stays unbound.
            swPrInsA.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "PrimaryInsurance", BindingMode.TwoWay);
            // Switches report blur to the general OnControlLoseFocus, while each plan's text and
            // picker inputs report to a handler for that plan. Moving a control from one group to
            // the other means changing this pairing as well.
            swPrInsA.Focused += OnControlReceivedFocus;
            swPrInsA.Unfocused += OnControlLoseFocus;
            // Answer frame with the label above the switch in a vertical StackLayout, aligned to
            // the row's end so answers sit on the opposite side from questions.
            RightFrame rnPrInsA = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbPrInsA, swPrInsA } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black

            };

            // add controls to page
            prInsStack.Children.Add(rnPrInsA);

            // add controls to page
            insStack.Children.Add(prInsStack);

            // Provider name row for the primary plan, gated by the primary switch.
            StackLayout priStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding=10 };

            // Question Primary Insurance ID
            LeftFrame lnPrInsID = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "Who is your primary insurance provider?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            };

            // add controls to page
            priStack.Children.Add(lnPrInsID);

            // Answer Primary Insurance ID
            Label lbPrInsID = new Label { Text = "My primary insurance provider is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Provider name entry limited to 45 characters through ExtendedEntry's MaxLength on
            // every system; the placeholder shows while the bound Ins1Name is empty.
            global::Common.Controls.ExtendedEntry enPrInsID = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Please enter", WidthRequest = 250, MaxLength = 45 };
            // All inputs in this section share OnControlReceivedFocus on focus, so one handler
            // gets the event for switches, entries and pickers alike, with the sender argument
            // identifying which control it came from.
            enPrInsID.Focused += OnControlReceivedFocus;

            // Blur of any primary-plan text or picker input goes to OnPrimaryInsControlLoseFocus,
            // so this one handler fires for the provider, relationship, holder name and address
            // inputs of the primary plan.
            enPrInsID.Unfocused += OnPrimaryInsControlLoseFocus;
            // OnTextChanged is attached to every entry in the section but never to the pickers or
            // switches, so it sees typed text only.
            enPrInsID.TextChanged += OnTextChanged;
            // Dotted path: the binding walks SelectedPatient and then Ins1Name, so the context has
            // to expose a SelectedPatient object. While SelectedPatient is null the entry shows
            // nothing and what the user types has no source object to be written to.
            enPrInsID.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1Name", BindingMode.TwoWay);
            // OneWay, so the enabled state only follows PrimaryInsurance and never writes back.
            // Turning the primary switch off disables this entry; nothing in this method clears
            // its text.
            enPrInsID.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsurance", BindingMode.OneWay);
            // The background also comes from the context, so the disabled look is whatever
            // PrimaryInsuranceBackground supplies, not the entry's own styling.
            enPrInsID.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceBackground", BindingMode.OneWay);


            // The label sits directly above the entry inside the answer frame.
            RightFrame rnPrInsID = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbPrInsID, enPrInsID } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black

            };

            // add controls to page
            priStack.Children.Add(rnPrInsID);

            // add controls to page
            insStack.Children.Add(priStack);
            // Relationship row for the primary plan: the patient's relationship to the policy
            // holder.
            StackLayout rltStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding=10 };

            // Question Primary Insurance Relationship
            LeftFrame lnPrInsRlt = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is your relationship to the Primary Policy Holder?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            };

            // add controls to page
            rltStack.Children.Add(lnPrInsRlt);

            // Answer Primary Insurance Relationship
            Label lbPrInsRlt = new Label { Text = "My relationship to the Primary Policy Holder is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Uses BindablePicker so both the item list and the selection can be bound. Title
            // shows as the prompt until an item is chosen, and CenterAndExpand lets the picker
            // take spare vertical room in the answer stack and center itself in it.
            BindablePicker enPrInsRlt = new BindablePicker { Title = "Please select", VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 250 };
            enPrInsRlt.Focused += OnControlReceivedFocus;
            // The picker's blur shares the primary-plan handler with the entries of this plan.
            enPrInsRlt.Unfocused += OnPrimaryInsControlLoseFocus;
            // TwoWay selection: choosing an item writes SelectedPrimaryRelationship, and setting
            // that property from the context selects the matching item in the list.
            enPrInsRlt.SetBinding(BindablePicker.SelectedItemProperty, "SelectedPrimaryRelationship", BindingMode.TwoWay);
            // All three relationship pickers bind to the same RelationshipList, so changing that
            // collection changes the choices for every plan at once.
            enPrInsRlt.SetBinding(BindablePicker.ItemsSourceProperty, "RelationshipList", BindingMode.TwoWay);
            // Relationship follows the plan switch, like the provider name, and not the
            // NameEnabled property used by the holder name and address inputs.
            enPrInsRlt.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsurance", BindingMode.OneWay);
            enPrInsRlt.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceBackground", BindingMode.OneWay);


            RightFrame rnPrInsRlt = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbPrInsRlt, enPrInsRlt } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            rltStack.Children.Add(rnPrInsRlt);

            // add controls to page
            insStack.Children.Add(rltStack);
            // Policy holder name row for the primary plan: three labeled entries for first, middle
            // and last name stacked in one answer frame.
            StackLayout priNameStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding=10 };

            // Question Primary Insurance Full Name
            LeftFrame lnPrInsName = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is the Policy Holder's name?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                WidthRequest = 300
            };

            // add controls to page
            priNameStack.Children.Add(lnPrInsName);

            // Answer Primary Insurance Full Name
            Label lbPrInsFN = new Label { Text = "First Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // The limit depends on the system: when Sys is SystemEnum.ASP the first name accepts
            // up to 20 characters, otherwise 15. For example, a 17-character first name fits under
            // ASP but stops at 15 characters anywhere else.
            global::Common.Controls.ExtendedEntry enPrInsFN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "First Name (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 20 : 15 };
            enPrInsFN.Focused += OnControlReceivedFocus;
            enPrInsFN.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsFN.TextChanged += OnTextChanged;
            enPrInsFN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1FirstName", BindingMode.TwoWay);
            // Name and address inputs bind IsEnabled to PrimaryInsuranceNameEnabled instead of
            // PrimaryInsurance, so the context can lock them separately from the provider and
            // relationship while the plan itself is still switched on.
            enPrInsFN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            // The colour comes from PrimaryInsuranceNameBackground, a property separate from
            // PrimaryInsuranceBackground, matching the separate enable property above.
            enPrInsFN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Primary Insurance Middle Name
            Label lbPrInsMN = new Label { Text = "Middle", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Middle name is marked optional only by its placeholder and accepts 25 characters on
            // every system, more than either the first or last name.
            global::Common.Controls.ExtendedEntry enPrInsMN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Name or Initial", WidthRequest = 250, MaxLength = 25 };
            enPrInsMN.Focused += OnControlReceivedFocus;
            enPrInsMN.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsMN.TextChanged += OnTextChanged;
            enPrInsMN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1MiddleName", BindingMode.TwoWay);
            enPrInsMN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            enPrInsMN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Primary Insuracne Last Name
            Label lbPrInsLN = new Label { Text = "Last Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Last name is capped at 20 on every system, unlike the first name, whose cap depends
            // on Sys.
            global::Common.Controls.ExtendedEntry enPrInsLN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Last Name (required)", WidthRequest = 250, MaxLength = 20 };
            enPrInsLN.Focused += OnControlReceivedFocus;
            enPrInsLN.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsLN.TextChanged += OnTextChanged;
            enPrInsLN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1LastName", BindingMode.TwoWay);
            enPrInsLN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            enPrInsLN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            // Labels and entries alternate in this list, so each label sits directly above the
            // entry it names; the order written here is the on-screen order.
            RightFrame rnPrInsName = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbPrInsFN, enPrInsFN, lbPrInsMN, enPrInsMN, lbPrInsLN, enPrInsLN } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black

            };

            // add controls to page
            priNameStack.Children.Add(rnPrInsName);

            // add controls to page
            insStack.Children.Add(priNameStack);
            // Policy holder address row for the primary plan.
            StackLayout priAddrStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding=10,IsVisible=true  };

            // Question Primary Insurance Full Address
            LeftFrame lnPrInsAddr = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is their address?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            };

            // add controls to page
            priAddrStack.Children.Add(lnPrInsAddr);

            // Answer Primary Insurance Address 1
            Label lbPrInsAddr1 = new Label { Text = "Their address is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Street and city limits depend on Sys: with ASP each street line takes 80 characters
            // and the city 25, otherwise 30 and 20. Only this first street line has a label; the
            // later address entries are told apart by placeholder alone.
            global::Common.Controls.ExtendedEntry enPrInsAddr1 = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Street (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 80 : 30 };
            enPrInsAddr1.Focused += OnControlReceivedFocus;
            enPrInsAddr1.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsAddr1.TextChanged += OnTextChanged;
            enPrInsAddr1.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1Street1", BindingMode.TwoWay);
            enPrInsAddr1.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            enPrInsAddr1.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Primary Insurance Address 2
            global::Common.Controls.ExtendedEntry enPrInsAddr2 = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Street", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 80 : 30 };
            // The second street line is optional according to its placeholder but is otherwise
            // wired exactly like the first.
            enPrInsAddr2.Focused += OnControlReceivedFocus;
            enPrInsAddr2.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsAddr2.TextChanged += OnTextChanged;
            enPrInsAddr2.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1Street2", BindingMode.TwoWay);
            enPrInsAddr2.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            enPrInsAddr2.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Primary Insurance City
            global::Common.Controls.ExtendedEntry enPrInsCity = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "City (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 25 : 20 };
            // The city follows the same enable and background properties as the rest of the
            // holder's address, so the whole address locks and unlocks together.
            enPrInsCity.Focused += OnControlReceivedFocus;
            enPrInsCity.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsCity.TextChanged += OnTextChanged;
            enPrInsCity.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1City", BindingMode.TwoWay);
            enPrInsCity.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            enPrInsCity.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Primary Insurance State
            global::Common.Controls.ExtendedEntry enPrInsState = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "State (xx) (required)", WidthRequest = 250, MaxLength = 2 };
            // The state entry is capped at 2 characters to match the two-letter prompt in its
            // placeholder; with Keyboard.Default nothing limits it to letters.
            enPrInsState.Focused += OnControlReceivedFocus;
            enPrInsState.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsState.TextChanged += OnTextChanged;
            enPrInsState.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1State", BindingMode.TwoWay);
            enPrInsState.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            enPrInsState.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            global::Common.Controls.ExtendedEntry enPrInsZip = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Zip Code (required)", WidthRequest = 200, MaxLength = 10 };
            // Zip accepts 10 characters on the default keyboard, so a form such as 12345-6789 fits
            // exactly. Its width request of 200 is narrower than the other address entries.
            enPrInsZip.Focused += OnControlReceivedFocus;
            enPrInsZip.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsZip.TextChanged += OnTextChanged;
            enPrInsZip.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1ZipCode", BindingMode.TwoWay);
            enPrInsZip.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            enPrInsZip.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            // The country entry is created, wired and bound on every system, but only the
            // Registration check below places it on screen; for any other Sys it stays outside the
            // visual tree.
            global::Common.Controls.ExtendedEntry enPrInsCountry = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Country", WidthRequest = 80,MaxLength = 10 };
            enPrInsCountry.Focused += OnControlReceivedFocus;
            enPrInsCountry.Unfocused += OnPrimaryInsControlLoseFocus;
            enPrInsCountry.TextChanged += OnTextChanged;
            enPrInsCountry.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins1Country", BindingMode.TwoWay);
            enPrInsCountry.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsuranceNameEnabled", BindingMode.OneWay);
            enPrInsCountry.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryInsuranceNameBackground", BindingMode.OneWay);

            // The answer stack is built without the country entry so that it can be added
            // conditionally once the frame exists.
            RightFrame rnPrInsAddr = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbPrInsAddr1, enPrInsAddr1, enPrInsAddr2, enPrInsCity, enPrInsState, enPrInsZip } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black

            };
            // Adds the country entry as the last input, after zip, only when Sys is
            // SystemEnum.Registration. The cast relies on Content still being the StackLayout
            // created just above; giving the frame a different kind of content would make this
            // line throw InvalidCastException.
            if (Sys == SystemEnum.Registration)((StackLayout)rnPrInsAddr.Content).Children.Add(enPrInsCountry);

            // add controls to page
            priAddrStack.Children.Add(rnPrInsAddr);

            // add controls to page
            insStack.Children.Add(priAddrStack);
            // Yes/no row for a secondary plan.
            StackLayout siStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10 };

            // Question row 2
            string siInsMessage = string.Empty;
            // Same platform-dependent wording as the primary prompt, read once at build time.
            if (Device.OS == TargetPlatform.iOS)
                siInsMessage = "Do you have another insurance provider?  Tap the switch to answer.  Green means yes.";
            else
                siInsMessage = "Do you have another insurance provider?  Tap the switch to answer.  ON means yes.";
            LeftFrame lnSiInsQ = new LeftFrame { HorizontalOptions = LayoutOptions.Start, Content = new Label { Text = siInsMessage, Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, WidthRequest = 300 };

            // add controls to page
            siStack.Children.Add(lnSiInsQ);

            // Answer row 2
            Label lbSiInsA = new Label { Text = "Do I have another insurance provider?", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Yes/no answer for the secondary plan, placed in the same kind of answer frame as the
            // primary switch.
            Xamarin.Forms.Switch swSiInsA = new Xamarin.Forms.Switch();
            // TwoWay to SecondaryInsurance, which in turn drives the enabled state of the
            // secondary provider and relationship inputs and of the tertiary switch.
            swSiInsA.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "SecondaryInsurance", BindingMode.TwoWay);
            // The secondary switch can only be toggled while PrimaryInsurance is true. Turning
            // primary off disables this switch, but this OneWay binding does not reset
            // SecondaryInsurance, so any value already set there stays as it was.
            swSiInsA.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "PrimaryInsurance", BindingMode.OneWay);
            swSiInsA.Focused += OnControlReceivedFocus;
            swSiInsA.Unfocused += OnControlLoseFocus;
            RightFrame rnSiInsA = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbSiInsA, swSiInsA } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            siStack.Children.Add(rnSiInsA);

            // add controls to page
            insStack.Children.Add(siStack);
            // Secondary provider name row, laid out like the primary one but bound to Ins2 fields
            // and the Secondary properties.
            StackLayout sriStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10 };

            // Question Secondary Insurance ID
            LeftFrame lnSiInsID = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "Who is your secondary insurance provider?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            };

            // add controls to page
            sriStack.Children.Add(lnSiInsID);

            // Answer Secondary Insurance ID
            Label lbSiInsID = new Label { Text = "My secondary insurance provider is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Same 45-character cap as the primary provider name.
            global::Common.Controls.ExtendedEntry enSiInsID = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Please enter", WidthRequest = 250, MaxLength = 45  };
            enSiInsID.Focused += OnControlReceivedFocus;

            // Secondary-plan inputs report blur to OnSecondaryInsControlLoseFocus. A row copied
            // from the primary block needs this handler changed along with its binding paths, or
            // its blur would reach the primary handler.
            enSiInsID.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsID.TextChanged += OnTextChanged;
            // Ins2Name holds the secondary provider, in parallel with Ins1Name for primary and
            // Ins3Name for tertiary.
            enSiInsID.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2Name", BindingMode.TwoWay);
            // Enabled by SecondaryInsurance, whose own switch can only be toggled while
            // PrimaryInsurance is on.
            enSiInsID.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsurance", BindingMode.OneWay);
            enSiInsID.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceBackground", BindingMode.OneWay);


            RightFrame rnSiInsID = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbSiInsID, enSiInsID } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            sriStack.Children.Add(rnSiInsID);

            // add controls to page
            insStack.Children.Add(sriStack);
            // Relationship row for the secondary plan.
            StackLayout srltStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10 };

            // Question Secondary Insurance Relationship
            LeftFrame lnSiInsRlt = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is your relationship to the Secondary Policy Holder?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            };

            // add controls to page
            srltStack.Children.Add(lnSiInsRlt);

            // Answer Secondary Insurance Relationship
            Label lbSiInsRlt = new Label { Text = "My relationship to the Secondary Policy Holder is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // A second picker with the same Title and the same shared item list; only its
            // selection binding and gating properties differ from the primary one.
            BindablePicker enSiInsRlt = new BindablePicker { Title = "Please select", VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 250 };
            enSiInsRlt.Focused += OnControlReceivedFocus;

            enSiInsRlt.Unfocused += OnSecondaryInsControlLoseFocus;
            // Selection is kept in SelectedSecondaryRelationship, apart from the primary and
            // tertiary selections, so the same list item can be chosen for each plan
            // independently.
            enSiInsRlt.SetBinding(BindablePicker.SelectedItemProperty, "SelectedSecondaryRelationship", BindingMode.TwoWay);
            enSiInsRlt.SetBinding(BindablePicker.ItemsSourceProperty, "RelationshipList", BindingMode.TwoWay);
            enSiInsRlt.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsurance", BindingMode.OneWay);
            enSiInsRlt.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceBackground", BindingMode.OneWay);


            RightFrame rnSiInsRlt = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbSiInsRlt, enSiInsRlt } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            srltStack.Children.Add(rnSiInsRlt);

            // add controls to page
            insStack.Children.Add(srltStack);
            // Policy holder name row for the secondary plan.
            StackLayout sriNameStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10 };

            // Question Secondary Insurance Full Name
            LeftFrame lnSiInsName = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is the Policy Holder's name?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                OutlineColor = Xamarin.Forms.Color.Black,
                HasShadow = true,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                WidthRequest = 300
            };

            // add controls to page
            sriNameStack.Children.Add(lnSiInsName);

            // Answer Secondary Insurance Full Name
            Label lbSiInsFN = new Label { Text = "First Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Same rule as the primary first name: 20 characters under ASP, 15 otherwise.
            global::Common.Controls.ExtendedEntry enSiInsFN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "First Name (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 20 : 15 };
            enSiInsFN.Focused += OnControlReceivedFocus;

            enSiInsFN.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsFN.TextChanged += OnTextChanged;
            enSiInsFN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2FirstName", BindingMode.TwoWay);
            // SecondaryInsuranceNameEnabled gates the secondary holder name and address, as
            // PrimaryInsuranceNameEnabled does for the primary plan.
            enSiInsFN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsFN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Secondary Insurance Middle Name
            Label lbSiInsMN = new Label { Text = "Middle", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            global::Common.Controls.ExtendedEntry enSiInsMN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Name or Initial", WidthRequest = 250, MaxLength = 25 };
            enSiInsMN.Focused += OnControlReceivedFocus;

            enSiInsMN.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsMN.TextChanged += OnTextChanged;
            enSiInsMN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2MiddleName", BindingMode.TwoWay);
            enSiInsMN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsMN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Secondary Insuracne Last Name
            Label lbSiInsLN = new Label { Text = "Last Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Last name again capped at 20 on every system.
            global::Common.Controls.ExtendedEntry enSiInsLN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Last Name (required)", WidthRequest = 250, MaxLength = 20 };
            enSiInsLN.Focused += OnControlReceivedFocus;

            enSiInsLN.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsLN.TextChanged += OnTextChanged;
            enSiInsLN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2LastName", BindingMode.TwoWay);
            enSiInsLN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsLN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            // Labels and entries alternate, so each label sits above its entry in the order
            // listed.
            RightFrame rnSiInsName = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbSiInsFN, enSiInsFN, lbSiInsMN, enSiInsMN, lbSiInsLN, enSiInsLN } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            sriNameStack.Children.Add(rnSiInsName);

            // add controls to page
            insStack.Children.Add(sriNameStack);
            // Policy holder address row for the secondary plan.
            StackLayout sriAddrStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10,IsVisible=true  };

            // Question Secondary Insurance Full Address
            LeftFrame lnSiInsAddr = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is their address?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            };

            // add controls to page
            sriAddrStack.Children.Add(lnSiInsAddr);

            // Answer Secondary Insurance Address 1
            Label lbSiInsAddr1 = new Label { Text = "Their address is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Same Sys-dependent street limit as the primary plan: 80 characters under ASP, 30
            // otherwise; the second street line below uses the same rule.
            global::Common.Controls.ExtendedEntry enSiInsAddr1 = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Street (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 80 : 30 };
            enSiInsAddr1.Focused += OnControlReceivedFocus;

            enSiInsAddr1.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsAddr1.TextChanged += OnTextChanged;
            enSiInsAddr1.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2Street1", BindingMode.TwoWay);
            enSiInsAddr1.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsAddr1.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Secondary Insurance Address 2
            global::Common.Controls.ExtendedEntry enSiInsAddr2 = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Street", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 80 : 30 };
            enSiInsAddr2.Focused += OnControlReceivedFocus;

            enSiInsAddr2.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsAddr2.TextChanged += OnTextChanged;
            enSiInsAddr2.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2Street2", BindingMode.TwoWay);
            enSiInsAddr2.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsAddr2.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Secondary Insurance City
            global::Common.Controls.ExtendedEntry enSiInsCity = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "City (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 25 : 20 };
            enSiInsCity.Focused += OnControlReceivedFocus;

            enSiInsCity.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsCity.TextChanged += OnTextChanged;
            enSiInsCity.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2City", BindingMode.TwoWay);
            enSiInsCity.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsCity.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Secondary Insurance State
            global::Common.Controls.ExtendedEntry enSiInsState = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "State (xx) (required)", WidthRequest = 250, MaxLength = 2 };
            enSiInsState.Focused += OnControlReceivedFocus;

            enSiInsState.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsState.TextChanged += OnTextChanged;
            enSiInsState.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2State", BindingMode.TwoWay);
            enSiInsState.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsState.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            global::Common.Controls.ExtendedEntry enSiInsZip = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Zip Code (required)", WidthRequest = 200, MaxLength = 10 };
            enSiInsZip.Focused += OnControlReceivedFocus;

            enSiInsZip.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsZip.TextChanged += OnTextChanged;
            enSiInsZip.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2ZipCode", BindingMode.TwoWay);
            enSiInsZip.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsZip.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            // Secondary country entry, built for every system but shown only for Registration,
            // like its primary counterpart.
            global::Common.Controls.ExtendedEntry enSiInsCountry = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Country", WidthRequest = 80, MaxLength = 10 };
            enSiInsCountry.Focused += OnControlReceivedFocus;

            enSiInsCountry.Unfocused += OnSecondaryInsControlLoseFocus;
            enSiInsCountry.TextChanged += OnTextChanged;
            enSiInsCountry.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins2Country", BindingMode.TwoWay);
            enSiInsCountry.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsuranceNameEnabled", BindingMode.OneWay);
            enSiInsCountry.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "SecondaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer stack again built without the country entry so it can be added afterwards.
            RightFrame rnSiInsAddr = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbSiInsAddr1, enSiInsAddr1, enSiInsAddr2, enSiInsCity, enSiInsState, enSiInsZip } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };
            // Same conditional add and the same cast on Content as for the primary address frame.
            if (Sys == SystemEnum.Registration)((StackLayout)rnSiInsAddr.Content).Children.Add(enSiInsCountry);

            // add controls to page
            sriAddrStack.Children.Add(rnSiInsAddr);

            // add controls to page
            insStack.Children.Add(sriAddrStack);

            // Yes/no row for a tertiary plan. Its prompt and answer texts match the secondary row
            // word for word, so only their position and bindings tell the two apart.
            StackLayout tiStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10 };

            // Question row 2
            string tiInsMessage = string.Empty;
            // Same platform check as the earlier prompts.
            if (Device.OS == TargetPlatform.iOS)
                tiInsMessage = "Do you have another insurance provider?  Tap the switch to answer.  Green means yes.";
            else
                tiInsMessage = "Do you have another insurance provider?  Tap the switch to answer.  ON means yes.";
            LeftFrame lnTiInsQ = new LeftFrame { HorizontalOptions = LayoutOptions.Start, Content = new Label { Text = tiInsMessage, Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() }, Padding = QuestionPadding, BackgroundColor = QuestionBackgroundColor.ToFormsColor(), HasShadow = true, OutlineColor = Xamarin.Forms.Color.Black, WidthRequest = 300 };

            // add controls to page
            tiStack.Children.Add(lnTiInsQ);

            // Answer row 2
            Label lbTiInsA = new Label { Text = "Do I have another insurance provider?", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Yes/no answer for the tertiary plan, last link in the chain of switches.
            Xamarin.Forms.Switch swTiInsA = new Xamarin.Forms.Switch();
            // TwoWay to TertiaryInsurance, which drives the tertiary provider and relationship
            // inputs.
            swTiInsA.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "TertiaryInsurance", BindingMode.TwoWay);
            // Enabled by SecondaryInsurance, completing the chain: primary on allows the secondary
            // switch, secondary on allows this one. With primary off, the secondary switch is
            // disabled, but this one still follows SecondaryInsurance's current value.
            swTiInsA.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "SecondaryInsurance", BindingMode.OneWay);
            swTiInsA.Focused += OnControlReceivedFocus;
            swTiInsA.Unfocused += OnControlLoseFocus;

            RightFrame rnTiInsA = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbTiInsA, swTiInsA } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            tiStack.Children.Add(rnTiInsA);

            // add controls to page
            insStack.Children.Add(tiStack);

            // Provider name row for the tertiary plan.
            StackLayout triStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10 };

            // Question Tertiary Insurance ID
            LeftFrame lnTiInsID = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "Who is your tertiary insurance provider?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            triStack.Children.Add(lnTiInsID);

            // Answer Tertiary Insurance ID
            Label lbTiInsID = new Label { Text = "My tertiary insurance provider is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Same 45-character cap as the other provider names.
            global::Common.Controls.ExtendedEntry enTiInsID = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Please enter", WidthRequest = 250, MaxLength = 45 };
            enTiInsID.Focused += OnControlReceivedFocus;
            // Tertiary inputs report blur to OnTertiaryInsControlLoseFocus, the third handler for
            // a single plan.
            enTiInsID.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsID.TextChanged += OnTextChanged;
            enTiInsID.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3Name", BindingMode.TwoWay);
            // Enabled by TertiaryInsurance, with its colour from TertiaryInsuranceBackground.
            enTiInsID.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsurance", BindingMode.OneWay);
            enTiInsID.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceBackground", BindingMode.OneWay);


            RightFrame rnTiInsID = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbTiInsID, enTiInsID } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            triStack.Children.Add(rnTiInsID);

            // add controls to page
            insStack.Children.Add(triStack);

            // Relationship row for the tertiary plan.
            StackLayout tirltStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10 };

            // Question Tertiary Insurance Relationship
            LeftFrame lnTiInsRlt = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is your relationship to the Tertiary Policy Holder?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            };

            // add controls to page
            tirltStack.Children.Add(lnTiInsRlt);

            // Answer Tertiary Insurance Relationship
            Label lbTiInsRlt = new Label { Text = "My relationship to the Tertiary Policy Holder is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Third picker, same Title and width as the other two.
            BindablePicker enTiInsRlt = new BindablePicker { Title = "Please select", VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 250 };
            enTiInsRlt.Focused += OnControlReceivedFocus;
            enTiInsRlt.Unfocused += OnTertiaryInsControlLoseFocus;
            // Selection kept in SelectedTertiaryRelationship, apart from the other two plans.
            enTiInsRlt.SetBinding(BindablePicker.SelectedItemProperty, "SelectedTertiaryRelationship", BindingMode.TwoWay);
            // Shares RelationshipList with the primary and secondary pickers.
            enTiInsRlt.SetBinding(BindablePicker.ItemsSourceProperty, "RelationshipList", BindingMode.TwoWay);
            enTiInsRlt.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsurance", BindingMode.OneWay);
            enTiInsRlt.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceBackground", BindingMode.OneWay);


            RightFrame rnTiInsRlt = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbTiInsRlt, enTiInsRlt } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            tirltStack.Children.Add(rnTiInsRlt);

            // add controls to page
            insStack.Children.Add(tirltStack);

            // Policy holder name row for the tertiary plan.
            StackLayout triNameStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10,IsVisible=true };

            // Question Tertiary Insurance Full Name
            LeftFrame lnTiInsName = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is the Policy Holder's name?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                WidthRequest = 300
            };

            // add controls to page
            triNameStack.Children.Add(lnTiInsName);

            // Answer Tertiary Insurance Full Name
            Label lbTiInsFN = new Label { Text = "First Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Same first-name rule: 20 characters under ASP, 15 otherwise.
            global::Common.Controls.ExtendedEntry enTiInsFN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "First Name (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 20 : 15 };
            enTiInsFN.Focused += OnControlReceivedFocus;
            enTiInsFN.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsFN.TextChanged += OnTextChanged;
            enTiInsFN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3FirstName", BindingMode.TwoWay);
            // TertiaryInsuranceNameEnabled gates the tertiary holder name and address, separately
            // from the tertiary switch.
            enTiInsFN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsFN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Tertiary Insurance Middle Name
            Label lbTiInsMN = new Label { Text = "Middle", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            global::Common.Controls.ExtendedEntry enTiInsMN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Name or Initial", WidthRequest = 250, MaxLength = 25 };
            enTiInsMN.Focused += OnControlReceivedFocus;
            enTiInsMN.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsMN.TextChanged += OnTextChanged;
            enTiInsMN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3MiddleName", BindingMode.TwoWay);
            enTiInsMN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsMN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Tertiary Insuracne Last Name
            Label lbTiInsLN = new Label { Text = "Last Name", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            global::Common.Controls.ExtendedEntry enTiInsLN = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Last Name (required)", WidthRequest = 250, MaxLength = 20 };
            enTiInsLN.Focused += OnControlReceivedFocus;
            enTiInsLN.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsLN.TextChanged += OnTextChanged;
            enTiInsLN.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3LastName", BindingMode.TwoWay);
            enTiInsLN.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsLN.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            // Labels and entries alternate, so each label sits above its entry.
            RightFrame rnTiInsName = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbTiInsFN, enTiInsFN, lbTiInsMN, enTiInsMN, lbTiInsLN, enTiInsLN } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };

            // add controls to page
            triNameStack.Children.Add(rnTiInsName);

            // add controls to page
            insStack.Children.Add(triNameStack);

            // Policy holder address row for the tertiary plan.
            StackLayout triAddrStack = new StackLayout() { Orientation = StackOrientation.Horizontal,Padding=10,IsVisible=true };

            // Question Tertiary Insurance Full Address
            LeftFrame lnTiInsAddr = new LeftFrame
            {
                HorizontalOptions = LayoutOptions.Start,
                Content = new Label { Text = "What is their address?", Font = Font.SystemFontOfSize(QuestionFontSize), TextColor = QuestionFontColor.ToFormsColor() },
                Padding = QuestionPadding,
                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black,
                WidthRequest = 300
            };

            // add controls to page
            triAddrStack.Children.Add(lnTiInsAddr);

            // Answer Tertiary Insurance Address 1
            Label lbTiInsAddr1 = new Label { Text = "Their address is", Font = Font.SystemFontOfSize(AnswerFontSize), TextColor = AnswerFontColor.ToFormsColor() };
            // Street limit again 80 under ASP and 30 otherwise; city below follows the 25 and 20
            // rule.
            global::Common.Controls.ExtendedEntry enTiInsAddr1 = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Street (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 80 : 30 };
            enTiInsAddr1.Focused += OnControlReceivedFocus;
            enTiInsAddr1.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsAddr1.TextChanged += OnTextChanged;
            enTiInsAddr1.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3Street1", BindingMode.TwoWay);
            enTiInsAddr1.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsAddr1.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Tertiary Insurance Address 2
            global::Common.Controls.ExtendedEntry enTiInsAddr2 = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Street", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 80 : 30 };
            enTiInsAddr2.Focused += OnControlReceivedFocus;
            enTiInsAddr2.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsAddr2.TextChanged += OnTextChanged;
            enTiInsAddr2.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3Street2", BindingMode.TwoWay);
            enTiInsAddr2.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsAddr2.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Tertiary Insurance City
            global::Common.Controls.ExtendedEntry enTiInsCity = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "City (required)", WidthRequest = 250, MaxLength = Sys == SystemEnum.ASP ? 25 : 20 };
            enTiInsCity.Focused += OnControlReceivedFocus;
            enTiInsCity.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsCity.TextChanged += OnTextChanged;
            enTiInsCity.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3City", BindingMode.TwoWay);
            enTiInsCity.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsCity.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer Tertiary Insurance State
            global::Common.Controls.ExtendedEntry enTiInsState = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "State (xx) (required)", WidthRequest = 250, MaxLength = 2 };
            enTiInsState.Focused += OnControlReceivedFocus;
            enTiInsState.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsState.TextChanged += OnTextChanged;
            enTiInsState.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3State", BindingMode.TwoWay);
            enTiInsState.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsState.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            global::Common.Controls.ExtendedEntry enTiInsZip = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Zip Code (required)", WidthRequest = 200, MaxLength = 10 };
            enTiInsZip.Focused += OnControlReceivedFocus;
            enTiInsZip.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsZip.TextChanged += OnTextChanged;
            enTiInsZip.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3ZipCode", BindingMode.TwoWay);
            enTiInsZip.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsZip.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            // Tertiary country entry, built for every system but shown only for Registration.
            global::Common.Controls.ExtendedEntry enTiInsCountry = new global::Common.Controls.ExtendedEntry { Keyboard = Keyboard.Default, Placeholder = "Country", WidthRequest = 80, MaxLength = 10 };
            enTiInsCountry.Focused += OnControlReceivedFocus;
            enTiInsCountry.Unfocused += OnTertiaryInsControlLoseFocus;
            enTiInsCountry.TextChanged += OnTextChanged;
            enTiInsCountry.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedPatient.Ins3Country", BindingMode.TwoWay);
            enTiInsCountry.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty, "TertiaryInsuranceNameEnabled", BindingMode.OneWay);
            enTiInsCountry.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "TertiaryInsuranceNameBackground", BindingMode.OneWay);

            // Answer stack built without the country entry, which is added afterwards when the
            // system calls for it.
            RightFrame rnTiInsAddr = new RightFrame
            {
                HorizontalOptions = LayoutOptions.End,
                Content = new StackLayout { Children = { lbTiInsAddr1, enTiInsAddr1, enTiInsAddr2, enTiInsCity, enTiInsState, enTiInsZip } },
                Padding = AnswerPadding,
                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                HasShadow = true,
                OutlineColor = Xamarin.Forms.Color.Black
            };
            // Same conditional add and cast on Content as for the other two address frames.
            if (Sys == SystemEnum.Registration)((StackLayout)rnTiInsAddr.Content).Children.Add(enTiInsCountry);

            // add controls to page
            triAddrStack.Children.Add(rnTiInsAddr);

            // add controls to page
            insStack.Children.Add(triAddrStack);

            // The continue button takes its colours from Helpers.Color instead of the question and
            // answer colour settings used above, so changing those settings does not restyle it.
            Button btnInsContinue = new Button { Text = "Continue to next section", BorderWidth = 1, TextColor = Helpers.Color.ButtonDarkText.ToFormsColor(), BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(), WidthRequest = 250 };
            // Clicking raises OnContinueClicked with the button as sender; in this method the
            // required marks in the placeholders are only hint text, so whatever checking happens
            // on continue belongs to that handler.
            btnInsContinue.Clicked += OnContinueClicked;

            // Frame with no shadow and the intake background colour, centered so the button stands
            // apart from the start-aligned questions and end-aligned answers.
            Frame frmInsContinue = new Frame { HorizontalOptions = LayoutOptions.Center, Padding = 20, Content = btnInsContinue, HasShadow = false, BackgroundColor = Helpers.Color.PatientIntakeBackground.ToFormsColor() };
            insStack.Children.Add(frmInsContinue);

            // Returns the filled stack to the caller, who places it in the page; the bindings only
            // resolve once it inherits a BindingContext from its parent.
            return insStack;
        }

    }
}
