/*
 * Builds a card for one selected appointment. The top is a header with a color dot, patient and
 * appointment lines and an expand/collapse icon. Below it is a scrollable detail grid with notes,
 * demographics, case, insurance, balance and diagnosis rows. The constructor creates a
 * SelectedAppointmentViewModel from the home page model and sets it as BindingContext first, then
 * wires every control to it by property-name bindings, so the view keeps little state of its own
 * beyond the notes editor and NoteGrid. Boolean view-model properties such as IsCollapseVisible,
 * IsHostOn2024, IsNotHostOn2024, IsOnMedisoft and IsOnMedisoft24Plus decide which sections appear,
 * and two MessagingCenter subscriptions adjust the notes editor from outside after construction.
 */
using System;
using System.ComponentModel;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.ValueConverters;
using ELLERA.Common.ViewModels;
using Common.Controls;
using Xamarin.Forms;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    /// <summary>
    /// Content view whose whole visual tree is built once in the constructor; after that, changes
    /// reach it only through bindings to the view model and through the two message handlers.
    /// </summary>
    class SelectedAppointmentView : ContentView
    {
        /// <summary>
        /// Kept as a field rather than a local because both message handlers run after the
        /// constructor has returned and need to change this editor.
        /// </summary>
        Editor customEditorApptNotes;
        /// <summary>
        /// Public handle on the two-row notes block (caption and Save row, then the 160-unit editor
        /// row); it is assigned during construction and placed in row 3 of the detail grid.
        /// </summary>
        public Grid NoteGrid;

        /// <summary>
        /// Typed view of BindingContext; the as-cast yields null if BindingContext is ever replaced
        /// by an object of another type, so the command lookups below depend on the context set at
        /// the start of the constructor.
        /// </summary>
        SelectedAppointmentViewModel ViewModel
        {
            get
            {
                return BindingContext as SelectedAppointmentViewModel;
            }
        }
        public SelectedAppointmentView(HomePageViewModel pageModel)
        {
            // This must run before anything reads ViewModel, because the toolbar and the two tap
            // recognizers further down take the view model and its CollapseCommand and
            // ExpandCommand directly rather than through bindings.
            BindingContext = new SelectedAppointmentViewModel(pageModel);
            // Color in this file is the helper type aliased at the top and turned into a Forms
            // color with ToFormsColor; that alias is why Xamarin's own Color has to be written out
            // in full wherever it is used.
            BackgroundColor = Color.SelectedAppointmentBackground.ToFormsColor();

            // After a login message from any BaseViewModel, the API key is mapped to a SystemEnum,
            // and only for SystemEnum.YellowfinPM is the notes editor capped at 255 characters.
            // The editor is assigned later in this constructor, so the handler relies on that
            // assignment having happened before the message is sent. Nothing here lowers or clears
            // the cap for other system values.
            MessagingCenter.Subscribe<BaseViewModel>(this, "LoginComplete", (o3) =>
            {
                // The system value is worked out anew each time the message arrives, from whatever
                // key XFApp.dsProvider returns at that moment.
                SystemEnum system = SystemEnumConverter.ApiKeyToSystemEnum(XFApp.dsProvider.GetApiKey());
                if (system == SystemEnum.YellowfinPM)
                {
                    customEditorApptNotes.MaxLength = 255;
                }
            });

            // When a NavigationPage sends this message the notes editor gives up input focus; the
            // null check covers a message that arrives before the editor exists.
            MessagingCenter.Subscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn", (o) =>
            {
                if (customEditorApptNotes != null)
                {
                    customEditorApptNotes.Unfocus();
                }
            });
          
            

            // Root content of the view. Children added later are drawn above earlier ones, which
            // is how the guarantor dialog and the loading overlay come to cover the card.
            RelativeLayout rl = new RelativeLayout();

            // Card frame holding the whole appointment layout; it is positioned further down with
            // a 10-unit inset inside the relative layout.
            Frame frame = new Frame
            {
                OutlineColor = Xamarin.Forms.Color.Black,
                BackgroundColor = global::Xamarin.Forms.Color.FromHex("#FFFFFF"),
                HasShadow = true,

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
            };

            // Header grid: column 0 holds the color dot and column 1 the toolbar across both rows.
            // Device.OnPlatform takes its iOS, Android and WinPhone values in that order, so iOS
            // gets rows of 26 and 31 and the others 24 and 29. Those two rows add up to the header
            // row of mainGrid: 26 + 31 = 57 on iOS and 24 + 29 = 53 elsewhere.
            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(Device.OnPlatform(26,24,24), GridUnitType.Absolute)},
                        new RowDefinition { Height = new GridLength(Device.OnPlatform(31,29,29), GridUnitType.Absolute)},
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(Device.OnPlatform(26,24,24), GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    },
                BackgroundColor = Color.LightBackground.ToFormsColor(),
                ColumnSpacing = 10,
                RowSpacing = 1,
                Padding = new Thickness(5),
                HeightRequest =Device.OnPlatform(52,48,48)
 
            };
            
            // The toolbar receives the view model object itself; the three booleans are passed
            // positionally to LRCToolbarView. Content goes into its left and right slots through
            // AddToobarView below, in the order the calls are made.
            LRCToolbarView<SelectedAppointmentViewModel> toolbarView = new LRCToolbarView<SelectedAppointmentViewModel>(ViewModel, true, false, true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                
            };
            // Matches the header grid background so the toolbar does not stand out as a separate
            // band.
            toolbarView.BackgroundColor = Color.LightBackground.ToFormsColor();

            // Dot size and corner radius per platform. On iOS the radius 13 is half of the 26-unit
            // size and on WinPhone 12 is half of 24; Android passes 24 for a 24-unit box.
            double rbViewWidthHeight = Device.OnPlatform(iOS: 26, Android: 24, WinPhone: 24);
            double rbViewCornerRadius = Device.OnPlatform(iOS: 13, Android: 24, WinPhone: 12);
            RoundedBoxView rbViewColor = new RoundedBoxView { WidthRequest = rbViewWidthHeight, HeightRequest = rbViewWidthHeight, CornerRadius = rbViewCornerRadius };

            // Binding for the rb color, which tied to appointment color
            rbViewColor.SetBinding(BoxView.ColorProperty, new Binding("AppointmentColor", converter: new AppointmentColorConverter()));
            // Visibility is bound separately from the color binding above, so the view model can
            // hide the dot through IsRBVVisible without touching AppointmentColor.
            rbViewColor.SetBinding(View.IsVisibleProperty, "IsRBVVisible");
            // Grid.Children.Add(view, left, right, top, bottom) uses exclusive right and bottom
            // edges, so 0, 1, 0, 1 puts the dot in column 0 of row 0 only.
            grid.Children.Add(rbViewColor, 0, 1, 0, 1);


            // Three text colors used throughout: the primary color for headings, names and the
            // first appointment line, a second color for the age and the second appointment line,
            // and grey for the values in the detail section.
            Xamarin.Forms.Color foreText = Color.PrimaryTextColor.ToFormsColor();
            Xamarin.Forms.Color secondForeText = Color.AddPatientRadioButtonColor.ToFormsColor();
            Xamarin.Forms.Color thirdForeText = Color.GreyTextColor.ToFormsColor();

            // Left block of the toolbar: patient name above patient age, both bold medium text
            // that truncates at the tail instead of wrapping.
            Label nameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            nameLabel.SetBinding(Label.TextProperty, "PatientName");


            Label ageLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = secondForeText, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            ageLabel.SetBinding(Label.TextProperty, "PatientAge");


            StackLayout patientDetailsLayout = new StackLayout
            {
                Children =
                {
                    nameLabel,
                    ageLabel
                }
            };

            // The patient block goes into the left slot; the appointment block and both toggle
            // icons are then added to the right slot.
            toolbarView.AddToobarView(patientDetailsLayout, LRCPosition.Left);

            // Right-aligned pair of appointment summary lines bound to ApptDetail and ApptDetail2,
            // stacked in the same way as the name and age on the left.
            Label apptDetail = new Label { LineBreakMode = LineBreakMode.TailTruncation, Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            apptDetail.SetBinding(Label.TextProperty, "ApptDetail");


            Label apptDetail2 = new Label { LineBreakMode = LineBreakMode.TailTruncation, Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = secondForeText, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            apptDetail2.SetBinding(Label.TextProperty, "ApptDetail2");

            StackLayout apptDetails = new StackLayout
            {
                Children =
                {
                    apptDetail,
                    apptDetail2
                }
            };

            toolbarView.AddToobarView(apptDetails, LRCPosition.Right);



            // Shown while the details are open (IsCollapseVisible true), and tapping it runs
            // CollapseCommand. OnPlatform hands every platform the same file here, and the height
            // matches the dot size so the header stays level.
            Image expandedImage = new Image { Source = Device.OnPlatform(iOS: ImageSource.FromFile("pc_open.png"), Android: ImageSource.FromFile("pc_open.png"), WinPhone: ImageSource.FromFile("pc_open.png")), VerticalOptions = LayoutOptions.Start, HeightRequest = rbViewWidthHeight };
            expandedImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.CollapseCommand });
            expandedImage.SetBinding(Image.IsVisibleProperty, "IsCollapseVisible");

            toolbarView.AddToobarView(expandedImage, LRCPosition.Right);

            // Shown when IsCollapseVisible is false, through ReverseBooleanConverter, and tapping
            // it runs ExpandCommand. Because both icons read the same property with opposite
            // sense, one of the two is visible at any time.
            Image collapsedImage = new Image { Source = Device.OnPlatform(iOS: ImageSource.FromFile("pc_closed.png"), Android: ImageSource.FromFile("pc_closed.png"), WinPhone: ImageSource.FromFile("pc_closed.png")), VerticalOptions = LayoutOptions.Start, HeightRequest = rbViewWidthHeight };
            collapsedImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.ExpandCommand });
            collapsedImage.SetBinding(Image.IsVisibleProperty, new Binding("IsCollapseVisible", converter: new ReverseBooleanConverter()));

            toolbarView.AddToobarView(collapsedImage, LRCPosition.Right);
            // Left 1, right 2, top 0, bottom 2: the toolbar fills column 1 across both header
            // rows.
            grid.Children.Add(toolbarView, 1, 2, 0, 2);


            // Expanded section
            Grid expandedGrid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,

                RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto}
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    },
                BackgroundColor = Color.LightBackground.ToFormsColor(),
                ColumnSpacing = 10,
                RowSpacing = 1,
                Padding = new Thickness(5),
            };

            // The detail grid shares IsCollapseVisible with the open icon, so the details and that
            // icon appear and disappear together.
            expandedGrid.SetBinding(View.IsVisibleProperty, "IsCollapseVisible");

            // Each detail cell below follows one pattern: a vertical stack with a bold heading at
            // index 0 and a grey value label at index 1, whose Text is then bound by casting
            // Children[1]. Reordering or inserting children before the value label would make
            // these index casts bind the wrong label.
            StackLayout apptReason = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, Text = "Appointment Reason", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, TextColor = thirdForeText}
                }
            };
            ((Label)apptReason.Children[1]).SetBinding(Label.TextProperty, "ApptReason");
            // Row 0 holds reason, status and resource in columns 0, 1 and 2.
            expandedGrid.Children.Add(apptReason, 0, 0);

            StackLayout apptStatus = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, Text = "Appointment Status", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, TextColor = thirdForeText}
                }
            };
            ((Label)apptStatus.Children[1]).SetBinding(Label.TextProperty, "ApptStatus");
            expandedGrid.Children.Add(apptStatus, 1, 0);

            StackLayout apptResource = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, Text = "Resource", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, TextColor = thirdForeText  }
                }
            };
            ((Label)apptResource.Children[1]).SetBinding(Label.TextProperty, "ResourceName");
            expandedGrid.Children.Add(apptResource, 2, 0);

            StackLayout apptProvider = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Provider", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText }
                }
            };
            ((Label)apptProvider.Children[1]).SetBinding(Label.TextProperty, "ProviderName");
            // Row 1 starts with the provider in column 0.
            expandedGrid.Children.Add(apptProvider, 0, 1);

            StackLayout apptReferringProvider = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, Text = "Referring Provider", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText , XAlign= TextAlignment.Start },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText }
                }
            };
            ((Label)apptReferringProvider.Children[1]).SetBinding(Label.TextProperty, "ReferringProviderName");
            // Left 1, right 3: the referring provider spans columns 1 and 2 of row 1, giving the
            // longer name more room.
            expandedGrid.Children.Add(apptReferringProvider, 1, 3, 1, 2);

            // A long run of underscores used as a divider line; the labels holding it use NoWrap,
            // so the text is cut at the grid edge instead of wrapping onto a second line.
            string EOL = "_______________________________________________________________________________________________________________________________________________________________________________";

            Label apptEOLLine = new Label { LineBreakMode = LineBreakMode.NoWrap, TextColor = thirdForeText, Text = EOL };
            // First divider, spanning all three columns of row 2.
            expandedGrid.Children.Add(apptEOLLine, 0, 3, 2, 3);          
          

            // Pieces of the notes header: the Notes caption, and a small red label bound to
            // UnableToSaveReason that sits just left of the Save button.
            Label notesPills = new Label { Text = "Notes", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, VerticalTextAlignment = TextAlignment.Center };
            Label lastSeenDaysAgo = new Label { Font = Font.SystemFontOfSize(NamedSize.Small, FontAttributes.None), TextColor = Color.RedInformation.ToFormsColor(), VerticalTextAlignment = TextAlignment.Center};
            lastSeenDaysAgo.SetBinding(Label.TextProperty, "UnableToSaveReason");

            // Both the enabled state and the command are bound, so the view model decides when a
            // note can be saved and what saving does.
            Button NotesSaveButton = new Button { Text = " Save Note ", HeightRequest = 35, Padding = new Thickness(0) };
            NotesSaveButton.SetBinding(Button.IsEnabledProperty, "IsNotesSaveEnabled");
            NotesSaveButton.SetBinding(Button.CommandProperty, "NotesSaveCommand");

            // A 1-unit border is set on the button only when running on iOS; the same is done for
            // both balance buttons further down.
            if (Device.RuntimePlatform == Device.iOS)
            {
                NotesSaveButton.BorderWidth = 1;
            }

            // EndAndExpand pushes the red message and the Save button to the right end of the
            // notes header row.
            StackLayout Sl = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };
            Sl.Children.Add(lastSeenDaysAgo);
            Sl.Children.Add(NotesSaveButton);

            // The editor is set to resize with its text, but its row in NoteGrid is fixed at 160
            // units, so the space it gets stays 160 high.
            customEditorApptNotes = new Editor
            {
                AutoSize = EditorAutoSizeOption.TextChanges,
                TextColor = foreText,
                BackgroundColor = Color.LightBackground.ToFormsColor()
            };
            // Editor.Text binds two-way by default in Xamarin.Forms, so typed text flows back into
            // ApptNotes where the save command can read it.
            customEditorApptNotes.SetBinding(Editor.TextProperty, "ApptNotes");


            // Notes block: row 0 has auto height for the caption and Save row, row 1 is 160 units
            // for the editor; column 0 sizes to the caption and column 1 takes the remaining
            // width.
            NoteGrid = new Grid
            {
                RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = new GridLength(160, GridUnitType.Absolute)},
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto},
                        new ColumnDefinition { Width = GridLength.Star},
                    },
                RowSpacing = 0
             };

            // Caption in the left column, message and Save button in the right column of the
            // header row.
            NoteGrid.Children.Add(notesPills, 0, 0);
            NoteGrid.Children.Add(Sl, 1, 0);
            // Left 0, right 2: the editor spans both columns of row 1.
            NoteGrid.Children.Add(customEditorApptNotes, 0, 2, 1, 2);
            // The notes block spans all three columns of row 3 in the detail grid.
            expandedGrid.Children.Add(NoteGrid, 0, 3, 3, 4);

            // Demographic rows 5 and 6: date of birth and gender in column 0, the address block in
            // column 1 over both rows, home and mobile phone in column 2.
            StackLayout DOBLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Date of Birth", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, XAlign= TextAlignment.Start  },
                    new Label { XAlign = TextAlignment.Start, TextColor = thirdForeText}
                }
            };
            ((Label)DOBLayout.Children[1]).SetBinding(Label.TextProperty, "DOB");            
            expandedGrid.Children.Add(DOBLayout, 0,5);


            StackLayout AddressLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Address", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)AddressLayout.Children[1]).SetBinding(Label.TextProperty, "Address1");

            // Extra address lines are appended after the heading and first line, so the stack
            // reads heading, Address1, Address2, CityState, Zip. Address2 and Zip get their
            // visibility from their own text through EmptyStringToBooleanConverter, while
            // CityState has no visibility binding.
            Label Address2 = new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText };
            Address2.SetBinding(Label.TextProperty, "Address2");
            Address2.SetBinding(View.IsVisibleProperty, new Binding("Address2", converter: new EmptyStringToBooleanConverter()));
           
           Label CityState = new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText };
            CityState.SetBinding(Label.TextProperty, "CityState");

            Label Zip = new Label() { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText };
            Zip.SetBinding(Label.TextProperty, "Zip");
            Zip.SetBinding(View.IsVisibleProperty, new Binding("Zip", converter: new EmptyStringToBooleanConverter()));

            AddressLayout.Children.Add(Address2);
            AddressLayout.Children.Add(CityState);
            AddressLayout.Children.Add(Zip);

            // Left 1, right 2, top 5, bottom 7: column 1 across rows 5 and 6, since up to four
            // address lines can be taller than one cell.
            expandedGrid.Children.Add(AddressLayout, 1, 2, 5, 7);

            StackLayout HomePhLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Home Phone", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, XAlign = TextAlignment.Start, YAlign = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation},
                    new Label { XAlign = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText }}
            };
            ((Label)HomePhLayout.Children[1]).SetBinding(Label.TextProperty, "Phone");
            // Home phone in column 2 of row 5, beside the address block.
            expandedGrid.Children.Add(HomePhLayout, 2,5);


            StackLayout GenderLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Gender", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, XAlign= TextAlignment.Start },
                    new Label {  XAlign = TextAlignment.Start, TextColor = thirdForeText }
                }
            };
            ((Label)GenderLayout.Children[1]).SetBinding(Label.TextProperty, "Gender");
            // Gender sits below date of birth in column 0 of row 6.
            expandedGrid.Children.Add(GenderLayout, 0, 6);


            StackLayout MobileLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Mobile", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, XAlign= TextAlignment.Start },
                    new Label { XAlign = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText }
                }
            };
            ((Label)MobileLayout.Children[1]).SetBinding(Label.TextProperty, "Cell");
            // Mobile sits below home phone in column 2 of row 6.
            expandedGrid.Children.Add(MobileLayout, 2,6);

            Label dobEOLLine = new Label { LineBreakMode = LineBreakMode.NoWrap, TextColor = thirdForeText};
            dobEOLLine.Text = EOL;

            // Second divider, across all columns of row 7, closing the demographics section.
            expandedGrid.Children.Add(dobEOLLine, 0, 3, 7, 8);

            // Case number and description fill row 8 and are shown only while IsOnMedisoft24Plus
            // is true.
            StackLayout CaseNoLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Case Number", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText }
                }
            };
           

            ((Label)CaseNoLayout.Children[1]).SetBinding(Label.TextProperty, "CaseNo");
            expandedGrid.Children.Add(CaseNoLayout, 0, 8);
            CaseNoLayout.SetBinding(View.IsVisibleProperty, "IsOnMedisoft24Plus");



            StackLayout CaseDescLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Case Description", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText }
                }
            };
            ((Label)CaseDescLayout.Children[1]).SetBinding(Label.TextProperty, "CaseDesc");
            // Left 1, right 3: the case description spans columns 1 and 2 of row 8.
            expandedGrid.Children.Add(CaseDescLayout, 1, 3, 8, 9);
            CaseDescLayout.SetBinding(View.IsVisibleProperty, "IsOnMedisoft24Plus");


            // Row 9 holds two sets of cells in the same grid positions: these bound to
            // IsHostOn2024, and the Insurance, copay and balance set further down bound to
            // IsNotHostOn2024. Only one set shows when the view model keeps the two flags
            // opposite; with both true the cells would draw over each other.
            StackLayout PrimaryInsLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Primary Ins", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label {  LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)PrimaryInsLayout.Children[1]).SetBinding(Label.TextProperty, "PrimaryInsurance");
            expandedGrid.Children.Add(PrimaryInsLayout, 0, 9);
            PrimaryInsLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");


            // Policy-number cells have no fixed heading. The heading text comes from PolicyLabel,
            // and the same property serves the primary, secondary and tertiary policy columns.
            StackLayout PrimaryPolicyNoLayout = new StackLayout { Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label {  Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)PrimaryPolicyNoLayout.Children[0]).SetBinding(Label.TextProperty, "PolicyLabel");
            ((Label)PrimaryPolicyNoLayout.Children[1]).SetBinding(Label.TextProperty, "PrimaryPolicyNo");
          
            expandedGrid.Children.Add(PrimaryPolicyNoLayout, 1, 9);
            PrimaryPolicyNoLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");


            StackLayout CoPayLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Copay", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, XAlign = TextAlignment.Start, YAlign = TextAlignment.Start },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText }

                }
            };
            ((Label)CoPayLayout.Children[1]).SetBinding(Label.TextProperty, "CoPay");
            // Copay goes in column 2 of row 9 in the IsHostOn2024 layout; the alternate layout
            // moves it to column 1.
            expandedGrid.Children.Add(CoPayLayout, 2, 9);
            CoPayLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");



            // Row 10: secondary insurance, its policy number, and the guarantor balance in column
            // 2.
            StackLayout SecondaryInsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Secondary Ins", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)SecondaryInsLayout.Children[1]).SetBinding(Label.TextProperty, "SecondaryInsurance");
            expandedGrid.Children.Add(SecondaryInsLayout, 0, 10);
            SecondaryInsLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");

            StackLayout SecondaryPolicyNoLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label {  Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)SecondaryPolicyNoLayout.Children[0]).SetBinding(Label.TextProperty, "PolicyLabel");
            ((Label)SecondaryPolicyNoLayout.Children[1]).SetBinding(Label.TextProperty, "SecondaryPolicyNo");
            expandedGrid.Children.Add(SecondaryPolicyNoLayout, 1, 10);
            SecondaryPolicyNoLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");
            // Create guarantor balance line for medisoft users
            StackLayout balanceLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Guarantor Balance", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText , XAlign= TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation},
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText } // Fill with appointment balance
                }
            };
            ((Label)balanceLayout.Children[1]).SetBinding(Label.TextProperty, "Balance");
            ((Label)balanceLayout.Children[1]).SetBinding(View.IsVisibleProperty, "IsNotOnMedisoft");
            // The balance shows either as text or as a button: the value label at index 1 shows
            // while IsNotOnMedisoft is true, this button while IsOnMedisoft is true, and tapping
            // the button runs GuarantorDetailsSelectionCommand.
            Button guarantorBalanceButton = new Button { HeightRequest = 35, Font = Font.SystemFontOfSize(NamedSize.Small, FontAttributes.None) }; // Fill with appointment balance
            if (Device.RuntimePlatform == Device.iOS)
            {
                guarantorBalanceButton.BorderWidth = 1;
            }
            guarantorBalanceButton.SetBinding(Button.TextProperty, "Balance");
            guarantorBalanceButton.SetBinding(View.IsVisibleProperty, "IsOnMedisoft");
            guarantorBalanceButton.SetBinding(Button.CommandProperty, "GuarantorDetailsSelectionCommand");
            // Appended after the value label, so the stack reads heading, balance text, balance
            // button.
            balanceLayout.Children.Add(guarantorBalanceButton);
            expandedGrid.Children.Add(balanceLayout, 2, 10);
            // The outer stack's visibility wins over the inner bindings: when IsHostOn2024 is
            // false neither the balance text nor the button shows, whatever IsOnMedisoft says.
            balanceLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");

            // Row 11: tertiary insurance and its policy number; column 2 of this row stays empty.
            StackLayout TertiaryInsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Tertiary Ins", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)TertiaryInsLayout.Children[1]).SetBinding(Label.TextProperty, "TertiaryInsurance");
            expandedGrid.Children.Add(TertiaryInsLayout, 0, 11);
            TertiaryInsLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");

            StackLayout TertiaryPolicyNoLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label {  Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)TertiaryPolicyNoLayout.Children[0]).SetBinding(Label.TextProperty, "PolicyLabel");
            ((Label)TertiaryPolicyNoLayout.Children[1]).SetBinding(Label.TextProperty, "TertiaryPolicyNo");
            expandedGrid.Children.Add(TertiaryPolicyNoLayout, 1, 11);
            TertiaryPolicyNoLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");

            
            // Third divider in row 12, hidden together with the insurance section when
            // IsHostOn2024 is false.
            Label insuranceEOLLine = new Label { LineBreakMode = LineBreakMode.NoWrap, TextColor = thirdForeText, Text = EOL };
            expandedGrid.Children.Add(insuranceEOLLine, 0, 3, 12, 13 );
            insuranceEOLLine.SetBinding(View.IsVisibleProperty, "IsHostOn2024");

            // Row 13 carries only the Diagnosis heading; the codes themselves are in the list
            // placed in row 14.
            StackLayout DiagnosislLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Diagnosis", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText }
                }
            };
            expandedGrid.Children.Add(DiagnosislLayout, 0, 13);
            DiagnosislLayout.SetBinding(View.IsVisibleProperty, "IsHostOn2024");

            // Row template for the diagnosis list: one 20-unit row with four columns, Number (18
            // units, right-aligned), Code (75 units), Description (remaining width,
            // tail-truncated) and IsSelectedStatus (auto width). The 20-unit row matches the
            // list's RowHeight, so cells are not clipped or padded.
            DataTemplate dataTempalte = new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute)},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(18, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(75, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)},
                        new ColumnDefinition { Width = GridLength.Auto},
                    },
                    ColumnSpacing = Device.Idiom == TargetIdiom.Phone ? 8 : 10,
                    RowSpacing = 1,
                    Padding = new Thickness(0)
                };

                // On phones each text label drops to the Small named size and the column spacing
                // drops from 10 to 8, leaving more width for the description column.
                Label num = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.End };
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    num.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                }
                num.SetBinding(Label.TextProperty, "Number");
                grid.Children.Add(num, 0, 0);

                Label code = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.Start };
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    code.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                }
                code.SetBinding(Label.TextProperty, "Code");
                grid.Children.Add(code, 1, 0);

                Label description = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    description.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                }
                description.SetBinding(Label.TextProperty, "Description");
                grid.Children.Add(description, 2, 0);

                // The status column shows the item's IsSelectedStatus text in blue at the Large
                // named size within a 20-unit width.
                Label labelIsSelectedStatus = new Label { WidthRequest = 20, TextColor = Xamarin.Forms.Color.Blue, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), VerticalOptions = LayoutOptions.Center };
                labelIsSelectedStatus.SetBinding(Label.TextProperty, "IsSelectedStatus");
                grid.Children.Add(labelIsSelectedStatus, 3, 0);

                // Every call of the template builds fresh controls and wraps them in a ViewCell,
                // the cell type ListView templates return.
                ViewCell viewCell = new ViewCell
                {
                    View = grid
                };
                return viewCell;
            });

            // Diagnosis list whose items come from DiagnosesList; each item supplies Number, Code,
            // Description and IsSelectedStatus for the template above.
            MultiSelectListView chargeList = new MultiSelectListView()
            {
                BackgroundColor = Xamarin.Forms.Color.White,
                RowHeight = 20,
                ItemTemplate = dataTempalte
            };

            chargeList.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "DiagnosesList");
            // Disabling the list stops the rows from reacting to taps, so it only displays the
            // diagnoses and their status marks.
            chargeList.IsEnabled = false;
            // Fixed 250-unit height: at 20 units a row that is room for 12 full rows (250 / 20 =
            // 12.5).
            chargeList.HeightRequest = 250;

            // Spans all three columns of row 14 and, like the rest of the insurance section, needs
            // IsHostOn2024.
            expandedGrid.Children.Add(chargeList, 0, 3, 14, 15);
            chargeList.SetBinding(View.IsVisibleProperty, "IsHostOn2024");


            // Alternate row 9 used when IsNotHostOn2024 is true: one Insurance cell showing
            // PrimaryInsurance in column 0, copay in column 1 and the balance in column 2, with no
            // policy columns or diagnosis list.
            StackLayout DoesNotHaveLast24LComfort = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Insurance", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)DoesNotHaveLast24LComfort.Children[1]).SetBinding(Label.TextProperty, "PrimaryInsurance");
            expandedGrid.Children.Add(DoesNotHaveLast24LComfort, 0, 9);
            DoesNotHaveLast24LComfort.SetBinding(View.IsVisibleProperty, "IsNotHostOn2024");


            StackLayout DoesNotHaveLast24LComfortCoPayLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Copay", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText, XAlign = TextAlignment.Start, YAlign = TextAlignment.Start },
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)DoesNotHaveLast24LComfortCoPayLayout.Children[1]).SetBinding(Label.TextProperty, "CoPay");
            expandedGrid.Children.Add(DoesNotHaveLast24LComfortCoPayLayout, 1, 9);
            DoesNotHaveLast24LComfortCoPayLayout.SetBinding(View.IsVisibleProperty, "IsNotHostOn2024");



            StackLayout DoesNotHaveLast24LComfortBalanceLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Guarantor Balance", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), TextColor = foreText , XAlign= TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation},
                    new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText } // Fill with appointment balance
                }
            };
            ((Label)DoesNotHaveLast24LComfortBalanceLayout.Children[1]).SetBinding(Label.TextProperty, "Balance");
            ((Label)DoesNotHaveLast24LComfortBalanceLayout.Children[1]).SetBinding(View.IsVisibleProperty, "IsNotOnMedisoft");
            // Same text-or-button balance pattern as row 10, but this button runs
            // GuarantorDetailsSelection1Command, so the view model can tell the two balance
            // buttons apart.
            Button DoesNotHaveLast24LComfortGuarantorBalanceButton = new Button { HeightRequest = 35, Font = Font.SystemFontOfSize(NamedSize.Small, FontAttributes.None) }; // Fill with appointment balance
            if (Device.RuntimePlatform == Device.iOS)
            {
                DoesNotHaveLast24LComfortGuarantorBalanceButton.BorderWidth = 1;
            }
            DoesNotHaveLast24LComfortGuarantorBalanceButton.SetBinding(Button.TextProperty, "Balance");
            DoesNotHaveLast24LComfortGuarantorBalanceButton.SetBinding(View.IsVisibleProperty, "IsOnMedisoft");
            DoesNotHaveLast24LComfortGuarantorBalanceButton.SetBinding(Button.CommandProperty, "GuarantorDetailsSelection1Command");
            DoesNotHaveLast24LComfortBalanceLayout.Children.Add(DoesNotHaveLast24LComfortGuarantorBalanceButton);
            // Column 2 of row 9, the same cell the IsHostOn2024 copay uses; the opposite
            // visibility bindings keep them apart.
            expandedGrid.Children.Add(DoesNotHaveLast24LComfortBalanceLayout, 2, 9);
            DoesNotHaveLast24LComfortBalanceLayout.SetBinding(View.IsVisibleProperty, "IsNotHostOn2024");


            // The detail grid scrolls inside this ScrollView; with IsClippedToBounds false,
            // content is not cut off at the scroll view's own edges.
            ScrollView expandedLayout = new ScrollView
            {
                Content = expandedGrid,
                IsClippedToBounds = false
            };


            // Outer grid inside the frame: row 0 is the header at 57 units on iOS and 53
            // elsewhere, matching the header grid's two rows; row 1 holds the detail scroll view
            // at auto height.
            Grid mainGrid = new Grid
            {
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(Device.OnPlatform(57,53,53), GridUnitType.Absolute)},
                        new RowDefinition { Height = GridLength.Auto}
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}                        
                    },
                BackgroundColor = Color.LightBackground.ToFormsColor(),
                ColumnSpacing = 10,
                RowSpacing = 1,
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.Start
            };

            // Header in row 0 and scrollable details in row 1; collapsing only hides what is in
            // row 1, so the header stays in place.
            mainGrid.Children.Add(grid, 0, 0);
            mainGrid.Children.Add(expandedLayout, 0, 1);


            frame.Content = mainGrid;

            // The frame is inset 10 units from the left, starts at the top, and is 20 units
            // narrower and 20 shorter than the layout; for a 400 by 600 layout it covers x 10 to
            // 390 and y 0 to 580.
            rl.Children.Add(frame, Constraint.Constant(10), Constraint.Constant(0), Constraint.RelativeToParent((parent) => parent.Width - 20), Constraint.RelativeToParent((parent) => parent.Height-20));

            //// Dialog for guarantor list
            DialogGuarantorListView diagGuarantorView = new DialogGuarantorListView("GuarantorListDialogViewModel");

            // The guarantor dialog is clipped to its own bounds and sized from the relative
            // layout's Bounds, so it is laid over the card rather than beside it.
            diagGuarantorView.IsClippedToBounds = true;

            // Added after the frame, so the dialog draws above the card.
            rl.Children.Add(diagGuarantorView, () => rl.Bounds);


            // Add loading here
            StackLayout loading = new PleaseWaitView(this.BindingContext as BaseViewModel, "Loading Data");
            // The loading overlay gets the view model as a BaseViewModel (null if it is not one)
            // and is stretched to the layout's full width and height; as the last child it sits
            // above both the card and the dialog.
            rl.Children.Add(loading, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => parent.Width), Constraint.RelativeToParent((parent) => parent.Height));

            // Assigning Content last attaches the finished tree to the view in one step.
            Content = rl;
        }



        /// <summary>
        /// Builds a horizontal pair of grey labels, a fixed line-number text and a value bound to
        /// the given property name, with 3 units of right margin to separate it from a neighbor.
        /// </summary>
        StackLayout CreateDiagnosisCode(string lineNumber, string bindingProperty)
        {
            Xamarin.Forms.Color thirdForeText = Color.GreyTextColor.ToFormsColor();
            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 3, 0),
                Children =
                {
                  new Label{ Text = lineNumber, LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText ,},
                  new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)stack.Children[1]).SetBinding(Label.TextProperty, bindingProperty);

            return stack;
        }

        /// <summary>
        /// Builds a vertical stack holding one grey, tail-truncated label whose text is bound to
        /// the given property name.
        /// </summary>
        StackLayout CreateDiagnosisDesc(string bindingProperty)
        {
            Xamarin.Forms.Color thirdForeText = Color.GreyTextColor.ToFormsColor();
            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                  new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = thirdForeText}
                }
            };
            ((Label)stack.Children[0]).SetBinding(Label.TextProperty, bindingProperty);

            return stack;
        }

    }
}
