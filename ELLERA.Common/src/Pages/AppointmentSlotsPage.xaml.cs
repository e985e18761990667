/*
 * Builds an appointment-slots screen in code by stacking a toolbar, a week-day strip, a
 * selected-date label, a one-day slot view and add/edit/delete buttons in a RelativeLayout. Each
 * section's position is computed from the section above it. The page creates its own view model as
 * BindingContext before building any controls, because construction reads that view model and
 * binds to its properties. A visible framed label stands in for a hidden picker, and tapping the
 * frame focuses that picker to open its list. MessagingCenter subscriptions made at construction
 * and on appearing are removed when a BaseViewModel sends the closing message.
 */
using System;
using Xamarin.Forms;

namespace ELLERA.Common.Pages
{

	public class AppointmentSlotsPage : BaseContentPage
	{
		public readonly static NamedSize LabelFontSize = Device.Idiom == TargetIdiom.Phone ? NamedSize.Large : NamedSize.Large;
		/// <summary>
		/// The down-arrow glyph uses Micro on phones and Small on other idioms.
		/// </summary>
		public readonly static NamedSize IconFontSize = Device.Idiom == TargetIdiom.Phone ? NamedSize.Micro : NamedSize.Small;
		static Xamarin.Forms.Color HyperlinkColor = ELLERA.Common.Helpers.Color.Blue.ToFormsColor();
		static Xamarin.Forms.Color HeaderBackgroundColor = Xamarin.Forms.Color.FromRgb(248, 248, 248);
		/// <summary>
		/// Used as the page background. It shows through the 2-unit gaps left between stacked
		/// sections, so those gaps read as separator lines.
		/// </summary>
		static Xamarin.Forms.Color SeparatorColor = Xamarin.Forms.Color.FromRgb(204, 204, 204);
		static Xamarin.Forms.Color BlueBackgroundColor = ELLERA.Common.Helpers.Color.DarkBlueBackground.ToFormsColor();

		internal RelativeLayout MainLayout;
		/// <summary>
		/// Each suffixed Button is the non-phone twin of the Image field with the same base name.
		/// Only one of each pair is ever created, so the other stays null on a given idiom.
		/// </summary>
		internal Button BackToMainPageButton1;
		internal Button RefreshButton1;
		internal Image BackToMainPageButton;
		internal Image RefreshButton;
		internal Grid NavToolBar;
		internal ELLERA.Common.Views.WeekDayPicker MyWeekDayPicker;
		internal StackLayout slDateSelected;
		internal ContentView cvOneDayView;
		/// <summary>
		/// Holds the real item list and the two-way selection. It is never shown, and its list is
		/// opened through the frame below.
		/// </summary>
		internal global::Common.Controls.ExtendedPicker HiddenProviderOrResourcePicker;
		/// <summary>
		/// Visible frame the user taps. Its tap focuses the hidden picker.
		/// </summary>
		internal Frame CurrentProviderOrResourcePicker;
		internal Label selectedPOrRLabel;
		internal Label downArrowButtonLabel;
		internal ELLERA.Common.Views.CalendarSelectorView cvCalendarSelectorView;
		internal ContentView cvCSVPlaceHolder;

		/// <summary>
		/// Attached to the visible frame in InitializeCustomProviderOrResourceListSelector. Its
		/// Tapped handler is detached when the page-closing message arrives.
		/// </summary>
		internal Xamarin.Forms.TapGestureRecognizer pickerGestureRecognizer  = new Xamarin.Forms.TapGestureRecognizer {
																			 NumberOfTapsRequired = 1
																			};
		internal Xamarin.Forms.TapGestureRecognizer pickerGestureRecognizer2 = new Xamarin.Forms.TapGestureRecognizer
																			 {
																			 	NumberOfTapsRequired = 1
																			 };

		internal Xamarin.Forms.TapGestureRecognizer pickerGestureRecognizer3 = new Xamarin.Forms.TapGestureRecognizer {
																			 NumberOfTapsRequired = 1
																			 };

		/// <summary>
		/// Yields null if BindingContext is not an AppointmentSlotsPageViewModel. The Initialize
		/// methods dereference it, so BindingContext must be set before they run.
		/// </summary>
		ELLERA.Common.ViewModels.AppointmentSlotsPageViewModel ViewModel
		{
			get { return BindingContext as ELLERA.Common.ViewModels.AppointmentSlotsPageViewModel; }
		}


		public AppointmentSlotsPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);
			// Must come before InitializeComponent. The hidden picker reads its Title from this
			// view model, and DayView is built from it.
			BindingContext = new ELLERA.Common.ViewModels.AppointmentSlotsPageViewModel();
			InitializeComponent();
			this.BackgroundColor = SeparatorColor;
		}

		/// <summary>
		/// The Initialize calls must keep this order. Each section's constraints reference views
		/// created earlier (NavToolBar, MyWeekDayPicker, slDateSelected, cvOneDayView), and
		/// RelativeLayout draws later children on top, so the calendar popup and please-wait
		/// overlay cover the sections. The closing-message handler unsubscribes every message this
		/// page subscribes to, including the one added in OnAppearing, and unhooks the frame's tap
		/// handler.
		/// </summary>
		void InitializeComponent()
		{
			MainLayout = new RelativeLayout();
			InitializeNavigationToolbar();
			InitializeWeekViewSection();
			InitializeAppointmentSlotsSection();
			InitializeAddEditAppointmentButtons();
			InitializeCalendarPopup();
			InitializeProviderOrResourcePopups();
			InitializePleaseWait();
			Content = MainLayout;

			
			MessagingCenter.Subscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn", (o) => {
			                                          	HiddenProviderOrResourcePicker.Unfocus();
			                                          });

			MessagingCenter.Subscribe<ELLERA.Common.ViewModels.BaseViewModel>(this, "AppointmentSlotsPageClosing", (o) => {
			                        MessagingCenter.Unsubscribe<NavigationPage>(this,"ShowPinEntryIfUserIsLoggedIn");
				                    MessagingCenter.Unsubscribe<ELLERA.Common.ViewModels.BaseViewModel>(this, "AppointmentSlotsPageClosing");
									 pickerGestureRecognizer.Tapped -= TapGestureRecognizer2_Tapped;
									 MessagingCenter.Unsubscribe<ELLERA.Common.ViewModels.WeekDayPickerViewModel>(this, "IsCalendarSelectorVisibleChanged");
			                  }
			                  );

		}

		/// <summary>
		/// Four columns: the back button in the auto column 0, the picker frame in star column 1,
		/// the hidden picker in a 1-unit column 2, and refresh in auto column 3. The 35-unit row
		/// plus 5-unit top and bottom padding makes the toolbar 45 units tall, because its height
		/// constraint is null and it sizes itself.
		/// </summary>
		internal void InitializeNavigationToolbar()
		{
			NavToolBar = new Grid
			{
			 Padding = new Thickness(5, 5, 5, 5),
			 BackgroundColor = Xamarin.Forms.Color.White,
			 RowDefinitions =
			 {
				 new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) },
			 },
			 ColumnDefinitions =
			 {
				 new ColumnDefinition { Width = GridLength.Auto },
				 new ColumnDefinition { Width = GridLength.Star },
				 new ColumnDefinition { Width = new GridLength(1,GridUnitType.Absolute) },
				 new ColumnDefinition { Width = GridLength.Auto }
			 },
			 
			  
			};

			InitializeBackToMainPageButton();
			// Phones get the image button and other idioms get the text button, matching whichever
			// one InitializeBackToMainPageButton created.
			if (Device.Idiom==TargetIdiom.Phone)
				NavToolBar.Children.Add(BackToMainPageButton, 0, 0);
			else NavToolBar.Children.Add(BackToMainPageButton1, 0, 0);

			InitializeHiddenProviderOrResourcePicker();
			NavToolBar.Children.Add(HiddenProviderOrResourcePicker, 2, 0);
			InitializeCustomProviderOrResourceListSelector();
			// The StackLayout fills column 1, and the frame is centered inside it, so the selector
			// stays centered whatever the side buttons' widths.
			var stackCenter = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { CurrentProviderOrResourcePicker }, Padding = 0, Margin = 0 };
			CurrentProviderOrResourcePicker.HorizontalOptions = LayoutOptions.Center;
			CurrentProviderOrResourcePicker.VerticalOptions = LayoutOptions.CenterAndExpand;
			NavToolBar.Children.Add(stackCenter, 1, 0);

			InitializeRefreshButton();
			if (Device.Idiom==TargetIdiom.Phone)
				NavToolBar.Children.Add(RefreshButton, 3, 0);
			else
				NavToolBar.Children.Add(RefreshButton1, 3, 0);
			MainLayout.Children.Add(NavToolBar,
									Constraint.Constant(0),//Left
									Constraint.Constant(0),//Top
									Constraint.RelativeToParent((parent) => { return parent.Width; }),//Width
									null	//Height
							  );
		}

		void InitializeBackToMainPageButton()
		{
			// On non-phone idioms, a plain text button is bound to BackToMainPageCommand on the
			// inherited binding context.
			if (Device.Idiom!=TargetIdiom.Phone)
			{
				BackToMainPageButton1 = new Button
				{
				 Font = Font.SystemFontOfSize(NamedSize.Small),
				 Padding = new Thickness(0),
				 Text = "Back",
				};

				BackToMainPageButton1.SetBinding(Button.CommandProperty, "BackToMainPageCommand");
			}
			else
			{
				BackToMainPageButton = ELLERA.Common.Helpers.PlatformUtil.CreatePictureButton("left_arrow_595959.png", HomePage.TbIconSize, "BackToMainPageCommand", HomePage.IconFontSize);
				// OnPlatform takes the iOS, Android and WinPhone values in that order. Only iOS
				// gets a fixed width; -1 leaves the width unrequested on the others.
				BackToMainPageButton.WidthRequest = Device.OnPlatform<int>(HomePage.TbIconSize, -1, -1);
			}
		}

		void InitializeRefreshButton()
		{
			if (Device.Idiom!=TargetIdiom.Phone)
			{
				RefreshButton1 = new Button
				{
				 Font = Font.SystemFontOfSize(NamedSize.Small),
				 Padding = new Thickness(0),
				 Text = "Refresh",
				};

				RefreshButton1.SetBinding(Button.CommandProperty, "RefreshCommand");
			}
			else
			{
				// Phone-only image button bound to RefreshCommand, matching the text button used
				// on other idioms.
				RefreshButton = ELLERA.Common.Helpers.PlatformUtil.CreatePictureButton("reload_24_595959.png", HomePage.TbIconSize, "RefreshCommand", HomePage.IconFontSize);
			}
		}

		void InitializeHiddenProviderOrResourcePicker()
		{
			HiddenProviderOrResourcePicker = new global::Common.Controls.ExtendedPicker
			{
			 // The title is read once from the view model here, not bound, so later changes to
			 // SelectProviderOrResource do not reach it.
			 Title = ViewModel.SelectProviderOrResource,
			 VerticalOptions = LayoutOptions.StartAndExpand,
			 ItemDisplayBinding = new Binding("Name", BindingMode.Default, null, null),
			}; 

			// On iOS, the selection is committed only when the picker is dismissed, not while the
			// wheel scrolls.
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(HiddenProviderOrResourcePicker.On <Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
			// Some of the Apple devices display picker with default titleColor in the drop-down popup
			HiddenProviderOrResourcePicker.TextColor = Xamarin.Forms.Color.Blue;
			HiddenProviderOrResourcePicker.BackgroundColor = Xamarin.Forms.Color.Khaki;

			// The two-way binding pushes the user's choice back into SelectedProviderOrResource on
			// the view model.
			HiddenProviderOrResourcePicker.SetBinding(Picker.SelectedItemProperty, new Binding(@"SelectedProviderOrResource", BindingMode.TwoWay));
			HiddenProviderOrResourcePicker.SetBinding(Picker.ItemsSourceProperty, new Binding(@"ProviderOrResourceList", BindingMode.TwoWay));
			// We display the titled custom selector instead of typical titleless picker, so the hidden selector is not really visible like a normal picker
			HiddenProviderOrResourcePicker.IsVisible = false;
		}

		void InitializeCustomProviderOrResourceListSelector()
		{
			// Columns are a 20-unit spacer, the star-width label, a 20-unit spacer, the auto-width
			// arrow and a 5-unit right margin.
			var innerGrid = new Grid
			{
			 RowDefinitions = {new RowDefinition {Height = GridLength.Auto}},
			 ColumnDefinitions =
			 {
				  new ColumnDefinition {Width = new GridLength(20,GridUnitType.Absolute)},
				  new ColumnDefinition {Width = GridLength.Star},
				  new ColumnDefinition {Width = new GridLength(20,GridUnitType.Absolute)},
				  new ColumnDefinition {Width = GridLength.Auto},
				  new ColumnDefinition {Width = new GridLength(5,GridUnitType.Absolute) }
				}
		 	};

			// Keeps the selector at least 200 units wide when the toolbar is tight.
			innerGrid.MinimumWidthRequest = 200;

			var sLayout = new StackLayout{Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
			};

			selectedPOrRLabel = new Label {
			TextColor = Xamarin.Forms.Color.FromRgb(153, 153, 153),
			Font = Xamarin.Forms.Font.SystemFontOfSize(LabelFontSize),
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
		 };

			// The label text comes from the same view-model property that supplied the hidden
			// picker's title.
			selectedPOrRLabel.SetBinding(Label.TextProperty, new Binding("SelectProviderOrResource", BindingMode.Default, null, null));
			innerGrid.Children.Add(selectedPOrRLabel, 1, 0);

			downArrowButtonLabel = new Label
			{
			 Text = "▼",
			 TextColor = Xamarin.Forms.Color.Black,
			 Font = Xamarin.Forms.Font.SystemFontOfSize(IconFontSize, FontAttributes.Bold),
			 VerticalOptions = LayoutOptions.Center,
			 HorizontalOptions = LayoutOptions.End,
			};
			

			innerGrid.Children.Add(downArrowButtonLabel, 3, 0);

			sLayout.Children.Add(innerGrid);

			CurrentProviderOrResourcePicker = new Frame
			{
			 CornerRadius = 2,
			 BackgroundColor = Xamarin.Forms.Color.White,
			 Content = sLayout,
			 Padding = new Thickness(5, 2, 0, 2),
			 OutlineColor = Xamarin.Forms.Color.Black
			};

			// This handler is removed in the page-closing message handler.
			pickerGestureRecognizer.Tapped += TapGestureRecognizer2_Tapped;
			CurrentProviderOrResourcePicker.GestureRecognizers.Add(pickerGestureRecognizer);
			}

		/// <summary>
		/// Runs on the main thread because it drives a native control. It focuses the hidden picker
		/// to open its list, then unfocuses it again on Android versions below 9.
		/// </summary>
		void TapGestureRecognizer2_Tapped(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(()=>
									{
				HiddenProviderOrResourcePicker.Focus();
				//Focus makes an Android picker control drop down by default but as some of devices do not like it
				//so we just try choosing and touching it and even programmatically drop it down
				string AndroidVersion = Android.OS.Build.VERSION.Release;
				int version = 0;
				// Keeps only the major part of the release string. For example, "8.1.0" becomes
				// "8", while "10" has no dot and stays "10".
				if (AndroidVersion.Contains("."))
				{
					AndroidVersion = AndroidVersion.Substring(0, AndroidVersion.IndexOf("."));
				}
                try
                {
					// A non-numeric string throws and is swallowed here, leaving version at 0,
					// which the check below treats as older than 9.
					version = Convert.ToInt32(AndroidVersion);
                }
                catch (Exception)
                {
                }
				// Example: "8" gives 8, so the picker is unfocused right after being focused. "10"
				// gives 10, so it stays focused.
				if (version<9)
					HiddenProviderOrResourcePicker.Unfocus();
			});
		}

		void AddTopPaddingForNotOverlappingiOSDeviceTopStatusBar()
		{
		}

	   
		public void InitializeWeekViewSection()
		{
			// The callback copies the day chosen in the week strip into the page view model's
			// SelectedDate.
			MyWeekDayPicker = new ELLERA.Common.Views.WeekDayPicker(
				(DateTime dt) =>
				{
					this.ViewModel.SelectedDate = dt;
				});
			MainLayout.Children.Add(
					  MyWeekDayPicker,//element
					  Constraint.RelativeToView(NavToolBar, (parent, sibling) =>
												{
													return
													sibling.X + 0.0;// element.X rel to sibling X=0.0; typically = 0 units
												}),//x
					  Constraint.RelativeToView(NavToolBar, (parent, sibling) =>
												{
													return
													sibling.Y + sibling.Height + 2;
												}),//y
					 Constraint.RelativeToParent((parent) => { return parent.Width; }),//Width
					  null	//Height
					);
		}

		void InitializeAppointmentSlotsSection()
		{
			var dateSelectedLabel = new Label { 
			TextColor = Xamarin.Forms.Color.FromRgb(68, 178, 157),
			Margin = new Thickness(10,0,0,0)
			};
			// Shows the view model's SelectedDateString above the slot view.
			dateSelectedLabel.SetBinding(Label.TextProperty, "SelectedDateString", BindingMode.Default, null, null);

			slDateSelected = new StackLayout {
				BackgroundColor = Xamarin.Forms.Color.White,
				Orientation = StackOrientation.Vertical,
				Children = { dateSelectedLabel },
				VerticalOptions = LayoutOptions.FillAndExpand
			};



			MainLayout.Children.Add(
			slDateSelected ,//element
			Constraint.RelativeToView(MyWeekDayPicker, (parent, sibling) =>
			{
				return
				sibling.X + 0;// element.X rel to sibling X=0.0; typically = 0 units
			}),//x
			Constraint.RelativeToView(MyWeekDayPicker, (parent, sibling) =>
			{
				return
				sibling.Y + sibling.Height+2;
			}),//y
			   Constraint.RelativeToParent((parent) => { return parent.Width; }),//Width
			null	//Height
		  );

			// Timer and slots
			cvOneDayView = new ContentView
			{
			 Content = new ELLERA.Common.Views.DayView(ViewModel, ViewModel.OneDayViewModel) {BackgroundColor = Xamarin.Forms.Color.Yellow}
			};
		
			// The slot view fills the vertical space left between the date label and the button
			// bar.
			MainLayout.Children.Add(cvOneDayView,
									Constraint.RelativeToView(slDateSelected, (parent, sibling) =>
															  {
															  	return
														  (double)0;
															  }),//x
									Constraint.RelativeToView(slDateSelected, (parent, sibling) =>
															  {
															  	return
														  (double)(sibling.Y + sibling.Height);
															  }), //y
									Constraint.RelativeToParent((parent) => { return parent.Width; }),//Width
									Constraint.RelativeToView(slDateSelected, (parent, sibling) =>
															  {
															  	// Example: with parent 800, date label 20, toolbar
															  	// 45 and week picker 80, the height is
															  	// 800-20-45-80-4-69 = 582. The 4 covers the two
															  	// 2-unit gaps above, and 69 equals the button grid's
															  	// 8+53+8 rows placed directly below.
															  	return
														  (double)(parent.Height - sibling.Height - NavToolBar.Height - MyWeekDayPicker.Height - 4
																											  - 69//nav bottom bar heights
															  );
															  }) //Height
							  				);
		}

		void InitializeAddEditAppointmentButtons()
		{
			// Icons are requested at 26 on iOS and 64 on other platforms.
			var btnAdd = ELLERA.Common.Helpers.PlatformUtil.CreatePictureButton("AddApptWhite.png", (Device.OS==TargetPlatform.iOS) ? 26 : 64, "AddAppointmentCommand", NamedSize.Medium, "ADD");
			var btnEdit = ELLERA.Common.Helpers.PlatformUtil.CreatePictureButton("EditApptWhite.png", (Device.OS==TargetPlatform.iOS) ? 26 : 64, "EditAppointmentCommand", NamedSize.Medium, "EDIT");
			var btnDelete = ELLERA.Common.Helpers.PlatformUtil.CreatePictureButton("DeleteApptWhite.png", (Device.OS==TargetPlatform.iOS) ? 26 : 64, "DeleteAppointmentCommand", NamedSize.Medium, "DELETE");

			btnAdd.SetBinding(VisualElement.IsEnabledProperty, "IsAddAppointmentEnabled");
			btnEdit.SetBinding(VisualElement.IsEnabledProperty, "IsEditAppointmentEnabled");
			// Delete shares Edit's enable flag and colors, so the two are always enabled or
			// disabled together.
			btnDelete.SetBinding(VisualElement.IsEnabledProperty, "IsEditAppointmentEnabled");
			btnAdd.SetBinding(VisualElement.BackgroundColorProperty, "ImageButtonBackgroundColor");
			btnAdd.SetBinding(Button.TextColorProperty, "ImageButtonTextColor");
			// The image source is re-derived from the enable flag through a converter given the
			// button's base image name.
			btnAdd.SetBinding(global::Common.Controls.ImageButton.SourceProperty, "IsAddAppointmentEnabled", BindingMode.Default, new ELLERA.Common.ValueConverters.ImageButtonSourceConverter("AddApptWhite.png"));

			btnEdit.SetBinding(VisualElement.BackgroundColorProperty, "EditDeleteButtonBackgroundColor");
			btnEdit.SetBinding(Button.TextColorProperty, "EditDeleteButtonTextColor");
			btnEdit.SetBinding(global::Common.Controls.ImageButton.SourceProperty, "IsEditAppointmentEnabled", BindingMode.Default, new ELLERA.Common.ValueConverters.ImageButtonSourceConverter("EditApptWhite.png"));
			btnDelete.SetBinding(VisualElement.BackgroundColorProperty, "EditDeleteButtonBackgroundColor");
			btnDelete.SetBinding(Button.TextColorProperty, "EditDeleteButtonTextColor");

			btnDelete.SetBinding(global::Common.Controls.ImageButton.SourceProperty, "IsEditAppointmentEnabled", BindingMode.Default, new ELLERA.Common.ValueConverters.ImageButtonSourceConverter("DeleteApptWhite.png"));

			// Three equal star columns hold the buttons, separated by 2-unit gaps, with 8-unit
			// outer margins. The rows total 69 units, which the slot-view height calculation
			// subtracts.
			var innerGrid = new Grid
			{
			 VerticalOptions = LayoutOptions.FillAndExpand,
			 BackgroundColor = Xamarin.Forms.Color.White,
			 ColumnSpacing = 0,
			 RowSpacing = 0,
			 Padding = 0,
			 RowDefinitions = 
			 {
				 new RowDefinition { Height = new GridLength(8,GridUnitType.Absolute) },
				 new RowDefinition { Height = new GridLength(53,GridUnitType.Absolute) },
				 new RowDefinition { Height = new GridLength(8,GridUnitType.Absolute) }, 
			 },
			 ColumnDefinitions =
			 {
				 new ColumnDefinition { Width = new GridLength(8,GridUnitType.Absolute) },
				 new ColumnDefinition { Width = new GridLength(1.0,GridUnitType.Star) },
				 new ColumnDefinition { Width = new GridLength(2,GridUnitType.Absolute) }, 
				 new ColumnDefinition { Width = new GridLength(1.0,GridUnitType.Star) },
				 new ColumnDefinition { Width = new GridLength(2,GridUnitType.Absolute) }, 
				 new ColumnDefinition { Width = new GridLength(1.0,GridUnitType.Star) }, 
				 new ColumnDefinition { Width = new GridLength(8,GridUnitType.Absolute) }
			 }
			};
			innerGrid.Children.Add(btnAdd, 1, 1);
			innerGrid.Children.Add(btnEdit, 3, 1);
			innerGrid.Children.Add(btnDelete, 5, 1);

			// Placed directly under the slot view, at its bottom edge.
			MainLayout.Children.Add(innerGrid,
									Constraint.RelativeToView(cvOneDayView, (parent, sibling) =>
															  {
															  	return
														  (double)(sibling.X + 0);
															  }),//x
									Constraint.RelativeToView(cvOneDayView, (parent, sibling) =>
															  {
															  	return
														  (double)(sibling.Y + sibling.Height);
															  }),//y
									Constraint.RelativeToParent((parent) => { return parent.Width; }),//Width
									null	//Height
							  );
		}


		void InitializeCalendarPopup()
		{
			// The WeekDayPicker's BindingContext must already be a WeekDayPickerViewModel, or this
			// cast throws. Dates picked in the calendar go to that view model's
			// ProcessSelectedDateAsync.
			cvCalendarSelectorView = new ELLERA.Common.Views.CalendarSelectorView(((ELLERA.Common.ViewModels.WeekDayPickerViewModel)MyWeekDayPicker.BindingContext).ProcessSelectedDateAsync, MyWeekDayPicker.BindingContext as ELLERA.Common.ViewModels.BaseViewModel, null, 320);
			cvCalendarSelectorView.caratTop.IsVisible = false;
			cvCSVPlaceHolder = new ContentView
			{
			Content = cvCalendarSelectorView
			};

			// The overlay is shown or hidden through IsCalendarSelectorVisible, resolved against
			// the inherited binding context.
			cvCSVPlaceHolder.SetBinding(ContentView.IsVisibleProperty, "IsCalendarSelectorVisible", BindingMode.Default, null, null);
			// Added after the sections, so when visible it covers them from the top, as wide as
			// the week strip and as tall as the page.
			MainLayout.Children.Add(cvCSVPlaceHolder,
									Constraint.Constant(0), //Left
									Constraint.Constant(0),//Top
									Constraint.RelativeToView(MyWeekDayPicker, (parent, sibling) =>
															  {
															  	return
														  (double)(sibling.Width);
															  }),//Width
									Constraint.RelativeToParent((parent) => {
														   return (double)(parent.Height);
														  }
													 )//Height
							  );
		}

		void InitializeProviderOrResourcePopups()
		{
		}

		
		public void InitializePleaseWait()
		{
			// Added last, so it draws above everything else and covers the whole page. It receives
			// the page view model.
			StackLayout pleaseWaitView = new ELLERA.Common.Views.PleaseWaitView(BindingContext as ELLERA.Common.ViewModels.BaseViewModel, "Loading Data");

			MainLayout.Children.Add(
					pleaseWaitView,
					Constraint.Constant(0), //Left
					Constraint.Constant(0),//Top, 0.0
					Constraint.RelativeToParent((parent) => { return parent.Width; }),
					Constraint.RelativeToParent((parent) => { return parent.Height; })
					);
		}


		public override void OnPageActivated()
		{
			
		}

		/// <summary>
		/// async void, so the base call and the UI run first while the week picker's setup
		/// completes later.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();
			await ((ELLERA.Common.ViewModels.WeekDayPickerViewModel)MyWeekDayPicker.BindingContext).SetupAsync();
			// Unsubscribing before subscribing keeps repeated appearances from stacking duplicate
			// handlers.
			MessagingCenter.Unsubscribe<ELLERA.Common.ViewModels.WeekDayPickerViewModel>(this, "IsCalendarSelectorVisibleChanged");
			// Registered only after SetupAsync completes, so messages sent during setup are not
			// seen. The handler moves the calendar popup to the sender's SelectedDate.
			MessagingCenter.Subscribe<ELLERA.Common.ViewModels.WeekDayPickerViewModel>(this, "IsCalendarSelectorVisibleChanged", (o2)=>{
																										                        cvCalendarSelectorView.SetCalendarStartDate(o2.SelectedDate);
																										                    }
													   );
		}
	}
}
