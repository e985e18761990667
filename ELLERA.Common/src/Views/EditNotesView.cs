/*
 * Shows an appointment-notes editor as a popup over a dimmed, full-screen backdrop, with Cancel
 * and Save toolbar buttons bound to commands on an EditNotesViewModel built from the caller's
 * callback. The constructor creates the view model first, so every later binding and cast resolves
 * against it. It then registers two MessagingCenter handlers that change the editor field after
 * construction, and stacks three layers in a RelativeLayout: the backdrop, the popup frame and a
 * "Saving Notes" overlay. The popup's position and width depend on device idiom and platform.
 */
using System;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Models;

namespace ELLERA.Common.Views
{
	public class EditNotesView : ContentView
	{
		/// <summary>
		/// Kept as a field because the MessagingCenter handlers registered before it is created
		/// reach it later.
		/// </summary>
		private Editor notesEditor;

		BaseViewModel ViewModel
		{
			get
			{
				return BindingContext as BaseViewModel;
			}
		}

		public EditNotesView (Action<AppointmentInfo> callback)
		{
			// Set before any child is built: the casts below read this object, and child bindings
			// such as "ApptNotes" resolve against it through inherited binding context.
			BindingContext = new EditNotesViewModel (callback);
			
			MessagingCenter.Subscribe<BaseViewModel> (this, "LoginComplete", (arg) =>
            {
				// The Lab system, resolved from the data provider's API key, caps notes at 255
				// characters; other systems leave MaxLength unchanged.
				SystemEnum system = SystemEnumConverter.ApiKeyToSystemEnum(XFApp.dsProvider.GetApiKey());
				if (system == SystemEnum.Lab)
					notesEditor.MaxLength = 255;
            });
			
			MessagingCenter.Subscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn", (obj) =>
			{
				// Dropping focus hides the keyboard before PIN entry; the null-conditional
				// tolerates the message arriving before the editor exists.
				notesEditor?.Unfocus();
			});
			
			// Covers the whole layout (see the constraints below) with a 40% black tint, so taps
			// outside the popup land here instead of on the page beneath.
			var dimView = new Frame {
				OutlineColor = Color.FromRgb (6, 104, 207),
				Content = new Label{Text=""},
				BackgroundColor = Color.FromRgba(0, 0, 0, 0.4),
				HasShadow=true
			};
			
			dimView.GestureRecognizers.Add(new TapGestureRecognizer 
			{
				Command = (BindingContext as EditNotesViewModel).IgnoreGestureCommand
			});
			
			// Seven rows: the toolbar sits in row 1, the separator in row 2 and the notes block in
			// the fixed 150-unit row 4, with the absolute rows and the 10-unit side columns acting
			// as margins.
			var PopupView = new Grid {
				VerticalOptions = LayoutOptions.Start,
				RowDefinitions = {
					new RowDefinition {Height = new GridLength(10, GridUnitType.Absolute)},
					new RowDefinition {Height = GridLength.Auto},
					new RowDefinition {Height = GridLength.Auto},
					new RowDefinition {Height = new GridLength(15, GridUnitType.Absolute)},
					new RowDefinition {Height = new GridLength(150, GridUnitType.Absolute)},
					new RowDefinition {Height = new GridLength(20, GridUnitType.Absolute)},
					new RowDefinition {Height = new GridLength(10, GridUnitType.Absolute)}
				},
				ColumnDefinitions = {
					new ColumnDefinition {Width = new GridLength(10, GridUnitType.Absolute)},
					new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition {Width = new GridLength(10, GridUnitType.Absolute)}
				},
				ColumnSpacing=1,
				RowSpacing=1,
				Padding=0,
				BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor()
			};

			var toolbarView = new LRCToolbarView<Common.ViewModels.EditNotesViewModel>(base.BindingContext as Common.ViewModels.EditNotesViewModel, true, false, true){
				BackgroundColor=Color.Transparent,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				VerticalOptions=LayoutOptions.Center,
			};
			
			var btnToolCancel = new Button () { Text = "Cancel", Font=Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, FontAttributes.None)};
			btnToolCancel.SetBinding (Button.CommandProperty, "CancelSaveNotesCommand");
			toolbarView.AddToobarView(btnToolCancel, LRCPosition.Left);
			
			var titleLabel = new Label () { Text = "Edit Notes", Font = Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, FontAttributes.None), XAlign = TextAlignment.Center, YAlign= TextAlignment.Center};
			toolbarView.AddToobarView(titleLabel, LRCPosition.Center);
			
			var btnToolSave = new Button () { Text = "Save" , Font=Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, FontAttributes.None)};
			btnToolSave.SetBinding (Button.CommandProperty, "NotesSaveCommand");
			toolbarView.AddToobarView(btnToolSave, LRCPosition.Right);

			PopupView.Children.Add (toolbarView, 1, 1);
			
			var separator = "_______________________________________________________________________________________________________________________________________________________________________________";
			var SeparaorLabel = new Label {LineBreakMode=LineBreakMode.NoWrap, Text=separator, TextColor=Helpers.Color.GridHeaderTextColor.ToFormsColor()};
			// Spans columns 0 to 3 of row 2, so the line crosses the side margins too; NoWrap
			// clips the long underscore run to that width.
			PopupView.Children.Add(SeparaorLabel, 0, 3, 2,3);
			
			var blue = Helpers.Color.AddPatientLabelColor.ToFormsColor();
			var black = Helpers.Color.Black.ToFormsColor();
			
			var notesStackLayout = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions=LayoutOptions.StartAndExpand};
			
			notesStackLayout.Children.Add (new Label () { Text = "Notes", Font = Font.SystemFontOfSize(Pages.HomePage.LabelFontSize, FontAttributes.Bold), TextColor=blue });

			// Auto-sizing is off, so the editor keeps its 140-unit height and does not grow with
			// long notes.
			notesEditor = new Editor () {
				AutoSize = EditorAutoSizeOption.Disabled,
				TextColor = black,
				BackgroundColor = Helpers.Color.LightBackground.ToFormsColor(),
				HeightRequest = 140
			};
			
      		notesEditor.SetBinding (Editor.TextProperty, "ApptNotes");

			notesStackLayout.Children.Add (notesEditor);
			PopupView.Children.Add (notesStackLayout, 1, 4);

			
			var PopupFrame = new Frame {
				Content = PopupView,
				Padding = 5,
				OutlineColor = Helpers.Color.GridAltRowBackground.ToFormsColor (),
				BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
				HasShadow=true
			};

			var pageView = new RelativeLayout ();
			pageView.Children.Add (dimView, Constraint.Constant (0), Constraint.Constant (0), Constraint.RelativeToParent ((parent) => {
				return parent.Width;
			}), Constraint.RelativeToParent ((parent) => {
				return parent.Height;
			}));
			
			if (Device.Idiom == TargetIdiom.Phone) {
						// On phones the popup keeps a 10-unit margin on each side; a null height
						// lets the frame size itself to its content.
						pageView.Children.Add (PopupFrame, Constraint.RelativeToParent ((parent) => { return 10; }), Constraint.Constant (Device.OnPlatform(30, 40, 40)), Constraint.RelativeToParent ((parent) => {
					return parent.Width - 20;
				}), null);
			} else {
					// On larger idioms the x offset is half of the remaining 25%, which centres
					// the popup: for a width of 800, x is 100 and the width is 600.
					pageView.Children.Add (PopupFrame, Constraint.RelativeToParent ((parent) => { return parent.Width * 0.25 / 2; }), Constraint.Constant (Device.OnPlatform(60, 40, 40)), Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.75;
				}), null);
			}
			
			// Provides overlay that would prevent actions like
			// multiple execution of save since API lag may take some time.
			var pleaseWaitView = new PleaseWaitView(base.BindingContext as BaseViewModel, "Saving Notes");
			// Uses the same x and width formulas as the popup and takes its height from the popup
			// frame's rendered height, so the overlay sits over the popup while a save runs.
			pageView.Children.Add(pleaseWaitView,
						Constraint.RelativeToParent(parent =>
						{
							return Device.Idiom == TargetIdiom.Phone ? 10 : (parent.Width * 0.25 / 2);
						}), Constraint.Constant (Device.OnPlatform(60, 40, 40)),

						Constraint.RelativeToParent(parent =>
						{
							return Device.Idiom == TargetIdiom.Phone ? parent.Width - 20 : (parent.Width * 0.75);
						}),
						Constraint.RelativeToView(PopupFrame,
						(parent, sibling) =>
						{
							return sibling.Height;
						}));


			Content = pageView;
		}
	}
}
