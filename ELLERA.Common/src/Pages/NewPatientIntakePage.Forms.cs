/*
 * Builds the forms-review section of the new-patient intake page into the shared spFormInformation
 * layout. It adds a prompt, then one row per practice form with a review button and an acceptance
 * switch, then a question about whether the patient is the signer, then name entries for any other
 * signer, and finally a continue button. The per-form switches bind to their own form record, and
 * every other control binds by path to the binding context it inherits from the page. The build
 * runs at most once, and later calls return the same filled layout.
 */
using ELLERA.Common.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Diagnostics;
using ELLERA.Common.ValueConverters;
using ELLERA.Common.Models;
using ELLERA.Common.Helpers;
using Common.Controls;

namespace ELLERA.Common.Pages
{
	public partial class NewPatientIntakePage : BaseContentPage
	{
		StackLayout BuildFormInformation()
        {
			var PatientIntakeViewModel = ViewModel as PatientIntakeViewModel;
			// A null list returns before formInfoLoaded is set, so a later call made after the
			// list is loaded can still build the section.
			if (PatientIntakeViewModel.PracticeFormList == null)
				return spFormInformation;

			if (formInfoLoaded || (PatientIntakeViewModel.PracticeFormList == null))
				return spFormInformation;
			// The flag is set before any children are added, so repeat calls return the existing
			// layout instead of appending duplicate controls; a list that changes afterwards is
			// not rebuilt.
			formInfoLoaded = true;

			spFormInformation.Children.Add(new Frame()
			{
				HorizontalOptions = LayoutOptions.Start,
				Content = new Label()
				{
					Text = $"Please review the following forms.",
					Font = Font.SystemFontOfSize(QuestionFontSize),
					TextColor = QuestionFontColor.ToFormsColor()
				},
				Padding = QuestionPadding,
				BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
				HasShadow = true,
				CornerRadius = 20f,
				OutlineColor = Xamarin.Forms.Color.Black
			});

			var stk = new StackLayout();
			// An empty list still adds the framed stack below, just with no rows in it.
			foreach (var record in PatientIntakeViewModel.PracticeFormList)
			{
				var lb = new Label()
				{
					Text = record.FormName,
					VerticalOptions = LayoutOptions.Center,
					Font = Font.SystemFontOfSize(AnswerFontSize),
					TextColor = AnswerFontColor.ToFormsColor()
				};
				// The record itself is the command parameter, so the view model's command receives
				// the exact form to open.
				var rfbut = new Button()
				{
					Text = "Review Form",
					WidthRequest = 100,
					VerticalOptions = LayoutOptions.Center,
					Command = PatientIntakeViewModel.ReviewPracticeFormCommand,
					CommandParameter = record
				
				};
				// Setting BindingContext to the record makes the "AcceptForm" path resolve against
				// that form, and toggling the switch writes back to it through the two-way
				// binding.
				var rec = new Xamarin.Forms.Switch
				{
					BindingContext = record,
					VerticalOptions = LayoutOptions.Center,
				};
				rec.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, new Binding("AcceptForm", BindingMode.TwoWay));
				rec.Focused += OnControlReceivedFocus;
				rec.Unfocused += OnControlLoseFocus;

				var f = new StackLayout()
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal
				};
				// A fixed label width keeps the buttons and switches lined up across rows whatever
				// the form name's length.
				lb.WidthRequest = 200;
				f.Children.Add(lb);
				f.Children.Add(rfbut);
				f.Children.Add(rec);
				stk.Children.Add(f);

			}
			
			spFormInformation.Children.Add(new Frame()
			{
				HorizontalOptions = LayoutOptions.End,
				Content = stk,
				Padding = AnswerPadding,
				BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
				HasShadow = false,
				CornerRadius = 20f,
				OutlineColor = Xamarin.Forms.Color.Black
			});

			var row = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = 10, IsVisible = true };
			string label;
	
				// The wording differs only in how the switch's on state is described: green on
				// iOS, ON elsewhere.
				if (Device.OS == TargetPlatform.iOS)
					label = $"Is the patient the person reviewing and electronically signing the forms?  Tap the switch to answer.  Green means yes.";
				else
					label = $"Is the patient the person reviewing and electronically signing the forms?  Tap the switch to answer.  ON means yes.";
			
			row.Children.Add(new Frame()
			{
				HorizontalOptions = LayoutOptions.Start,
				Content = new Label()
				{
					Text = label,
					Font = Font.SystemFontOfSize(QuestionFontSize),
					TextColor = QuestionFontColor.ToFormsColor()
				},
				Padding = QuestionPadding,
				BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
				HasShadow = true,
				CornerRadius = 20f,
				OutlineColor = Xamarin.Forms.Color.Black,
				WidthRequest = 300
			});
			// No BindingContext is set here, so "PatientSigningForms" resolves against the context
			// inherited from the page.
			var ps = new Xamarin.Forms.Switch();
			ps.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, new Binding("PatientSigningForms", BindingMode.TwoWay));
			ps.Focused += OnControlReceivedFocus;
			ps.Unfocused += OnControlLoseFocus;
			row.Children.Add(new Frame()
			{
				HorizontalOptions = LayoutOptions.End,
				Content = new StackLayout
				{
					Children = { new Label()
						{
						Text = "The patient is the person reviewing and signing the forms.",
						Font = Font.SystemFontOfSize(AnswerFontSize),
						TextColor = AnswerFontColor.ToFormsColor()
					}, ps
					}
				},
				Padding = AnswerPadding,
				BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
				HasShadow = false,
				CornerRadius = 20f,
				OutlineColor = Xamarin.Forms.Color.Black
			});
			spFormInformation.Children.Add(row);

			row = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = 10, IsVisible = true };
			row.Children.Add(new Frame()
			{
				HorizontalOptions = LayoutOptions.Start,
				Content = new Label()
				{
					Text = "The person electronically signing the form is",
					Font = Font.SystemFontOfSize(QuestionFontSize),
					TextColor = QuestionFontColor.ToFormsColor()
				},
				Padding = QuestionPadding,
				BackgroundColor = QuestionBackgroundColor.ToFormsColor(),
				HasShadow = true,
				CornerRadius = 20f,
				OutlineColor = Xamarin.Forms.Color.Black,
				WidthRequest = 300
			});
			// MaxLength is 20 when Sys equals SystemEnum.IOS and 15 otherwise; the last-name entry
			// is 20 on every platform.
			var firstName = new ExtendedEntry()
			{
				Keyboard = Keyboard.Default,
				Placeholder = "First Name (required)",
				WidthRequest = 250,
				MaxLength = Sys== SystemEnum.IOS ? 20 : 15
			};
			var lastName = new ExtendedEntry()
			{
				Keyboard = Keyboard.Default,
				Placeholder = "Last Name (required)",
				WidthRequest = 250,
				MaxLength = 20
			};
			row.Children.Add(new Frame()
			{
				HorizontalOptions = LayoutOptions.End,
				Content = new StackLayout
				{
					Children =
					{
						new Label()
						{
							Text = "First Name",
							Font = Font.SystemFontOfSize(AnswerFontSize),
							TextColor = AnswerFontColor.ToFormsColor()
						},
						firstName,
						new Label()
						{
							Text = "Last Name",
							Font = Font.SystemFontOfSize(AnswerFontSize),
							TextColor = AnswerFontColor.ToFormsColor()
						},
						lastName
					}
				},
				Padding = AnswerPadding,
				BackgroundColor = AnswerBackgroundColor.ToFormsColor(),
				HasShadow = false,
				CornerRadius = 20f,
				OutlineColor = Xamarin.Forms.Color.Black
			});

			// The entries use OnSignatureControlLoseFocus instead of OnControlLoseFocus so the
			// name is capitalized when the user leaves the field.
			firstName.Focused += OnControlReceivedFocus;
			firstName.Unfocused += OnSignatureControlLoseFocus;
			firstName.TextChanged += OnTextChanged;
			firstName.SetBinding(ExtendedEntry.TextProperty, new Binding("SelectedPatient.PatientSignatureFirstName", BindingMode.TwoWay));
			// Through ReverseBooleanConverter, the entries are disabled when PatientSigningForms
			// is true and are editable for another signer when it is false; the background binding
			// runs through the same converter.
			firstName.SetBinding(IsEnabledProperty, new Binding("PatientSigningForms", BindingMode.OneWay, new ReverseBooleanConverter()));
			firstName.SetBinding(BackgroundColorProperty, new Binding("PatientSigningFormsBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
			lastName.Focused += OnControlReceivedFocus;
			lastName.Unfocused += OnSignatureControlLoseFocus;
			lastName.TextChanged += OnTextChanged;
			lastName.SetBinding(ExtendedEntry.TextProperty, new Binding("SelectedPatient.PatientSignatureLastName", BindingMode.TwoWay));
			lastName.SetBinding(IsEnabledProperty, new Binding("PatientSigningForms", BindingMode.OneWay, new ReverseBooleanConverter()));
			lastName.SetBinding(BackgroundColorProperty, new Binding("PatientSigningFormsBackground", BindingMode.OneWay, new ReverseBooleanConverter()));

			spFormInformation.Children.Add(row);

			// The @ prefix is needed because continue is a C# keyword.
			var @continue = new Button
			{
				Text = "Continue to next section",
				BorderWidth = 1,
				TextColor = Helpers.Color.ButtonDarkText.ToFormsColor(),
				BackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor(),
				WidthRequest = 250
		};
			@continue.Clicked += OnContinueClicked;


			// The frame uses the intake background colour, so only the button itself stands out.
			spFormInformation.Children.Add(new Frame { HorizontalOptions = LayoutOptions.Center, Padding = new Thickness(20), Content = @continue, HasShadow = false, BackgroundColor = Helpers.Color.PatientIntakeBackground.ToFormsColor() });
			return spFormInformation;
		}

		/// <summary>
		/// Attached only to the two signature entries, so the sender cast to ExtendedEntry holds
		/// for every call made from this section.
		/// </summary>
		void OnSignatureControlLoseFocus(object sender, EventArgs e)
		{
			((ExtendedEntry)sender).SetBinding(BackgroundColorProperty, new Binding("PatientSigningFormsBackground", BindingMode.OneWay, new ReverseBooleanConverter()));
			((ExtendedEntry)sender).Text = PerformCapitalization(((ExtendedEntry)sender).Text, ((ExtendedEntry)sender).Placeholder);
		}
	}
}
