/*
 * Builds the demographics section of the patient intake form as one vertical StackLayout of
 * question-and-answer rows, ending with a button that moves on to the next section. Each row is a
 * horizontal StackLayout with a LeftFrame holding the question on the left and a RightFrame
 * holding captions plus entries or pickers on the right. Text entries bind two-way to properties
 * of SelectedPatient, while pickers bind to selection and list properties on the view model
 * itself. Every input is wired to the page's shared focus handlers, and text entries also share
 * OnTextChanged. Sys sets several length limits and decides whether the country entry and the "how
 * did you hear" row are shown.
 */
using System.Linq;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Services;
using ELLERA.Common.ViewModels;
using Common.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Color = ELLERA.Common.Helpers.Color;
using ListView = Xamarin.Forms.ListView;
using ToolbarItem = Xamarin.Forms.ToolbarItem;

namespace ELLERA.Common.Pages
{
	internal partial class PatientIntakePage : BaseContentPage
	{
		/// <summary>
		/// Creates a new control tree on each call and keeps nothing in fields, so the page reaches
		/// these controls only through their bindings and event handlers. The order of the Add
		/// calls on dataStack is the display order from top to bottom: welcome, name, address,
		/// phones, birth date, gender, SSN, email, relationship, ethnicity, race, language,
		/// referral, the Practice-only "heard about" row, then the button. The bindings below
		/// resolve against whatever BindingContext the returned stack inherits after the caller
		/// places it in the page.
		/// </summary>
		private StackLayout BuildDemographicsInformation()
		{
			// No Orientation is set, so this uses the StackLayout default of vertical and each
			// finished row lands below the one added before it.
			var dataStack = new StackLayout();
			// The welcome frame sets no Padding and no WidthRequest, unlike the question frames
			// below, and it goes straight into dataStack rather than into a horizontal row. It
			// therefore has no paired answer frame. Black is written as Xamarin.Forms.Color.Black
			// because the file's using alias makes plain Color refer to the helper Color type,
			// which is converted with ToFormsColor wherever a Forms color is needed.
			var label = new LeftFrame
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                Content =
                                    new Label
                                        {
                                            Text = "Hello and welcome.  I will be asking you some questions to help fill in the information we require.",
                                            Font = Font.SystemFontOfSize(QuestionFontSize),
											TextColor = QuestionFontColor.ToFormsColor()
                                        },
                                HasShadow = true,
                                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                OutlineColor = Xamarin.Forms.Color.Black
                            };

			// Added first so the greeting sits above every question row.
			dataStack.Children.Add(label);

			// Every question row follows this template: horizontal orientation so the question and
			// answer frames sit side by side, and a Padding of 10 on all four sides so
			// neighbouring rows are spaced apart. IsVisible is not set on this row, but the later
			// rows set it to true, which is the same as the default.
			StackLayout dataRow = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 10
			};

			// The fixed WidthRequest of 300 is shared by every question frame in this method.
			// Because of that, the answer frames begin at the same horizontal position in each row
			// whatever the question length.
			var label1 = new LeftFrame
                         {
                             HorizontalOptions = LayoutOptions.Start,
                             Content =
                                 new Label
									 {
										 Text = "Can you please tell us your full name?",
										 Font = Font.SystemFontOfSize(QuestionFontSize),
										 TextColor = QuestionFontColor.ToFormsColor()
										 ,
									 },
                             Padding = QuestionPadding,
                             HasShadow = true,
                             OutlineColor = Xamarin.Forms.Color.Black,
                             BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                             WidthRequest = 300
                         };

			// The question frame is added before the answer frame. In a horizontal stack, swapping
			// these two Add calls would move the question to the right side.
			dataRow.Children.Add(label1);

			// Answer captions use AnswerFontSize and AnswerFontColor rather than the question
			// values, so answer text looks different from the question text on the left.
			var label1Answer1Label = new Label
				                     {
					                     Text = "First Name",
					                     Font = Font.SystemFontOfSize(AnswerFontSize),
										 TextColor = AnswerFontColor.ToFormsColor()
				                     };
			// The ternary sets the limit to 20 characters when Sys is Case and to 15 for any other
			// value, including Practice. For example, an 18-letter first name fits under Case but
			// not under Practice.
			var label1Answer1 = new ExtendedEntry
                                {
                                    Keyboard = Keyboard.Default,
                                    Placeholder = "First Name (required)",
                                    WidthRequest = 250,
                                    MaxLength = Sys == SystemEnum.Case ? 20 : 15
                                };
			// Every ExtendedEntry in this method subscribes to the same three handlers, so one set
			// of page methods serves all fields and tells them apart by the sender.
			// Entry.TextChanged fires on any change to Text, so OnTextChanged can run when the
			// binding loads a value as well as when the user types.
			label1Answer1.Focused += OnControlReceivedFocus;
			label1Answer1.Unfocused += OnControlLoseFocus;
			label1Answer1.TextChanged += OnTextChanged;
			// The path "SelectedPatient.FirstName" is built from nameof, so renaming either
			// property causes a compile error instead of a silent binding failure. nameof only
			// checks that the names exist, though; at run time the path is resolved against the
			// inherited BindingContext. TwoWay means typing writes into the patient object, and
			// patient changes that raise property-change notifications update the entry.
			label1Answer1.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.FirstName), BindingMode.TwoWay));

			var label1Answer2Label = new Label
				                     {
					                     Text = "Middle",
					                     Font = Font.SystemFontOfSize(AnswerFontSize),
										 TextColor = AnswerFontColor.ToFormsColor()
				                     };
			// The middle-name limit of 25 does not depend on Sys, and unlike first and last name
			// the placeholder does not mark it as required.
			var label1Answer2 = new ExtendedEntry
                                {
                                    Keyboard = Keyboard.Default,
                                    Placeholder = "Name or Initial",
                                    WidthRequest = 250,
                                    MaxLength = 25
                                };
			label1Answer2.Focused += OnControlReceivedFocus;
			label1Answer2.Unfocused += OnControlLoseFocus;
			label1Answer2.TextChanged += OnTextChanged;
			// Bound the same way as the first name, but to MiddleName.
			label1Answer2.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.MiddleName), BindingMode.TwoWay));

			var label1Answer3Label = new Label
				                     {
					                     Text = "Last Name",
					                     Font = Font.SystemFontOfSize(AnswerFontSize),
										 TextColor = AnswerFontColor.ToFormsColor()
				                     };
			// The last-name limit of 20 is the same for every Sys, even though the first-name
			// limit varies.
			var label1Answer3 = new ExtendedEntry
                                {
                                    Keyboard = Keyboard.Default,
                                    Placeholder = "Last Name (required)",
                                    WidthRequest = 250,
                                    MaxLength = 20
                                };
			label1Answer3.Focused += OnControlReceivedFocus;
			label1Answer3.Unfocused += OnControlLoseFocus;
			label1Answer3.TextChanged += OnTextChanged;
			// Binds to LastName on SelectedPatient, with the same two-way behaviour as the other
			// name fields.
			label1Answer3.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.LastName), BindingMode.TwoWay));

			RightFrame rightFrame;
			// Inside the answer frame, the vertical StackLayout shows each caption directly above
			// its entry, in three pairs. HorizontalOptions End pushes the frame toward the right
			// edge of the row, opposite the Start-aligned question frame.
			dataRow.Children.Add(rightFrame = new RightFrame
                                              {
                                                  Content =
                                                      new StackLayout
                                                          {
                                                              Children =
																	  {
																		  label1Answer1Label,
																		  label1Answer1,
																		  label1Answer2Label,
																		  label1Answer2,
																		  label1Answer3Label,
																		  label1Answer3
																	  }
                                                          },
                                                  Padding = AnswerPadding,
                                                  BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                  HasShadow = true,
                                                  OutlineColor = Xamarin.Forms.Color.Black,
                                                  HorizontalOptions = LayoutOptions.End
                                              }
						);
			// The finished name row is added to the section below the welcome frame.
			dataStack.Children.Add(dataRow);

			// Starts the address row, using the same horizontal template and padding of 10 as the
			// name row.
			StackLayout dataRow2 = new StackLayout()
								   {
									   Orientation = StackOrientation.Horizontal,
									   Padding = 10,
									   IsVisible = true
								   };

			// This question frame has the same width of 300 and the same colours as the name
			// question, so the address row lines up with the rows above it.
			var addressLabel = new LeftFrame
                               {
                                   HorizontalOptions = LayoutOptions.Start,
                                   Content =
                                       new Label
										   {
											   Text = "What is your address?",
											   Font = Font.SystemFontOfSize(QuestionFontSize),
											   TextColor = QuestionFontColor.ToFormsColor()
										   },
                                   Padding = QuestionPadding,
                                   BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                   HasShadow = true,
                                   OutlineColor = Xamarin.Forms.Color.Black,
                                   WidthRequest = 300,
                               };
			// Again the question frame goes first, so it appears on the left.
			dataRow2.Children.Add(addressLabel);

			// The whole address block has only this one caption. The street, city, state, zip and
			// country entries below are identified only by their placeholders.
			var addressAnswer1Label = new Label
				                      {
					                      Text = "My address is",
					                      Font = Font.SystemFontOfSize(AnswerFontSize),
										  TextColor = AnswerFontColor.ToFormsColor()
				                      };
			// The first street line allows 80 characters under Case and 30 under any other Sys.
			// For example, a 45-character street address fits only under Case.
			var addressAnswer1 = new ExtendedEntry
                                 {
                                     Keyboard = Keyboard.Default,
                                     Placeholder = "Street (required)",
                                     WidthRequest = 250,
                                     MaxLength = Sys == SystemEnum.Case ? 80 : 30
                                 };
			addressAnswer1.Focused += OnControlReceivedFocus;
			addressAnswer1.Unfocused += OnControlLoseFocus;
			addressAnswer1.TextChanged += OnTextChanged;
			addressAnswer1.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.Street1), BindingMode.TwoWay));

			// The second street line has the same Sys-dependent limits as the first, and its
			// placeholder does not say "required".
			var addressAnswer2 = new ExtendedEntry
                                 {
                                     Keyboard = Keyboard.Default,
                                     Placeholder = "Street",
                                     WidthRequest = 250,
                                     MaxLength = Sys == SystemEnum.Case ? 80 : 30
                                 };
			addressAnswer2.Focused += OnControlReceivedFocus;
			addressAnswer2.Unfocused += OnControlLoseFocus;
			addressAnswer2.TextChanged += OnTextChanged;
			addressAnswer2.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.Street2), BindingMode.TwoWay));

			// City allows 25 characters under Case and 20 otherwise.
			var addressAnswer3 = new ExtendedEntry
                                 {
                                     Keyboard = Keyboard.Default,
                                     Placeholder = "City (required)",
                                     WidthRequest = 250,
                                     MaxLength = Sys == SystemEnum.Case ? 25 : 20
                                 };
			addressAnswer3.Focused += OnControlReceivedFocus;
			addressAnswer3.Unfocused += OnControlLoseFocus;
			addressAnswer3.TextChanged += OnTextChanged;
			addressAnswer3.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.City), BindingMode.TwoWay));

			// MaxLength 2 matches the two-character "(xx)" code shown in the placeholder, and this
			// limit is the same for every Sys.
			var addressAnswer4 = new ExtendedEntry
                                 {
                                     Keyboard = Keyboard.Default,
                                     Placeholder = "State (xx) (required)",
                                     WidthRequest = 250,
                                     MaxLength = 2
                                 };
			addressAnswer4.Focused += OnControlReceivedFocus;
			addressAnswer4.Unfocused += OnControlLoseFocus;
			addressAnswer4.TextChanged += OnTextChanged;
			addressAnswer4.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.State), BindingMode.TwoWay));

			// The zip entry is narrower, at 200, with a limit of 10. That holds a five-digit code,
			// or a nine-digit code with a hyphen such as 12345-6789, which is exactly 10
			// characters.
			var addressAnswer5 = new ExtendedEntry
                                 {
                                     Keyboard = Keyboard.Default,
                                     Placeholder = "Zip Code (required)",
                                     WidthRequest = 200,
                                     MaxLength = 10
                                 };
			addressAnswer5.Focused += OnControlReceivedFocus;
			addressAnswer5.Unfocused += OnControlLoseFocus;
			addressAnswer5.TextChanged += OnTextChanged;
			addressAnswer5.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.ZipCode), BindingMode.TwoWay));

			// The country entry is created, wired and bound for every Sys, but it is placed on
			// screen only under Practice, at the check below. Its width of 80 is much narrower
			// than the other address entries.
			var addressAnswer6 = new ExtendedEntry
                                 {
                                     Keyboard = Keyboard.Default,
                                     Placeholder = "Country",
                                     WidthRequest = 80,
                                     MaxLength = 10
                                 };
			addressAnswer6.Focused += OnControlReceivedFocus;
			addressAnswer6.Unfocused += OnControlLoseFocus;
			addressAnswer6.TextChanged += OnTextChanged;
			addressAnswer6.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.Country), BindingMode.TwoWay));

			// Unlike the other answer frames, this one is kept in a variable instead of being
			// built inline inside Add. That lets the Practice-only country entry be appended to
			// its stack before the frame is placed in the row.
			var rightFrame1 = new RightFrame
                                                {
                                                    Content =
                                                        new StackLayout
                                                            {
                                                                Children =
																	  {
																		  addressAnswer1Label,
																		  addressAnswer1,
																		  addressAnswer2,
																		  addressAnswer3,
																		  addressAnswer4,
																		  addressAnswer5
                                                                  }
                                                            },
                                                    Padding = AnswerPadding,
                                                    BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                    HasShadow = true,
                                                    OutlineColor = Xamarin.Forms.Color.Black,
                                                    HorizontalOptions = LayoutOptions.End
                                                };

			// The cast is needed because Content is typed as View. It cannot fail here, because
			// Content was set to a StackLayout just above. Appending puts the country entry after
			// the zip entry, so under Practice the frame holds six entries and otherwise five.
			if (Sys == SystemEnum.Practice)
			{
                ((StackLayout)rightFrame1.Content).Children.Add(addressAnswer6);
			}

			// The address frame goes into the row, and the row into the section, after the
			// optional country entry has been added.
			dataRow2.Children.Add(rightFrame1);
			dataStack.Children.Add(dataRow2);

			// Starts the phone row, using the same horizontal template as the rows above.
			StackLayout phones = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 10,
				IsVisible = true
			};

			// The question text says at least one phone number is required, but nothing in this
			// method checks that. Only the text tells the user.
			var phonesLabel = new LeftFrame
                              {
                                  HorizontalOptions = LayoutOptions.Start,
                                  Content =
                                      new Label
										  {
											  Text = "What phone number(s) are best to reach you?  You must enter at least one phone number.",
											  Font = Font.SystemFontOfSize(QuestionFontSize),
											  TextColor = QuestionFontColor.ToFormsColor()
										  },
                                  Padding = QuestionPadding,
                                  BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                  HasShadow = true,
                                  OutlineColor = Xamarin.Forms.Color.Black,
                                  WidthRequest = 300,
                              };
			phones.Children.Add(phonesLabel);

			var phonesAnswer1Label = new Label
				                     {
					                     Text = "Home Phone",
					                     Font = Font.SystemFontOfSize(AnswerFontSize),
										 TextColor = AnswerFontColor.ToFormsColor()
				                     };
			// The telephone keyboard is set here, but unlike most entries MaxLength is set in the
			// if/else that follows instead of in the initializer.
			var phonesAnswer1 = new ExtendedEntry
                                {
                                    Keyboard = Keyboard.Telephone,
                                    Placeholder = "(xxx)xxx-xxxx",
                                    WidthRequest = 250
                                };
			// The placeholder "(xxx)xxx-xxxx" is 13 characters: 1 + 3 + 1 + 3 + 1 + 4. Case allows
			// one more, which fits a form with a space after the closing parenthesis, such as
			// "(xxx) xxx-xxxx" at 14 characters. Any Sys other than Case gets 13.
			if (Sys == SystemEnum.Case)
			{
                phonesAnswer1.MaxLength = 14;
			}
			else
			{
                phonesAnswer1.MaxLength = 13;
            }

			// This entry gets the same focus, unfocus and text-changed handlers as every other
			// text entry.
			phonesAnswer1.Focused += OnControlReceivedFocus;
			phonesAnswer1.Unfocused += OnControlLoseFocus;
			phonesAnswer1.TextChanged += OnTextChanged;
			// Binds to HomePhone on SelectedPatient. The text is passed through as typed, because
			// no converter or format is given.
			phonesAnswer1.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.HomePhone), BindingMode.TwoWay));

			var phonesAnswer2Label = new Label
				                     {
					                     Text = "Cell Phone",
					                     Font = Font.SystemFontOfSize(AnswerFontSize),
										 TextColor = AnswerFontColor.ToFormsColor()
				                     };
			// The cell phone entry has the same keyboard, placeholder and width as the home phone
			// entry.
			var phonesAnswer2 = new ExtendedEntry
                                {
                                    Keyboard = Keyboard.Telephone,
                                    Placeholder = "(xxx)xxx-xxxx",
                                    WidthRequest = 250
                                };
			// This is the same Case-versus-other length rule as for the home phone: 14 under Case,
			// 13 otherwise.
			if (Sys == SystemEnum.Case)
			{
                phonesAnswer2.MaxLength = 14;
			}
			else
			{
                phonesAnswer2.MaxLength = 13;
            }

			phonesAnswer2.Focused += OnControlReceivedFocus;
			phonesAnswer2.Unfocused += OnControlLoseFocus;
			phonesAnswer2.TextChanged += OnTextChanged;
			// Binds to CellPhone on SelectedPatient.
			phonesAnswer2.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.CellPhone), BindingMode.TwoWay));

			var phonesAnswer3Label = new Label
				                     {
					                     Text = "Work Phone",
					                     Font = Font.SystemFontOfSize(AnswerFontSize),
										 TextColor = AnswerFontColor.ToFormsColor()
				                     };
			// The work phone entry is the third entry built to the same pattern.
			var phonesAnswer3 = new ExtendedEntry
                                {
                                    Keyboard = Keyboard.Telephone,
                                    Placeholder = "(xxx)xxx-xxxx",
                                    WidthRequest = 250
                                };
			// The same 14-or-13 rule applies, so all three phone entries accept the same lengths
			// for a given Sys.
			if (Sys == SystemEnum.Case)
			{
                phonesAnswer3.MaxLength = 14;
			}
			else
			{
                phonesAnswer3.MaxLength = 13;
            }

			phonesAnswer3.Focused += OnControlReceivedFocus;
			phonesAnswer3.Unfocused += OnControlLoseFocus;
			phonesAnswer3.TextChanged += OnTextChanged;
			// Binds to WorkPhone on SelectedPatient.
			phonesAnswer3.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.WorkPhone), BindingMode.TwoWay));

			RightFrame rightFrame2;
			// The answer frame stacks the three caption-and-entry pairs in the order home, cell,
			// work.
			phones.Children.Add( rightFrame2 = new RightFrame
                                                  {
                                                      Content =
                                                          new StackLayout
                                                              {
                                                                  Children =
																		  {
																			  phonesAnswer1Label,
																			  phonesAnswer1,
																			  phonesAnswer2Label,
																			  phonesAnswer2,
																			  phonesAnswer3Label,
																			  phonesAnswer3
																		  }
                                                              },
                                                      Padding = AnswerPadding,
                                                      BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                      HasShadow = true,
                                                      OutlineColor = Xamarin.Forms.Color.Black,
                                                      HorizontalOptions = LayoutOptions.End
                                                  }
					);
			// The phone row is added after the address row.
			dataStack.Children.Add(phones);

			// Starts the date-of-birth row.
			StackLayout dataRow3 = new StackLayout()
								   {
									   Orientation = StackOrientation.Horizontal,
									   Padding = 10,
									   IsVisible = true
								   };

			// This is a single-question frame with the same width and colours as the others.
			var dobLabel1 = new LeftFrame
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                Content =
                                    new Label
										{
											Text = "What is your date of birth?",
											Font = Font.SystemFontOfSize(QuestionFontSize),
											TextColor = QuestionFontColor.ToFormsColor()
										},
                                Padding = QuestionPadding,
                                BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                HasShadow = true,
                                OutlineColor = Xamarin.Forms.Color.Black,
                                WidthRequest = 300,
                            };
			dataRow3.Children.Add(dobLabel1);

			var dobAnswer1Label = new Label
				                  {
					                  Text = "My birthdate is",
					                  Font = Font.SystemFontOfSize(AnswerFontSize),
									  TextColor = AnswerFontColor.ToFormsColor()
				                  };
			// MaxLength 10 is the length of the "mm/dd/yyyy" pattern: 2 + 1 + 2 + 1 + 4. The
			// slashes count toward the limit. The keyboard is not set in the initializer but is
			// assigned after the binding.
			var dobAnswer1 = new ExtendedEntry
                             {
                                 Placeholder = "mm/dd/yyyy (required)",
                                 WidthRequest = 250,
                                 MaxLength = 10
                             };
			dobAnswer1.Focused += OnControlReceivedFocus;
			dobAnswer1.Unfocused += OnControlLoseFocus;
			dobAnswer1.TextChanged += OnTextChanged;
			// The entry's text is written into DateOfBirth as typed. No converter or string format
			// is given on the binding, so any parsing or checking of the mm/dd/yyyy pattern
			// happens elsewhere.
			dobAnswer1.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.DateOfBirth), BindingMode.TwoWay));
			// The default keyboard lets the user type the slashes that the placeholder shows.
			dobAnswer1.Keyboard = Keyboard.Default;

			RightFrame rightFrame3;
			// The answer frame has just one caption and one entry.
			dataRow3.Children.Add(rightFrame3 = new RightFrame
                                                {
                                                    Content =
                                                        new StackLayout
                                                            {
                                                                Children =
																	  {
																		  dobAnswer1Label,
																		  dobAnswer1
																	  }
                                                            },
                                                    Padding = AnswerPadding,
                                                    BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                    HasShadow = true,
                                                    OutlineColor = Xamarin.Forms.Color.Black,
                                                    HorizontalOptions = LayoutOptions.End
                                                }
						  );
			// The date-of-birth row is added after the phone row.
			dataStack.Children.Add(dataRow3);

			#region Gender
			// Starts the gender row, using the same template as the rows above.
			StackLayout dataRow4 = new StackLayout()
								   {
									   Orientation = StackOrientation.Horizontal,
									   Padding = 10,
									   IsVisible = true
								   };

			var genderLabel = new LeftFrame
                              {
                                  HorizontalOptions = LayoutOptions.Start,
                                  Content =
                                      new Label
										  {
											  Text = "What is your gender?",
											  Font = Font.SystemFontOfSize(QuestionFontSize),
											  TextColor = QuestionFontColor.ToFormsColor()
										  },
                                  Padding = QuestionPadding,
                                  BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                  HasShadow = true,
                                  OutlineColor = Xamarin.Forms.Color.Black,
                                  WidthRequest = 300
                              };
			dataRow4.Children.Add(genderLabel);

			var dataRow5Label = new Label
				                {
					                Text = "My gender is",
					                Font = Font.SystemFontOfSize(AnswerFontSize),
									TextColor = AnswerFontColor.ToFormsColor()
				                };
			// A BindablePicker replaces free text for gender. Its Title marks the choice as
			// required, but nothing in this method checks that a selection was made.
			var dataRow5 = new BindablePicker
                           {
                               Title = "Please Select (required)",
                               VerticalOptions = LayoutOptions.CenterAndExpand,
                               WidthRequest = 250
                           };
			// Pickers get only the focus and unfocus handlers. They have no TextChanged
			// subscription, so a change of selection reaches the page only through the
			// SelectedItem binding.
			dataRow5.Focused += OnControlReceivedFocus;
			dataRow5.Unfocused += OnControlLoseFocus;
			// The selection binds to SelectedGender directly on the view model, not through
			// SelectedPatient like the text entries. Any link between that property and the
			// patient record is outside this method.
			dataRow5.SetBinding(BindablePicker.SelectedItemProperty, new Binding(nameof(PatientIntakeViewModel.SelectedGender), BindingMode.TwoWay));
			// The choices come from GenderList, so the options shown follow that view-model
			// property.
			dataRow5.SetBinding(BindablePicker.ItemsSourceProperty, new Binding(nameof(PatientIntakeViewModel.GenderList), BindingMode.TwoWay));

			RightFrame rightFrame4;
			dataRow4.Children.Add(rightFrame4 = new RightFrame
                                                {
                                                    Content =
                                                        new StackLayout
                                                            {
                                                                Children =
																	  {
																		  dataRow5Label,
																		  dataRow5
																	  }
                                                            },
                                                    Padding = AnswerPadding,
                                                    BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                    HasShadow = true,
                                                    OutlineColor = Xamarin.Forms.Color.Black,
                                                    HorizontalOptions = LayoutOptions.End
                                                }
						  );
			// The gender row is added after the date-of-birth row.
			dataStack.Children.Add(dataRow4);

            #endregion

            #region SSN
            // Starts the Social Security Number row.
            StackLayout dataRow5ssn = new StackLayout()
									  {
										  Orientation = StackOrientation.Horizontal,
										  Padding = 10,
										  IsVisible = true
									  };

			var ssnLabel = new LeftFrame
                           {
                               HorizontalOptions = LayoutOptions.Start,
                               Content =
                                   new Label
									   {
										   Text = "What is your Social Security Number?",
										   Font = Font.SystemFontOfSize(QuestionFontSize),
										   TextColor = QuestionFontColor.ToFormsColor()
									   },
                               Padding = QuestionPadding,
                               BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                               HasShadow = true,
                               OutlineColor = Xamarin.Forms.Color.Black,
                               WidthRequest = 300
                           };
			dataRow5ssn.Children.Add(ssnLabel);

			var dataRow5ssnLabel = new Label
				                   {
					                   Text = "My Social Security Number is",
					                   Font = Font.SystemFontOfSize(AnswerFontSize),
									   TextColor = AnswerFontColor.ToFormsColor()
				                   };
			// MaxLength 11 matches "xxx-xx-xxxx": nine digits plus two hyphens, or 3 + 1 + 2 + 1 +
			// 4. The hyphens count toward the limit, so nine digits with no hyphens also fit.
			var ssnAnswer = new ExtendedEntry
                              {
                                  Placeholder = "xxx-xx-xxxx",
                                  WidthRequest = 250,
                                  MaxLength = 11
                              };
			ssnAnswer.Focused += OnControlReceivedFocus;
			ssnAnswer.Unfocused += OnControlLoseFocus;
			ssnAnswer.TextChanged += OnTextChanged;
			// The text is written into SocialSecurityNumber as typed, with no converter on the
			// binding.
			ssnAnswer.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.SocialSecurityNumber), BindingMode.TwoWay));
			// The keyboard is assigned after the binding. The default keyboard lets the user type
			// the hyphens that the placeholder shows.
			ssnAnswer.Keyboard = Keyboard.Default;

			RightFrame rightFrame5;
			dataRow5ssn.Children.Add(rightFrame5 = new RightFrame
                                                   {
                                                       Content =
                                                           new StackLayout
                                                               {
                                                                   Children =
																		  {
																			  dataRow5ssnLabel,
																			  ssnAnswer
																		  }
                                                               },
                                                       Padding = AnswerPadding,
                                                       BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                       HasShadow = true,
                                                       OutlineColor = Xamarin.Forms.Color.Black,
                                                       HorizontalOptions = LayoutOptions.End
                                                   }
							 );
			// The SSN row is added after the gender row.
			dataStack.Children.Add(dataRow5ssn);
			#endregion

			// Starts the email row.
			StackLayout dataRow6 = new StackLayout()
								   {
									   Orientation = StackOrientation.Horizontal,
									   Padding = 10,
									   IsVisible = true
								   };

			// The question frame uses the same width and colours as the other question frames.
			var emmailLabel = new LeftFrame
                              {
                                  HorizontalOptions = LayoutOptions.Start,
                                  Content =
                                      new Label
										  {
											  Text =
													"What is the best email address to contact you?  We will only use it for appointment related matters.",
											  Font = Font.SystemFontOfSize(QuestionFontSize),
											  TextColor = QuestionFontColor.ToFormsColor()
										  },
                                  Padding = QuestionPadding,
                                  BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                  HasShadow = true,
                                  OutlineColor = Xamarin.Forms.Color.Black,
                                  WidthRequest = 300
                              };
			dataRow6.Children.Add(emmailLabel);

			var dataRow6Label = new Label
				                {
					                Text = "My email address is",
					                Font = Font.SystemFontOfSize(AnswerFontSize),
									TextColor = AnswerFontColor.ToFormsColor()
				                };
			// The email keyboard is used here. The limit is 80 characters under Case and 35
			// otherwise, so a 40-character address is accepted only under Case.
			var emailAnswer = new ExtendedEntry
                           {
                               Keyboard = Keyboard.Email,
                               Placeholder = "xxxxxx@xxx.xxx",
                               WidthRequest = 250,
                               MaxLength = Sys == SystemEnum.Case ? 80 : 35
                           };
			emailAnswer.Focused += OnControlReceivedFocus;
			emailAnswer.Unfocused += OnControlLoseFocus;
			emailAnswer.TextChanged += OnTextChanged;
			// Binds to EMail on SelectedPatient, with no converter on the binding.
			emailAnswer.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.EMail), BindingMode.TwoWay));

			RightFrame rightFrame6;
			dataRow6.Children.Add(rightFrame6 = new RightFrame
                                            {
                                                Content =
                                                    new StackLayout
                                                        {
                                                            Children =
																  {
																	  dataRow6Label,
																	  emailAnswer
																  }
                                                        },
                                                Padding = AnswerPadding,
                                                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                HasShadow = true,
                                                OutlineColor = Xamarin.Forms.Color.Black,
                                                HorizontalOptions = LayoutOptions.End
                                            });
			dataStack.Children.Add(dataRow6);

			// Starts the relationship row.
			StackLayout dataRow7 = new StackLayout()
								   {
									   Orientation = StackOrientation.Horizontal,
									   Padding = 10,
									   IsVisible = true
								   };

			var relationshipLabel = new LeftFrame
			                        {
				                        HorizontalOptions = LayoutOptions.Start,
				                        Content =
					                        new Label
											{
												Text = "Are you in a relationship?",
												Font = Font.SystemFontOfSize(QuestionFontSize),
												TextColor = QuestionFontColor.ToFormsColor()
											},
				                        Padding = QuestionPadding,
				                        BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
				                        HasShadow = true,
				                        OutlineColor = Xamarin.Forms.Color.Black,
				                        WidthRequest = 300
			                        };
			dataRow7.Children.Add(relationshipLabel);

			var dataRow7Label = new Label
				                {
					                Text = "I am currently",
					                Font = Font.SystemFontOfSize(AnswerFontSize),
									TextColor = AnswerFontColor.ToFormsColor()
				                };
			// Unlike the gender picker, this Title does not mark the selection as required.
			var relationshipAnswer = new BindablePicker
                           {
                               Title = "Please select",
                               VerticalOptions = LayoutOptions.CenterAndExpand,
                               WidthRequest = 250
                           };
			relationshipAnswer.Focused += OnControlReceivedFocus;
			relationshipAnswer.Unfocused += OnControlLoseFocus;
			// The selection binds to SelectedMaritalStatus on the view model, and the choices come
			// from MaritalStatusList.
			relationshipAnswer.SetBinding(BindablePicker.SelectedItemProperty, new Binding(nameof(PatientIntakeViewModel.SelectedMaritalStatus), BindingMode.TwoWay));
			relationshipAnswer.SetBinding(BindablePicker.ItemsSourceProperty, new Binding(nameof(PatientIntakeViewModel.MaritalStatusList), BindingMode.TwoWay));

			RightFrame rightFrame7;
			dataRow7.Children.Add(rightFrame7 = new RightFrame
                                            {
                                                Content =
                                                    new StackLayout
                                                        {
                                                            Children =
																  {
																	  dataRow7Label,
																	  relationshipAnswer
																  }
                                                        },
                                                Padding = AnswerPadding,
                                                BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                HasShadow = true,
                                                OutlineColor = Xamarin.Forms.Color.Black,
                                                HorizontalOptions = LayoutOptions.End
                                            });
			// The relationship row is added after the email row.
			dataStack.Children.Add(dataRow7);

			// Starts the ethnicity row. It is added after the relationship row, whatever number
			// its name carries.
			StackLayout dataRow10 = new StackLayout()
									{
										Orientation = StackOrientation.Horizontal,
										Padding = 10,
										IsVisible = true
									};

			var ethnicityLabel = new LeftFrame
                                 {
                                     HorizontalOptions = LayoutOptions.Start,
                                     Content =
                                         new Label
											 {
												 Text = "What is your ethnicity?",
												 Font = Font.SystemFontOfSize(QuestionFontSize),
												 TextColor = QuestionFontColor.ToFormsColor()
											 },
                                     Padding = QuestionPadding,
                                     BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                     HasShadow = true,
                                     OutlineColor = Xamarin.Forms.Color.Black,
                                     WidthRequest = 300
                                 };
			dataRow10.Children.Add(ethnicityLabel);

			var dataRow10Label = new Label
				                 {
					                 Text = "My ethnicity is",
					                 Font = Font.SystemFontOfSize(AnswerFontSize),
									 TextColor = AnswerFontColor.ToFormsColor()
				                 };
			// This picker follows the same pattern as the relationship picker: focus handlers
			// only, plus two bindings.
			var ethnicityAnswer = new BindablePicker
                            {
                                Title = "Please select",
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                WidthRequest = 250
                            };
			ethnicityAnswer.Focused += OnControlReceivedFocus;
			ethnicityAnswer.Unfocused += OnControlLoseFocus;
			// The selection binds to SelectedEthnicity, and the choices come from EthnicityList.
			ethnicityAnswer.SetBinding(BindablePicker.SelectedItemProperty, new Binding(nameof(PatientIntakeViewModel.SelectedEthnicity), BindingMode.TwoWay));
			ethnicityAnswer.SetBinding(BindablePicker.ItemsSourceProperty, new Binding(nameof(PatientIntakeViewModel.EthnicityList), BindingMode.TwoWay));

			RightFrame rightFrame10;
			dataRow10.Children.Add(rightFrame10 = new RightFrame
											  {
												  Content =
													  new StackLayout
														  {
															  Children =
																	{
																		dataRow10Label,
																		ethnicityAnswer
																	}
														  },
												  Padding = AnswerPadding,
												  BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
												  HasShadow = true,
												  OutlineColor = Xamarin.Forms.Color.Black,
												  HorizontalOptions = LayoutOptions.End
											  });
			dataStack.Children.Add(dataRow10);

			// Starts the race row. This is the only row whose answer frame holds two pickers.
			StackLayout dataRow11 = new StackLayout()
									{
										Orientation = StackOrientation.Horizontal,
										Padding = 10,
										IsVisible = true
									};

			var dataRow11Label1 = new LeftFrame
                                  {
                                      HorizontalOptions = LayoutOptions.Start,
                                      Content =
                                          new Label
											  {
												  Text = "What is your race?",
												  Font = Font.SystemFontOfSize(QuestionFontSize),
												  TextColor = QuestionFontColor.ToFormsColor()
											  },
                                      Padding = QuestionPadding,
                                      BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                      HasShadow = true,
                                      OutlineColor = Xamarin.Forms.Color.Black,
                                      WidthRequest = 300
                                  };
			dataRow11.Children.Add(dataRow11Label1);

			var dataRow11Label = new Label
				                 {
					                 Text = "My race is",
					                 Font = Font.SystemFontOfSize(AnswerFontSize),
									 TextColor = AnswerFontColor.ToFormsColor()
				                 };

			// Both race pickers set HeightRequest 64, which no other picker in this method sets.
			var raceAnswer1 = new BindablePicker
                            {
                                Title = "Please select",
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                WidthRequest = 250,
                                HeightRequest = 64
                            };
			raceAnswer1.Focused += OnControlReceivedFocus;
			raceAnswer1.Unfocused += OnControlLoseFocus;
			raceAnswer1.SetBinding(BindablePicker.SelectedItemProperty, new Binding(nameof(PatientIntakeViewModel.SelectedRace1), BindingMode.TwoWay));
			// The first race picker's choices come from RaceList, and its selection binds to
			// SelectedRace1.
			raceAnswer1.SetBinding(BindablePicker.ItemsSourceProperty, new Binding(nameof(PatientIntakeViewModel.RaceList), BindingMode.TwoWay));

			// Despite its name, this is the second race picker, not a label. It shares RaceList
			// with the first picker, so both offer the same choices, but it binds its selection to
			// SelectedRace2, so the two selections are kept separately.
			var dataRow11Label2 = new BindablePicker
                                  {
                                      Title = "Please select",
                                      VerticalOptions = LayoutOptions.CenterAndExpand,
                                      WidthRequest = 250,
                                      HeightRequest = 64
                                  };
			dataRow11Label2.Focused += OnControlReceivedFocus;
			dataRow11Label2.Unfocused += OnControlLoseFocus;
			dataRow11Label2.SetBinding(BindablePicker.SelectedItemProperty, new Binding(nameof(PatientIntakeViewModel.SelectedRace2), BindingMode.TwoWay));
			dataRow11Label2.SetBinding(BindablePicker.ItemsSourceProperty, new Binding(nameof(PatientIntakeViewModel.RaceList), BindingMode.TwoWay));

			RightFrame rightFrame11;
			// One caption serves both race pickers, and they are stacked in the order first race,
			// second race.
			dataRow11.Children.Add(rightFrame11 = new RightFrame
											  {
												  Content =
													  new StackLayout
														  {
															  Children =
																	{
																		dataRow11Label,
																		raceAnswer1,
																		dataRow11Label2
																	}
														  },
												  Padding = AnswerPadding,
												  BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
												  HasShadow = true,
												  OutlineColor = Xamarin.Forms.Color.Black,
												  HorizontalOptions = LayoutOptions.End
											  });
			// The race row is added after the ethnicity row.
			dataStack.Children.Add(dataRow11);

			// Starts the preferred-language row.
			StackLayout dataRow12 = new StackLayout()
									{
										Orientation = StackOrientation.Horizontal,
										Padding = 10,
										IsVisible = true
									};

			var dataRow12Label1 = new LeftFrame
                                  {
                                      HorizontalOptions = LayoutOptions.Start,
                                      Content =
                                          new Label
											  {
												  Text = "What is your preferred language?",
												  Font = Font.SystemFontOfSize(QuestionFontSize),
												  TextColor = QuestionFontColor.ToFormsColor()
											  },
                                      Padding = QuestionPadding,
                                      BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                      HasShadow = true,
                                      OutlineColor = Xamarin.Forms.Color.Black,
                                      WidthRequest = 300
                                  };
			dataRow12.Children.Add(dataRow12Label1);

			var dataRow12Label = new Label
				                 {
					                 Text = "My preferred language is",
					                 Font = Font.SystemFontOfSize(AnswerFontSize),
									 TextColor = AnswerFontColor.ToFormsColor()
				                 };
			// The language picker has no HeightRequest, so it keeps its default height, unlike the
			// race pickers.
			var languageAnswer = new BindablePicker
                                 {
                                     Title = "Please select",
                                     VerticalOptions = LayoutOptions.CenterAndExpand,
                                     WidthRequest = 250
                                 };
			languageAnswer.Focused += OnControlReceivedFocus;
			languageAnswer.Unfocused += OnControlLoseFocus;
			// The selection binds to SelectedLanguage, and the choices come from LanguageList.
			languageAnswer.SetBinding(BindablePicker.SelectedItemProperty, new Binding(nameof(PatientIntakeViewModel.SelectedLanguage), BindingMode.TwoWay));
			languageAnswer.SetBinding(BindablePicker.ItemsSourceProperty, new Binding(nameof(PatientIntakeViewModel.LanguageList), BindingMode.TwoWay));

			RightFrame rightFrame12;
			dataRow12.Children.Add(rightFrame12 = new RightFrame
			                                                 {
				                                                 Content =
                                                                 new StackLayout
                                                                     {
                                                                         Children =
																			   {
																				   dataRow12Label,
																				   languageAnswer
																			   }
                                                                     },
				                                                 Padding = AnswerPadding,
				                                                 BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
				                                                 HasShadow = true,
				                                                 OutlineColor = Xamarin.Forms.Color.Black,
				                                                 HorizontalOptions = LayoutOptions.End
			                                                 });
			// The language row is added after the race row.
			dataStack.Children.Add(dataRow12);

			// Starts the referral row.
			StackLayout dataRow13 = new StackLayout()
									{
										Orientation = StackOrientation.Horizontal,
										Padding = 10,
										IsVisible = true
									};

			var dataRow13Label1 = new LeftFrame
                                  {
                                      HorizontalOptions = LayoutOptions.Start,
                                      Content =
                                          new Label
											  {
												  Text = "Who referred you to our practice?",
												  Font = Font.SystemFontOfSize(QuestionFontSize),
												  TextColor = QuestionFontColor.ToFormsColor()
											  },
                                      Padding = QuestionPadding,
                                      BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                      HasShadow = true,
                                      OutlineColor = Xamarin.Forms.Color.Black,
                                      WidthRequest = 300
                                  };
			dataRow13.Children.Add(dataRow13Label1);

			var dataRow13Label = new Label
				                 {
					                 Text = "I was referred by",
					                 Font = Font.SystemFontOfSize(AnswerFontSize),
									 TextColor = AnswerFontColor.ToFormsColor()
				                 };
			// Here the limit is 40 under Case and 50 otherwise, so the non-Case systems allow more
			// characters. That reverses the pattern of the other Sys-dependent fields.
			var referredByAnswer = new ExtendedEntry
                            {
                                Keyboard = Keyboard.Default,
                                Placeholder = "Please enter",
                                WidthRequest = 250,
                                MaxLength = Sys == SystemEnum.Case ? 40 : 50
                            };
			referredByAnswer.Focused += OnControlReceivedFocus;
			referredByAnswer.Unfocused += OnControlLoseFocus;
			referredByAnswer.TextChanged += OnTextChanged;
			// Binds to ReferringProvider on SelectedPatient.
			referredByAnswer.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.ReferringProvider), BindingMode.TwoWay));

			RightFrame rightFrame13;
			dataRow13.Children.Add(rightFrame13 = new RightFrame
                                              {
                                                  Content =
                                                      new StackLayout
                                                          {
                                                              Children =
																  {
																	  dataRow13Label,
																	  referredByAnswer
																  }
                                                          },
                                                  Padding = AnswerPadding,
                                                  BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                  HasShadow = true,
                                                  OutlineColor = Xamarin.Forms.Color.Black,
                                                  HorizontalOptions = LayoutOptions.End
                                              });
			dataStack.Children.Add(dataRow13);

			// The "heard about" row is built for every Sys, but it is added to the section only
			// under the Practice check further down.
			StackLayout dataRow14 = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Padding = 10,
                                        IsVisible = true
                                    };

			var dataRow14Label1 = new LeftFrame
                                  {
                                      HorizontalOptions = LayoutOptions.Start,
                                      Content =
                                          new Label
											  {
												  Text = "How did you hear about our practice?",
												  Font = Font.SystemFontOfSize(QuestionFontSize),
												  TextColor = QuestionFontColor.ToFormsColor()
											  },
                                      Padding = QuestionPadding,
                                      BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
                                      HasShadow = true,
                                      OutlineColor = Xamarin.Forms.Color.Black,
                                      WidthRequest = 300
                                  };
			dataRow14.Children.Add(dataRow14Label1);

			var dataRow14Label = new Label
				                 {
					                 Text = "I heard about the practice from",
					                 Font = Font.SystemFontOfSize(AnswerFontSize),
									 TextColor = AnswerFontColor.ToFormsColor()
				                 };
			// The limit of 30 is the same for every Sys.
			var heardAboutAnswer = new ExtendedEntry
                            {
                                Keyboard = Keyboard.Default,
                                Placeholder = "Please enter",
                                WidthRequest = 250,
                                MaxLength = 30
                            };
			heardAboutAnswer.Focused += OnControlReceivedFocus;
			heardAboutAnswer.Unfocused += OnControlLoseFocus;
			heardAboutAnswer.TextChanged += OnTextChanged;
			// Binds to ReferralSource on SelectedPatient.
			heardAboutAnswer.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.SelectedPatient) + "." + nameof(PatientCase.ReferralSource), BindingMode.TwoWay));

			RightFrame rightFrame14;
			dataRow14.Children.Add(rightFrame14 = new RightFrame
                                              {
                                                  Content =
                                                      new StackLayout
                                                          {
                                                              Children =
																  {
																	  dataRow14Label,
																	  heardAboutAnswer
																  }
                                                          },
                                                  Padding = AnswerPadding,
                                                  BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
                                                  HasShadow = true,
                                                  OutlineColor = Xamarin.Forms.Color.Black,
                                                  HorizontalOptions = LayoutOptions.End
                                              });

			// Under any Sys other than Practice, this row and its bound entry are built but never
			// added to the page. Under Practice the row appears between the referral row and the
			// button.
			if (Sys == SystemEnum.Practice)
			{
                dataStack.Children.Add(dataRow14);
            }

			// Here Color refers to the helper type through the using alias, so LightGreyBackground
			// and ButtonDarkText are members of that type. ToFormsColor converts them for the
			// button.
			var submitButton = new Button
                               {
                                   Text = "Continue to next section",
                                   BackgroundColor = Color.LightGreyBackground.ToFormsColor(),
                                   BorderWidth = 1,
                                   WidthRequest = 250,
								   TextColor = Color.ButtonDarkText.ToFormsColor()
                               };
			// Clicking the button is the only thing this method wires to OnContinueClicked.
			submitButton.Clicked += OnContinueClicked;

			// The button is wrapped in a Frame that centres it with a padding of 20, has no
			// shadow, and uses the intake page background colour.
			var frame = new Frame { HorizontalOptions = LayoutOptions.Center, Padding = 20, Content = submitButton, HasShadow = false, BackgroundColor = Color.PatientIntakeBackground.ToFormsColor() };

			// The button frame is added last, so it sits at the bottom of the section after any
			// Practice-only row.
			dataStack.Children.Add(frame);

			// The caller must add the returned stack to the page's visual tree. Until then it
			// inherits no BindingContext, and none of the bindings above can resolve.
			return dataStack;
		}
	}
}
