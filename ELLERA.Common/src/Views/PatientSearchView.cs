/*
 * Builds a popup patient search panel in code and binds it to a PatientSearchViewModel created
 * from the caller's callback. A dimmed full-screen backdrop sits under a framed panel holding a
 * toolbar, a divider, a search entry row, column headers and a result list, with a loading overlay
 * laid over that panel. A search runs when the user taps the search icon or completes the entry.
 * Picking a list row stores it as the view model's SelectedItem and executes
 * SendBackSelectedItemsCommand. Each new list cell takes a running row number from the rowNum
 * field, which the view model resets to 0 through the "ResetRowCounter" message.
 */
using System;
using Common.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Models;
using ELLERA.Common.Pages;


namespace ELLERA.Common.Views
{
	public class PatientSearchView : ContentView
	{
		/// <summary>
		/// Its Text is bound to the view model's SearchCriteria, so typed text reaches the view
		/// model that the search command reads.
		/// </summary>
		Entry searchCriteria;
		/// <summary>
		/// Kept as a field so the Cancel and Add Patient click handlers can move focus onto it.
		/// </summary>
		Image searchIcon;
		/// <summary>
		/// Counts the cells the list template has built; each new cell takes the current value and
		/// then increments it, e.g. after a reset the next three cells get 0, 1 and 2.
		/// </summary>
		int rowNum;

		/// <summary>
		/// Yields null if BindingContext is not a BaseViewModel; the PatientSearchViewModel casts
		/// below depend on a constructor having set one first.
		/// </summary>
		BaseViewModel ViewModel
		{
			get
			{
				return BindingContext as BaseViewModel;
			}
		}

		/// <summary>
		/// BindingContext must be set before CreateStandardView runs, because that method reads
		/// commands straight off the view model and binds controls to its properties.
		/// </summary>
		public PatientSearchView(Action<PatientInfo> callback)
		{
			BindingContext = new PatientSearchViewModel(callback);
			CreateStandardView();
		}

		/// <summary>
		/// quickAddEnabled goes to the view model, where IsQuickAddEnabled controls whether the Add
		/// Patient button is visible.
		/// </summary>
		public PatientSearchView(Action<PatientInfo> callback, bool quickAddEnabled)
		{
			BindingContext = new PatientSearchViewModel(callback, quickAddEnabled);
			CreateStandardView();
		}

		void CreateStandardView()
		{
			// Subscribed with this view as the subscriber, so cells built after a reset number
			// again from 0.
			MessagingCenter.Subscribe<PatientSearchViewModel>(this, "ResetRowCounter", (o) =>
			{
				rowNum = 0;
			});

			// Added later with the layout's full width and height, so it covers everything behind
			// the panel; tapping this backdrop runs the same cancel command as the Cancel button.
			var mainFrame = new Frame
			{
				Content = new Label { Text = "" },
				OutlineColor = Color.FromRgb(6, 104, 207),
				BackgroundColor = Color.FromRgba(0, 0, 0, .4),
				HasShadow = true
			};
			mainFrame.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = (BindingContext as PatientSearchViewModel).CancelSelectedItemsCommand
			});

			// Rows 0 and 6 and columns 0 and 2 are 10-unit margins; rows 1 to 5 hold the toolbar,
			// divider, search row, headers and the list, and only the star row 5 grows with the
			// space.
			var popupChildGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = 10 },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = 10 }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = 10 },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = 10 }
				},

				ColumnSpacing = 1,
				RowSpacing = 1,
				Padding = 0,
				BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var topSearchBar = new LRCToolbarView<PatientSearchViewModel>(BindingContext as PatientSearchViewModel, true, false, true)
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			var cancelButton = new Button
			{
				Text = "Cancel",
				Font = Font.SystemFontOfSize(HomePage.LabelFontSize)
			};
			// The button both runs the bound CancelSelectedItemsCommand and raises Clicked, whose
			// handler moves focus to the search icon.
			cancelButton.SetBinding(Button.CommandProperty, "CancelSelectedItemsCommand");
			cancelButton.Clicked += cancelButton_Clicked;

			topSearchBar.AddToobarView(cancelButton, LRCPosition.Left);

			var lblTitle = new Label
			{
				Text = "Search",
				Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center,

			};
			topSearchBar.AddToobarView(lblTitle, LRCPosition.Center);

			var addPatientButton = new Button
			{
				Text = "Add Patient",
				Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
				WidthRequest = 90
			};
			addPatientButton.SetBinding(Button.CommandProperty, "AddPatientCommand");
			// Hidden unless the view model reports quick add as enabled.
			addPatientButton.SetBinding(Button.IsVisibleProperty, "IsQuickAddEnabled");
			addPatientButton.Clicked += addPatientButton_Clicked;
			topSearchBar.AddToobarView(addPatientButton, LRCPosition.Right);

			var intakeButton = new Button
			{
				Text = "Intake",
				Font = Font.SystemFontOfSize(HomePage.LabelFontSize)
			};
			intakeButton.SetBinding(Button.CommandProperty, "LaunchPatientIntakeCommand");
			// Shown only while the view model's IsPatientIntakeEnabled is true.
			intakeButton.SetBinding(Button.IsVisibleProperty, "IsPatientIntakeEnabled");
			topSearchBar.AddToobarView(intakeButton, LRCPosition.Right);

			popupChildGrid.Children.Add(topSearchBar, 1, 1);

			var divider = "_______________________________________________________________________________________________________________________________________________________________________________";
			var dividerLabel = new Label
			{
				LineBreakMode = LineBreakMode.NoWrap,
				TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor()
			};
			dividerLabel.Text = divider;
			// The left, right, top, bottom overload spans columns 0 through 2 of row 2, and NoWrap
			// keeps the long underscore run on one line, cut off at the panel's edge.
			popupChildGrid.Children.Add(dividerLabel, 0, 3, 2, 3);

			// Five columns: 5-unit margins on both sides, auto-sized search and clear icons, and
			// the entry in the star column taking the rest.
			var searchCriteriaRow = new Grid
			{
				RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto }
					},
				ColumnDefinitions =
					{
						new ColumnDefinition { Width = 5 },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = 5 }
					},
				BackgroundColor = Color.Transparent,
				ColumnSpacing = 1,
				RowSpacing = 1,
				Padding = 0
			};

			searchIcon = new Image
			{
				Source = Device.OnPlatform(ImageSource.FromFile("search_icon.png"), ImageSource.FromFile("search_icon.png"), ImageSource.FromFile("search_icon.png"))
			};
			searchIcon.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = (ViewModel as PatientSearchViewModel).PerformSearchCommand
			});

			searchCriteriaRow.Children.Add(searchIcon, 1, 0);
			searchCriteria = new Entry
			{
				Placeholder = "Search"
			};
			searchCriteria.SetBinding(Entry.TextProperty, "SearchCriteria");
			// Pressing return runs the same search command as tapping the icon, with a null
			// parameter.
			searchCriteria.Completed += (s, e) =>
			{
				(ViewModel as PatientSearchViewModel).PerformSearchCommand.Execute(null);
			};
			searchCriteriaRow.Children.Add(searchCriteria, 2, 0);

			var clearIcon = new Image
			{
				Source = Device.OnPlatform(ImageSource.FromFile("clear_icon.png"), ImageSource.FromFile("clear_icon.png"), ImageSource.FromFile("clear_icon.png"))
			};
			clearIcon.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = (ViewModel as PatientSearchViewModel).PerformClearCommand
			});

			searchCriteriaRow.Children.Add(clearIcon, 3, 0);

			var textFrame = new Frame
			{
				Content = searchCriteriaRow,
				Padding = 5,
				OutlineColor = Color.Transparent,
				BackgroundColor = Color.White,
				HasShadow = false
			};

			popupChildGrid.Children.Add(textFrame, 1, 3);

			// These column widths match the ones in CreateDTForList so the headers line up with
			// the cell columns; a change to one set must be made to the other.
			var headerRow = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = 20 },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = 10 }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength((Device.Idiom == TargetIdiom.Phone) ? 5 : 15) },
					new ColumnDefinition { Width =  new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = 1 },
					new ColumnDefinition { Width = new GridLength((Device.Idiom == TargetIdiom.Phone) ? 80 : 140)},
					new ColumnDefinition { Width = 1 },
					new ColumnDefinition { Width = new GridLength((Device.Idiom == TargetIdiom.Phone) ? 95 : 140)},
					new ColumnDefinition { Width = 3 }
				},

				BackgroundColor = Color.Transparent,
				ColumnSpacing = 1,
				RowSpacing = 1,
				Padding = 0,
				VerticalOptions = LayoutOptions.Center
			};

			var nameHeader = new Label
			{
				Text = "Name",
				Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
				TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
				BackgroundColor = Color.Transparent,
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var dobHeader = new Label
			{
				Text = "Date of Birth",
				Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
				TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
				BackgroundColor = Color.Transparent,
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var a1cHeader = new Label
			{
				Text = "Phone Number",
				Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
				TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
				BackgroundColor = Color.Transparent,
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};

			// Columns 1, 3 and 5 carry the labels; columns 2 and 4 are 1-unit gaps.
			headerRow.Children.Add(nameHeader, 1, 1);
			headerRow.Children.Add(dobHeader, 3, 1);
			headerRow.Children.Add(a1cHeader, 5, 1);

			popupChildGrid.Children.Add(headerRow, 1, 4);

			var lvItems = new ApptListView()
			{
				RowHeight = 84,
				HasUnevenRows = true,
				HeightRequest = 270,
				WidthRequest = 310
			};

			// Assigned once, not bound, so the list keeps the collection instance the view model
			// holds at this moment.
			lvItems.ItemsSource = (ViewModel as PatientSearchViewModel).AvailableItems;

			lvItems.ItemSelected += (object sender1, SelectedItemChangedEventArgs args) =>
			{
				// Setting SelectedItem to null below raises ItemSelected again with a null item;
				// this check ignores that second event, and clearing the selection lets the same
				// row be picked again.
				if (args.SelectedItem != null)
				{
					(ViewModel as PatientSearchViewModel).SelectedItem = args.SelectedItem as PatientInfo;
					lvItems.SelectedItem = null;
					(ViewModel as PatientSearchViewModel).SendBackSelectedItemsCommand.Execute(null);
				}
			};

			lvItems.ItemTemplate = CreateDTForList();

			var sv = new ScrollView
			{
				HeightRequest = (Device.Idiom == TargetIdiom.Phone) ? 170 : 270,
				WidthRequest = 310,
				Orientation = ScrollOrientation.Vertical,
				Content = lvItems
			};

			// The list goes straight into the star row of the panel grid.
			popupChildGrid.Children.Add(lvItems, 1, 5);

			var returnFrame = new Frame
			{
				Content = popupChildGrid,
				Padding = 5,
				OutlineColor = Helpers.Color.GridAltRowBackground.ToFormsColor(),
				BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
				HasShadow = true
			};

			var layout = new RelativeLayout();
			layout.Children.Add(mainFrame,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; })
			);


			// On a phone the panel sits 10 units in with width parent minus 20; elsewhere it takes
			// 75% of the width and is centred, e.g. a 1024-wide parent gives x = 128 and width
			// 768. The top offset is 60 on iOS and 40 on Android and Windows Phone.
			layout.Children.Add(returnFrame,
				Constraint.RelativeToParent((parent) => { return (Device.Idiom == TargetIdiom.Phone) ? 10 : (parent.Width * 0.25) / 2; }),
				Constraint.Constant(Device.OnPlatform(60, 40, 40)),
				Constraint.RelativeToParent((parent) => { return (Device.Idiom == TargetIdiom.Phone) ? parent.Width - 20 : parent.Width * 0.75; })
			);

			// Given the panel's x, y and width and a height that follows the panel's height, so
			// the loading indicator covers exactly the panel; it is added last and so is drawn
			// above it.
			var ai = new PleaseWaitView(BindingContext as BaseViewModel, "Loading Data");
			layout.Children.Add(ai,
				Constraint.RelativeToParent((parent) => { return (Device.Idiom == TargetIdiom.Phone) ? 10 : (parent.Width * 0.25) / 2; }),
				Constraint.Constant(Device.OnPlatform(60, 40, 40)),
				Constraint.RelativeToParent((parent) => { return (Device.Idiom == TargetIdiom.Phone) ? parent.Width - 20 : parent.Width * 0.75; }),
				Constraint.RelativeToView(returnFrame, (parent, sibling) => { return sibling.Height; })
			);


			this.Content = layout;
		}


		/// <summary>
		/// Moves focus off the entry to the search icon when Add Patient is clicked, alongside the
		/// button's bound command.
		/// </summary>
		void addPatientButton_Clicked(object sender, EventArgs e)
		{
			searchIcon.Focus();
		}

		void cancelButton_Clicked(object sender, EventArgs e)
		{
			searchIcon.Focus();
		}

		/// <summary>
		/// Xamarin.Forms runs the factory once for each cell it creates, so every call builds a new
		/// grid and labels and takes a new row number.
		/// </summary>
		DataTemplate CreateDTForList()
		{
			var dt = new DataTemplate(() =>
			{
				// Row height is 50 on phones and 84 elsewhere; the column widths must stay equal
				// to those of headerRow.
				var mapItem = new Grid
				{
					RowDefinitions =
				{
					new RowDefinition { Height = (Device.Idiom == TargetIdiom.Phone)?50:84 },
				},
					ColumnDefinitions =
				{
					new ColumnDefinition { Width = (Device.Idiom == TargetIdiom.Phone) ? 5 : 15 },
					new ColumnDefinition { Width =  new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = 1 },
					new ColumnDefinition { Width = new GridLength((Device.Idiom == TargetIdiom.Phone) ? 80 : 140)},
					new ColumnDefinition { Width = 1 },
					new ColumnDefinition { Width = new GridLength((Device.Idiom == TargetIdiom.Phone) ? 95 : 140)},
					new ColumnDefinition { Width = 3 }
				},

					ColumnSpacing = 1,
					RowSpacing = 1,
					Padding = 0,
					VerticalOptions = LayoutOptions.Center
				};

				var nameHeader = new Label
				{
					TextColor = Color.Black,
					Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
					XAlign = TextAlignment.Start,
					YAlign = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center
				};
				// Bound against the PatientInfo item that the list sets as the cell's context,
				// showing its Name, DateOfBirth and PrimaryPhone in columns 1, 3 and 5.
				nameHeader.SetBinding(Label.TextProperty, "Name");

				var dobHeader = new Label
				{
					TextColor = Color.Black,
					Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
					XAlign = TextAlignment.Start,
					YAlign = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center
				};
				dobHeader.SetBinding(Label.TextProperty, "DateOfBirth");

				var a1cHeader = new Label
				{
					TextColor = Color.Black,
					Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
					XAlign = TextAlignment.Start,
					YAlign = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center
				};
				a1cHeader.SetBinding(Label.TextProperty, "PrimaryPhone");

				mapItem.Children.Add(nameHeader, 1, 0);
				mapItem.Children.Add(dobHeader, 3, 0);
				mapItem.Children.Add(a1cHeader, 5, 0);

				// RowNum = rowNum++ stores the current count and then raises it, so RowNum
				// reflects the order in which cells are built, not where the item sits in
				// AvailableItems.
				return new CustomViewCell
				{
					View = mapItem,
					AltRowBackgroundColor = Helpers.Color.GridAltRowBackground.ToFormsColor(),
					BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
					RowNum = rowNum++,
					ShowSeparator = false
				};
			});
			return dt;
		}
	}
}
