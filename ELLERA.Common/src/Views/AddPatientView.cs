/*
 * Builds an add-patient dialog in code and binds it to an AddPatientViewModel created from the
 * caller's callback. A toolbar with Cancel, a title and two Done buttons sits above two panels
 * that swap on the view model's IsShowDupesVisible flag. One is a scrollable form for names, birth
 * date, gender and phones. The other is a duplicate panel listing matching existing patients plus
 * a one-row list for the new patient. Entry handlers cap length, strip non-digits and capitalize
 * names on unfocus, while the list handlers keep a single row selected across both lists and pass
 * that choice to the view model.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.ViewModels;

using ExtendedControls = Common.Controls;

namespace ELLERA.Common.Views
{
	public class AddPatientView : ContentView
	{
		/// <summary>
		/// Yields null when the binding context is not a BaseViewModel; the callers cast it on to
		/// AddPatientViewModel to reach the duplicate lists and selection properties.
		/// </summary>
		private BaseViewModel ViewModel
		{
			get
			{
				return BindingContext as BaseViewModel;
			}
		}

		/// <summary>
		/// Kept as a field, unlike the other entries, so it is reachable after construction.
		/// </summary>
		ExtendedControls.ExtendedEntry firstNameEntry;
		/// <summary>
		/// Shared by the constructor's reset subscription and both toolbar click handlers, which
		/// reach into its rads collection directly.
		/// </summary>
		ExtendedControls.BindableRadioGroup brgGenderOptions;
		/// <summary>
		/// Together with lvNewItem, one of two lists whose selections are kept mutually exclusive
		/// by the ItemSelected handlers wired in the constructor.
		/// </summary>
		private ExtendedControls.ApptListView lvDupeItems;
		private ExtendedControls.ApptListView lvNewItem;
		/// <summary>
		/// Phone rows are 55 and tablet rows 84. It must be assigned before the lists are built,
		/// because it feeds their RowHeight and the fixed single row in every cell template.
		/// </summary>
		private int DupeRowHeight;

		/// <summary>
		/// The whole visual tree is built here, and every string binding below resolves against the
		/// view model set on the next line. The view only receives the callback and hands it to the
		/// view model without calling it.
		/// </summary>
		public AddPatientView(Action<PatientInfo> callback)
		{
			// Set first so the later casts of BindingContext and the ViewModel property return
			// this instance rather than null.
			BindingContext = new AddPatientViewModel(callback);

            // Main Frame
            var mainFrame = new Frame
            {
                Content = new Label { Text = "" },
                OutlineColor = Xamarin.Forms.Color.FromRgb(6, 104, 207),
                BackgroundColor = Xamarin.Forms.Color.FromRgba(0, 0, 0, 0.4),
                HasShadow = true
            };
            
            // Section added to prevent bump through
            mainFrame.GestureRecognizers.Add(new TapGestureRecognizer() { Command = (BindingContext as AddPatientViewModel).IgnoreGestureCommand });

            // Main Grid Frame
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(10, GridUnitType.Absolute) },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(10, GridUnitType.Absolute) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(10, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(10, GridUnitType.Absolute) },
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor()
            };

            // Done ToolBar
            var lrcView = new LRCToolbarView<AddPatientViewModel>(BindingContext as AddPatientViewModel, true, false, true)
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };


            // The Command binding hands the cancel work to the view model, and the Clicked handler
            // added below only resets local focus and list selections.
            var btnCancel = new Button { Text = "Cancel", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize) };
            btnCancel.SetBinding(Button.CommandProperty, nameof(AddPatientViewModel.CancelAddPatientCommand));
            lrcView.AddToobarView(btnCancel, LRCPosition.Left);
            btnCancel.Clicked += cancelButton_Clicked;

            var lblTitle = new Label { Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize), XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };
            // The title text is taken from the view model, so the same label can show different
            // headers for the entry form and the duplicate panel.
            lblTitle.SetBinding(Label.TextProperty, AddPatientViewModel.AddOrDupeHeaderPropertyName);
            lrcView.AddToobarView(lblTitle, LRCPosition.Center);


            var btnDone = new Button { Text = "Done", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize) };
            btnDone.SetBinding(Button.CommandProperty, nameof(AddPatientViewModel.DoneAddPatientCommand));
            // Enabled only while IsSaveEnabled holds, so the view model decides when the form is
            // complete enough to save.
            btnDone.SetBinding(Button.IsEnabledProperty, AddPatientViewModel.IsSaveEnabledPropertyName);

            // This Done and btnDone2 both sit in the right slot and take their visibility from the
            // same IsShowDupesVisible flag, one through ReverseBooleanConverter and one directly,
            // so they swap along with the two panels.
            btnDone.SetBinding(IsVisibleProperty, new Binding(AddPatientViewModel.IsShowDupesVisiblePropertyName, converter: new ValueConverters.ReverseBooleanConverter()));

            lrcView.AddToobarView(btnDone, LRCPosition.Right);
            btnDone.Clicked += doneButton_Clicked;


            // Runs the same DoneAddPatientCommand as btnDone, but its enabled state follows
            // IsDupeSaveEnabled, which the list selection handlers set to true.
            var btnDone2 = new Button
            {
                Text = "Done",
                Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize)
            };
            btnDone2.SetBinding(Button.CommandProperty, nameof(AddPatientViewModel.DoneAddPatientCommand));
            btnDone2.SetBinding(Button.IsEnabledProperty, AddPatientViewModel.IsDupeSaveEnabledPropertyName);
            // It has no Clicked handler, so finishing from the duplicate panel does not clear the
            // list selections or move focus.
            btnDone2.SetBinding(IsVisibleProperty, AddPatientViewModel.IsShowDupesVisiblePropertyName);
            lrcView.AddToobarView(btnDone2, LRCPosition.Right);


            // Column 1 and row 1 put the toolbar inside the outer grid's 10-unit margin columns
            // and top row.
            grid.Children.Add(lrcView, 1, 1);

            // Horizontal line below toolbar
            var separator = "_______________________________________________________________________________________________________________________________________________________________________________";
            
            var lineLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
            };

            lineLabel.Text = separator;
            // The arguments are left 0, right 3, top 2 and bottom 3, so the line spans all three
            // columns in row 2. With NoWrap the long underscore string is cut off at the grid's
            // width instead of wrapping.
            grid.Children.Add(lineLabel, 0, 3, 2, 3);



            // 1st Grid Pannel

            Grid firstGrid;
            // On a phone each field gets its own full-width row: seven field rows separated by
            // 15-unit gaps, with 10-unit side columns. The tablet grid below has only five field
            // rows and 60-unit side columns, because birth date and gender share a row, as do the
            // two phones.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                firstGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength(0, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(20, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(10, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = GridLength.Auto },
                        new ColumnDefinition{ Width = new GridLength(10, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(10, GridUnitType.Absolute) },
                    },
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0
                };
            }
            else
            {
                // Columns 1 and 3 hold the left and right fields of a paired row, and column 2 is
                // a 10-unit gap between them. Spanning columns 1 to 4 (exclusive) covers both
                // fields and the gap.
                firstGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength(0, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(15, GridUnitType.Absolute) },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = new GridLength(20, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(60, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = GridLength.Auto },
                        new ColumnDefinition{ Width = new GridLength(10, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(60, GridUnitType.Absolute) },
                    },
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0
                };
            }


            //R1 First Name
            Xamarin.Forms.Color outcome_label_color = Helpers.Color.AddPatientLabelColor.ToFormsColor();
            // Entry text colour shared by all six entries built below.
            Xamarin.Forms.Color txt_color = Helpers.Color.Black.ToFormsColor();

            var stackFieldFirstName = new StackLayout { Orientation = StackOrientation.Vertical };
            var firstNameLabel = new Label { Text = "First Name", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold), TextColor = outcome_label_color };

            // FIRST NAME
            firstNameEntry = new ExtendedControls.ExtendedEntry
            {
                Keyboard = Keyboard.Default,
                TextColor = txt_color,
                Placeholder = "First Name (required)",
                MaxLength = 15
            };

            // Entry.Text binds two-way by default, so typed text reaches FirstName, and text
            // rewritten by OnTextChanged or OnControlLoseFocus flows back as well.
            firstNameEntry.SetBinding(Entry.TextProperty, nameof(AddPatientViewModel.FirstName));
            // The handler enforces MaxLength 15 on every keystroke, and leaving the field runs the
            // capitalization pass.
            firstNameEntry.TextChanged += OnTextChanged;
            firstNameEntry.Unfocused += OnControlLoseFocus;

            stackFieldFirstName.Children.Add(firstNameLabel);
            stackFieldFirstName.Children.Add(firstNameEntry);
            // Left 1, right 4, top 1, bottom 2 spans the field across both content columns and the
            // gap in row 1, on phone and tablet alike.
            firstGrid.Children.Add(stackFieldFirstName, 1, 4, 1, 2);

            //R2 Middle Name
            var stackFieldMiddle = new StackLayout { Orientation = StackOrientation.Vertical };
            var middleNameLabel = new Label { Text = "Middle Name", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold), TextColor = outcome_label_color };

            // MIDDLE
            var middleNameEntry = new ExtendedControls.ExtendedEntry
            {
                Keyboard = Keyboard.Default,
                TextColor = txt_color,
                Placeholder = "Middle Name",
                MaxLength = 25
            };

            middleNameEntry.SetBinding(Entry.TextProperty, nameof(AddPatientViewModel.MiddleName));
            middleNameEntry.TextChanged += OnTextChanged;
            middleNameEntry.Unfocused += OnControlLoseFocus;

            stackFieldMiddle.Children.Add(middleNameLabel);
            stackFieldMiddle.Children.Add(middleNameEntry);

            // Row 3: the middle name also spans the full width on both idioms.
            firstGrid.Children.Add(stackFieldMiddle, 1, 4, 3, 4);

            //R3 Last Name
            var stackFieldLast = new StackLayout { Orientation = StackOrientation.Vertical };
            var lastNameLabel = new Label { Text = "Last Name", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold), TextColor = outcome_label_color };

            // Last NAME
            var lastNameEntry = new ExtendedControls.ExtendedEntry
            {
                Keyboard = Keyboard.Default,
                TextColor = txt_color,
                Placeholder = "Last Name (required)",
                MaxLength = 20
            };

            lastNameEntry.SetBinding(Entry.TextProperty, nameof(AddPatientViewModel.LastName));
            lastNameEntry.TextChanged += OnTextChanged;
            lastNameEntry.Unfocused += OnControlLoseFocus;

            stackFieldLast.Children.Add(lastNameLabel);
            stackFieldLast.Children.Add(lastNameEntry);
            // Row 5 is the last row that is full width on both idioms; from row 7 on, the tablet
            // places fields in pairs.
            firstGrid.Children.Add(stackFieldLast, 1, 4, 5, 6);
            
            //R4 DOB
            var stackFieldDOB = new StackLayout { Orientation = StackOrientation.Vertical };
            var dobNameLabel = new Label { Text = "Date of Birth", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold), TextColor = outcome_label_color, XAlign = TextAlignment.Start };

            //DOB Entry
            var dobEntry = new ExtendedControls.ExtendedEntry
            {
                TextColor = txt_color,
                Placeholder = "mmddyyyy (required)",
                MaxLength = 8,
                Keyboard = Keyboard.Numeric
            };

            // There is no Unfocused handler here, so birth dates skip capitalization. The Numeric
            // keyboard is also what makes OnTextChanged strip non-digit characters from this
            // entry.
            dobEntry.TextChanged += OnTextChanged;

            // Digits only, with at most 8 of them, so a value such as 01312000 reaches the DOB
            // property as typed, without separators.
            dobEntry.SetBinding(Entry.TextProperty, nameof(AddPatientViewModel.DOB));

            stackFieldDOB.Children.Add(dobNameLabel);
            stackFieldDOB.Children.Add(dobEntry);

            if (Device.Idiom == TargetIdiom.Phone) 
            {
                // Phone: the birth date spans row 7 across all content columns.
                firstGrid.Children.Add(stackFieldDOB, 1, 4, 7, 8);
            } 
            else
            {
                // Tablet: the birth date takes only column 1 of row 7, so that gender can sit in
                // column 3 beside it.
                firstGrid.Children.Add(stackFieldDOB, 1, 7);
            }


            //R5 Gender
            var stackFieldGender = new StackLayout { Orientation = StackOrientation.Vertical };
            var genderLabel = new Label { Text = "Gender", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold), TextColor = outcome_label_color, XAlign = TextAlignment.Start };

            //Gender Entry
            brgGenderOptions = new ExtendedControls.BindableRadioGroup
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };

            // The radio buttons are built from GenderOptionValues, and their selected position
            // follows SelectedGenderIndex. The Gender text is set separately by the CheckedChanged
            // handler.
            brgGenderOptions.SetBinding(ExtendedControls.BindableRadioGroup.ItemsSourceProperty, AddPatientViewModel.GenderOptionValuesPropertyName);
            brgGenderOptions.SetBinding(ExtendedControls.BindableRadioGroup.SelectedIndexProperty, AddPatientViewModel.SelectedGenderIndexPropertyName);
            // The handler copies the checked button's trimmed text into the view model's Gender
            // property.
            brgGenderOptions.CheckedChanged += brgGenderOptions_CheckedChanged;

            stackFieldGender.Children.Add(genderLabel);
            stackFieldGender.Children.Add(brgGenderOptions);

            //Capture it when the Popup is closed.
            MessagingCenter.Subscribe<AddPatientViewModel>(this, "ResetQuickAddFields", (orgBaseViewmodel) =>
            {
                //clear the gender out as it is datastored off the viewmodel on the iPads due to namescope issues

                brgGenderOptions.SelectedIndex = -1;

                // SelectedIndex -1 alone does not clear the buttons, so each one's Checked flag is
                // also reset. The callback runs for a ResetQuickAddFields message from any
                // AddPatientViewModel, with this view as the subscriber.
                foreach (ExtendedControls.CustomRadioButton rabutton in brgGenderOptions.rads)
                {
                    rabutton.Checked = false;
                }
            });


            if (Device.Idiom == TargetIdiom.Phone) 
            {
                firstGrid.Children.Add(stackFieldGender, 1, 4, 9, 10);
            } 
            else
            {
                // Tablet: gender is column 3 of row 7, opposite the birth date.
                firstGrid.Children.Add(stackFieldGender, 3, 7);
            }


            //R6 Primary Phone
            var stackFieldPrimaryPhone = new StackLayout { Orientation = StackOrientation.Vertical };
            var primaryPhoneLabel = new Label { Text = "Home Phone", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold), TextColor = outcome_label_color, XAlign = TextAlignment.Start };

            // PRIMARY PHONE
            var primaryEntry = new ExtendedControls.ExtendedEntry
            {
                TextColor = txt_color,
                Keyboard = Keyboard.Telephone,
                Placeholder = "8888888888",
                MaxLength = 10
            };

            // The Telephone keyboard makes OnTextChanged strip any non-digit, such as a dash or
            // parenthesis. Together with MaxLength 10, this leaves at most ten digits.
            primaryEntry.TextChanged += OnTextChanged;

            primaryEntry.SetBinding(Entry.TextProperty, nameof(AddPatientViewModel.HomePhone));

            stackFieldPrimaryPhone.Children.Add(primaryPhoneLabel);
            stackFieldPrimaryPhone.Children.Add(primaryEntry);
            if (Device.Idiom == TargetIdiom.Phone) 
            {
                firstGrid.Children.Add(stackFieldPrimaryPhone, 1, 4, 11, 12);
            } 
            else 
            {
                // Tablet: home phone in column 1 of row 9, paired with the mobile phone in column
                // 3.
                firstGrid.Children.Add(stackFieldPrimaryPhone, 1, 9);
            }


            //R7 Mobile Phone
            var stackFieldMobilePhone = new StackLayout { Orientation = StackOrientation.Vertical };
            var mobilePhoneLabel = new Label { Text = "Mobile Phone", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold), TextColor = outcome_label_color, XAlign = TextAlignment.Start };

            // MOBILE PHONE
            var mobilePhoneEntry = new ExtendedControls.ExtendedEntry
            {
                TextColor = txt_color,
                Keyboard = Keyboard.Telephone,
                Placeholder = "8888888888",
                MaxLength = 10
            };

            // Same digit and length rules as the home phone, and like it there is no
            // capitalization on unfocus.
            mobilePhoneEntry.TextChanged += OnTextChanged;

            mobilePhoneEntry.SetBinding(Entry.TextProperty, nameof(AddPatientViewModel.MobilePhone));

            stackFieldMobilePhone.Children.Add(mobilePhoneLabel);
            stackFieldMobilePhone.Children.Add(mobilePhoneEntry);
            if (Device.Idiom == TargetIdiom.Phone) 
            {
                firstGrid.Children.Add(stackFieldMobilePhone, 1, 4, 13, 14);
            } 
            else 
            {
                // Tablet: mobile phone in column 3 of row 9.
                firstGrid.Children.Add(stackFieldMobilePhone, 3, 9);
            }


            // Dupe Grid Panel

            var DupeGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 0 : 0, GridUnitType.Absolute) },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 15 : 15, GridUnitType.Absolute) },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 15 : 15, GridUnitType.Absolute) },
                    new RowDefinition{ Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 128 : 168, GridUnitType.Absolute) },
                    new RowDefinition{ Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 15 : 15, GridUnitType.Absolute) },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 15 : 15, GridUnitType.Absolute) },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 20 : 20, GridUnitType.Absolute) },

                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 8 : 60, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 8 : 60, GridUnitType.Absolute) },
                },
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0
            };

            // Row 1 holds this explanatory text. Row 3 is the existing-patients header, row 5 the
            // duplicate list, row 7 the new-patient header and row 9 the new-patient list. The
            // even rows are 15-unit gaps, except the final 20-unit one.
            Label InfoLabel = new Label
            {   
                Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize),
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
            };

            InfoLabel.Text = "There is another patient with the same name, birthdate and gender in our records. Please confirm if you wish to add a new patient or select an existing patient.";
            // The text is fixed here rather than bound, so it reads the same whatever the count of
            // duplicates.
            DupeGrid.Children.Add(InfoLabel, 1, 1);


            var existingBar = new StackLayout { BackgroundColor = Helpers.Color.GridAltRowBackground.ToFormsColor(), Orientation = StackOrientation.Horizontal };
            var existingBarLabel = new Label { Text = "EXISTING PATIENTS", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize), XAlign = TextAlignment.Start, YAlign = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };

            var existingBarLabelCount = new Label { Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize), XAlign = TextAlignment.Start, YAlign = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            // Shows the view model's CountOfDupes immediately after the "EXISTING PATIENTS"
            // caption in the same horizontal bar.
            existingBarLabelCount.SetBinding(Label.TextProperty, nameof(AddPatientViewModel.CountOfDupes));
            existingBar.Children.Add(existingBarLabel);
            existingBar.Children.Add(existingBarLabelCount);
            DupeGrid.Children.Add(existingBar, 1, 3);

            // The duplicate list's grid row has a fixed height of 128 on a phone and 168 on a
            // tablet. That fits about 2.3 rows of 55 or exactly 2 rows of 84 before the list
            // scrolls.
            DupeRowHeight = Device.Idiom == TargetIdiom.Phone ? 55 : 84;
            lvDupeItems = new ExtendedControls.ApptListView
            {
                RowHeight = DupeRowHeight,
                HasUnevenRows = true
            };
            // The list is given the view model's collection object directly instead of a binding,
            // so it reflects changes to that collection but not the replacement of DupeItems with
            // a new one.
            lvDupeItems.ItemsSource = (ViewModel as AddPatientViewModel).DupeItems;
            lvDupeItems.ItemTemplate = CreateDTForList();
            // Row 5 is the fixed-height row, so a long list of duplicates scrolls inside the panel
            // instead of stretching it.
            DupeGrid.Children.Add(lvDupeItems, 1, 5);


            var newBar = new StackLayout { BackgroundColor = Helpers.Color.GridAltRowBackground.ToFormsColor() };
            var newBarLabel = new Label { Text = "NEW PATIENT", Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize), XAlign = TextAlignment.Start, YAlign = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };

            newBar.Children.Add(newBarLabel);
            // Row 7 of the duplicate grid, directly above the single-entry new-patient list.
            DupeGrid.Children.Add(newBar, 1, 7);

            lvNewItem = new ExtendedControls.ApptListView
            {
                RowHeight = DupeRowHeight,
                HasUnevenRows = true
            };
            // Uses the same cell template as the duplicate list, so items in NewItem must expose
            // the same Name, Gender, DateOfBirth and PrimaryPhone properties.
            lvNewItem.ItemsSource = (ViewModel as AddPatientViewModel).NewItem;
            // Choosing an existing patient clears any new-patient selection and records the chosen
            // row as SelectedDupeItem, which enables the second Done button.
            lvDupeItems.ItemSelected += (sender1, args) =>
            {
                // Clearing the other list's selection raises that list's ItemSelected with null.
                // This check makes such echoes do nothing, so the two handlers do not keep
                // clearing each other.
                if (args.SelectedItem != null)
                {
                    lvNewItem.SelectedItem = null;
                    (ViewModel as AddPatientViewModel).SelectedDupeItem = (PatientInfo)args.SelectedItem;
                    (ViewModel as AddPatientViewModel).IsDupeSaveEnabled = true;
                }
            };

            // A ListView raises ItemSelected only when the selection changes. Clearing and then
            // reselecting the tapped item makes tapping an already selected row run the selection
            // handler again.
            lvDupeItems.ItemTapped += (sender2, e) =>
            {
                if (e.Item != null)
                {
                    lvDupeItems.SelectedItem = null;
                    lvDupeItems.SelectedItem = e.Item;
                }
            };
            
            // Choosing the new patient clears the duplicate list and sets SelectedDupeItem to
            // null, so the view model can tell "add new" apart from "use existing". Either choice
            // enables Done.
            lvNewItem.ItemSelected += (sender1, args) =>
            {
                if (args.SelectedItem != null)
                {
                    lvDupeItems.SelectedItem = null;
                    (ViewModel as AddPatientViewModel).SelectedDupeItem = null;
                    (ViewModel as AddPatientViewModel).IsDupeSaveEnabled = true;
                }
            };


            // Same clear-and-reselect step as the duplicate list's tap handler, so repeated taps
            // on the new-patient row still reach its ItemSelected handler.
            lvNewItem.ItemTapped += (sender3, e) =>
            {
                if (e.Item != null)
                {
                    lvNewItem.SelectedItem = null;
                    lvNewItem.SelectedItem = e.Item;
                }
            };
            // A second call builds a separate DataTemplate instance with the same layout for the
            // new-patient list.
            lvNewItem.ItemTemplate = CreateDTForList();
            // Row 9 has Auto height, so this list is sized by its content rather than by a fixed
            // row.
            DupeGrid.Children.Add(lvNewItem, 1, 9);

			// Stacks the toolbar grid, the form scroll view and the duplicate panel vertically.
			// Only one of the last two is visible at a time, so the dialog shows either the form
			// or the duplicate choice.
			var absoluteLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            // The visible dialog box; its position and size are set by the RelativeLayout
            // constraints below.
            var mainView = new Frame
            {
                Content = absoluteLayout,
                OutlineColor = Helpers.Color.GridAltRowBackground.ToFormsColor(),
                Padding = 5,
                BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
                HasShadow = true
            };
            
            absoluteLayout.Children.Add(grid);


            // The form is wrapped in a scroll view because on a phone its fifteen rows can be
            // taller than the dialog.
            ScrollView outerSV = new ScrollView() { Content = firstGrid };
            outerSV.IsClippedToBounds = true;
            // Same converter binding as btnDone, so the form and its Done button are shown
            // together.
            outerSV.SetBinding(IsVisibleProperty, new Binding(AddPatientViewModel.IsShowDupesVisiblePropertyName, converter: new ValueConverters.ReverseBooleanConverter()));
            absoluteLayout.Children.Add(outerSV);

            ContentView innerCV = new ContentView() { Content = DupeGrid };
            innerCV.IsClippedToBounds = true;

            // Bound directly to the flag, so this panel appears exactly when the form and the
            // first Done button are hidden.
            innerCV.SetBinding(IsVisibleProperty, AddPatientViewModel.IsShowDupesVisiblePropertyName);
            absoluteLayout.Children.Add(innerCV);

            var relLayout = new RelativeLayout();

            // The translucent frame fills the whole parent and is added first, so the dialog and
            // the please-wait view are laid over it.
            relLayout.Children.Add(mainFrame,
                                    Constraint.Constant(0),
                                    Constraint.Constant(0),
                                    Constraint.RelativeToParent((parent) => parent.Width),
                                    Constraint.RelativeToParent((parent) => parent.Height));

            // On a phone the dialog has 10-unit side margins and a top offset of 60 on iOS or 40
            // elsewhere. Its height leaves 35 units at the bottom: a 667-high iOS parent gives 667
            // - 60 - 35 = 572.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                relLayout.Children.Add(
                    mainView,
                    Constraint.RelativeToParent((parent) => { return 10; }),
                    Constraint.Constant(Device.OnPlatform(60, 40, 40)),
                    Constraint.RelativeToParent((parent) => { return parent.Width - 20; }),
                    Constraint.RelativeToParent((parent) => parent.Height - Device.OnPlatform(60, 40, 40) - 35));
            }
            else
            {
                // On a tablet the width is 75% and the left edge is 12.5% of the parent width,
                // which centres the dialog. A 1024-wide parent gives x = 128, width 768 and a 128
                // right margin. No height constraint is given, so the dialog's height comes from
                // its content.
                relLayout.Children.Add(
                    mainView,
                    Constraint.RelativeToParent((parent) => { return parent.Width * 0.25 / 2; }), 
                    Constraint.Constant(Device.OnPlatform(60, 40, 40)),
                    Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; }));
            }
            


            // The view model is passed in so the please-wait view can work from it.
            StackLayout pleaseWaitView = new PleaseWaitView(BindingContext as BaseViewModel, "Saving Patient");

            // Uses the same x, y and width rules as mainView, and takes its height from mainView
            // through RelativeToView, so it covers the dialog exactly. Being added last, it is
            // drawn above the dialog.
            relLayout.Children.Add(
                pleaseWaitView,
                Constraint.RelativeToParent((parent) => { return Device.Idiom == TargetIdiom.Phone ? 10 : parent.Width * 0.25 / 2; }),
                Constraint.Constant(Device.OnPlatform(60, 40, 40)),
                Constraint.RelativeToParent((parent) => { return Device.Idiom == TargetIdiom.Phone ? parent.Width - 20 : parent.Width * 0.75; }),
                Constraint.RelativeToView(mainView, (parent, sibling) => { return sibling.Height; }));


            this.Content = relLayout;
        }



        /// <summary>
        /// Calling Focus on the first gender radio button moves focus away from whichever entry had
        /// it. It also needs the gender group to contain at least one button, or the index fails.
        /// </summary>
        private void cancelButton_Clicked(object sender, EventArgs e) {
            brgGenderOptions.rads[0].Focus();

            // Clearing both lists leaves no row highlighted the next time the duplicate panel is
            // shown. The ItemSelected handlers ignore the null selections this raises.
            lvNewItem.SelectedItem = null;
            lvDupeItems.SelectedItem = null;
        }


        /// <summary>
        /// Identical to the cancel handler and attached only to the first Done button. The view
        /// model's Done command does the save.
        /// </summary>
        private void doneButton_Clicked(object sender, EventArgs e) {
            brgGenderOptions.rads[0].Focus();

            lvNewItem.SelectedItem = null;
            lvDupeItems.SelectedItem = null;
        }


        /// <summary>
        /// Receives the radio button whose state changed as sender. The integer argument is not
        /// read.
        /// </summary>
        private void brgGenderOptions_CheckedChanged(object sender, int e)
        {
            var crb = sender as ExtendedControls.CustomRadioButton;
            // A sender that is not a CustomRadioButton, or whose Id is -1, leaves Gender
            // unchanged.
            if (crb == null || crb.Id == -1) return; //initial load.

            (BindingContext as AddPatientViewModel).Gender = crb.Text.Trim();
        }


        /// <summary>
        /// Builds the two-line cell used by both lists: "Name (Gender)" on the first line, then
        /// "DOB:" and "PHONE:" values on the second. The template's lambda runs once per cell
        /// created.
        /// </summary>
        private DataTemplate CreateDTForList()
        {
            var dataTemplate = new DataTemplate(() =>
            {
                // One row, fixed at DupeRowHeight to match the list's RowHeight. The left margin
                // column is 3 units on a phone and 15 on a tablet, and the content sits in the
                // star column.
                var grid = new Grid
                {
                    RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(DupeRowHeight, GridUnitType.Absolute) },
                        },
                    ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 3 : 15, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 3 : 3, GridUnitType.Absolute) },
                        },
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center
                };

                // Local to the template; the same name holds a different colour from the
                // field-label colour in the constructor.
                Xamarin.Forms.Color outcome_label_color = Helpers.Color.AddPatientRadioButtonColor.ToFormsColor();
                Xamarin.Forms.Font labelfont = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize);
                var firstNameLabel = new Label
                {
                    TextColor = outcome_label_color,
                    Font = labelfont,
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // This and the later cell bindings are string paths resolved against each list
                // item, so a misspelled or missing property leaves the label empty rather than
                // failing at compile time.
                firstNameLabel.SetBinding(Label.TextProperty, "Name");

                var genderLabel = new Label
                {
                    TextColor = outcome_label_color,
                    Font = labelfont,
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                genderLabel.SetBinding(Label.TextProperty, "Gender");

                var firstLineStack = new StackLayout { Orientation = StackOrientation.Horizontal };

                firstLineStack.Children.Add(firstNameLabel);
                // The literal brackets are separate labels, so "Name (Gender)" is assembled by a
                // horizontal stack rather than a single formatted string.
                firstLineStack.Children.Add(new Label { Text = " (", Font = labelfont });
                firstLineStack.Children.Add(genderLabel);
                firstLineStack.Children.Add(new Label { Text = ")", Font = labelfont });

                var dateOfBirthLiteral = new Label
                {
                    TextColor = outcome_label_color,
                    Text = Device.Idiom == TargetIdiom.Phone ? "DOB:" : "DOB: ",
                    Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold),
                };

                var dateOfBirthLabel = new Label
                {
                    TextColor = outcome_label_color,
                    Font = labelfont,
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // The date is shown exactly as the item's DateOfBirth turns into text, without any
                // format applied here.
                dateOfBirthLabel.SetBinding(Label.TextProperty, "DateOfBirth");
                
                var secondLineStack = new StackLayout { Orientation = StackOrientation.Horizontal };

                secondLineStack.Children.Add(dateOfBirthLiteral);
                secondLineStack.Children.Add(dateOfBirthLabel);
                // Spacer so the phone does not crowd the date of birth
                secondLineStack.Children.Add(new Label { Text = Device.Idiom == TargetIdiom.Phone ? " " : "      ", Font = labelfont });
                // The phone's text labels are one space shorter than the tablet's, matching the
                // narrower spacer above on phones.
                var phoneLiteral = new Label
                {
                    TextColor = outcome_label_color,
                    Text = Device.Idiom == TargetIdiom.Phone ? "PHONE:" : "PHONE: ",
                    Font = Xamarin.Forms.Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, Xamarin.Forms.FontAttributes.Bold),
                };

                var phoneLabel = new Label
                {
                    TextColor = outcome_label_color,
                    Font = labelfont,
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // Only the item's PrimaryPhone is shown; a mobile number does not appear in the
                // cell.
                phoneLabel.SetBinding(Label.TextProperty, "PrimaryPhone");

                secondLineStack.Children.Add(phoneLiteral);
                secondLineStack.Children.Add(phoneLabel);


                var bothLineStack = new StackLayout { Orientation = StackOrientation.Vertical };

                bothLineStack.Children.Add(firstLineStack);
                bothLineStack.Children.Add(secondLineStack);

                grid.Children.Add(bothLineStack, 1, 0);

                // Disclosure indicators are turned off, and the selected row is highlighted with
                // the intake question background colour.
                return new ExtendedControls.ExtendedViewCell
                {
                    View = grid,
                    ShowDisclosure = false,
                    SelectionBackgroundColor = Helpers.Color.PatientIntakeQuestionBackground.ToFormsColor()
                };
            });

            return dataTemplate;
        }


        /// <summary>
        /// Runs on every change to the five entries it is attached to. Assigning myEntry.Text
        /// inside it raises TextChanged again, so the handler re-enters once for each correction.
        /// </summary>
        void OnTextChanged(object sender, EventArgs e)
        {
            var myEntry = sender as ExtendedControls.ExtendedEntry;
            var text = myEntry.Text;

            // A null Text, as when the bound property is null, skips all checks.
            if (text == null) return;

            // Only the final character is removed, so one keystroke past the limit is undone. For
            // birth date (MaxLength 8), "123456789" becomes "12345678".
            if (text.Length > myEntry.MaxLength)
            {
                text = text.Remove(text.Length - 1);
                myEntry.Text = text;
            }

            // Only the first invalid character is removed per pass before returning. Because
            // setting Text re-raises TextChanged, "1a2b" becomes "12b" and then "12" over two
            // nested calls.
            if (myEntry.Keyboard == Keyboard.Numeric && text.Length>0)
            {
                var validchars = "0123456789";

                for (int x = 0; x < text.Length; x++)
                    if (validchars.IndexOf(text[x]) < 0)
                    {
                        text = text.Remove(x, 1);
                        myEntry.Text = text;
                        return;
                    }
            }

            // Same digit-only rule for the phone entries. Pasted "555-1234" loses its dash and
            // becomes "5551234".
            if (myEntry.Keyboard == Keyboard.Telephone && text.Length > 0)
            {
                var validchars = "0123456789";

                for (int x = 0; x < text.Length; x++)
                    if (validchars.IndexOf(text[x]) < 0)
                    {
                        text = text.Remove(x, 1);
                        myEntry.Text = text;
                        return;
                    }
            }
        }



        /// <summary>
        /// Field level formatting that is called when exiting a field.
        /// Used for transforming case on the user's input.
        /// </summary>
        private void OnControlLoseFocus(object sender, EventArgs e)
        {
            // Only Entry senders are handled. The handler is attached only to the three name
            // entries, so phone and birth-date fields are never rewritten here.
            if (sender is Entry controlName)
            {
                // The background is reset to white on every exit, whatever colour was set on the
                // control before.
                controlName.BackgroundColor = Xamarin.Forms.Color.White;

                //Perform auto-capitalization the control.
                controlName.Text = PerformCapitalization(controlName.Text, controlName.Placeholder);
            }
        }


        /// <summary>
        /// Auto-capitalizes the first letter of every word.
        /// </summary>
        private string PerformCapitalization(string value, string placeholder)
        {
            // Null, empty and whitespace-only input all become "", so a name field holding only
            // spaces is cleared when it loses focus.
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                return "";
            }
            else
            {
                var realValue = value;

                // When the auto-capitalize app setting is on, with GlobalSettings' default used if
                // it is not stored, the whole name is upper-cased: "mary ann" becomes "MARY ANN".
                if (GlobalSettings.Singleton.GetAppSetting<bool>(GlobalSettings.AutoCapitalizeSettingKeyName, GlobalSettings.DefaultAutoCapitalizeValue))
                {
                    return realValue.ToUpper();
                }
                else
                {
                    // Otherwise only the first character and each character after whitespace is
                    // upper-cased, and the others keep their case. "mary  mcDONALD" becomes "Mary
                    // McDONALD", and hyphenated parts such as "smith-jones" stay "Smith-jones".
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(realValue.Length);
                    sb.Append(char.ToUpper(realValue[0]));

                    for (int i = 1; i < realValue.Length; i++)
                    {
                        char ch = realValue[i];

                        //save off the char to use.
                        if (char.IsWhiteSpace(realValue[i - 1]))
                        {
                            ch = char.ToUpper(ch);
                        }

                        sb.Append(ch);
                    }

                    return sb.ToString();
                }
            }
        }


    }
}
