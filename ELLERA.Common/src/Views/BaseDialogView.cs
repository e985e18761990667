/*
 * Shows a modal-style dialog over the current page. Its visibility, title, commands, items and
 * item count are all bound to members of the view model. A full-size backdrop sits under a
 * centered frame. The frame holds a grid with a Cancel/title/Done toolbar above a list of fields.
 * When the bound item count changes, the list's height is set to 48 per row, capped at seven rows,
 * and layout is forced. Each row comes from one template that places five editors in the same
 * cell, and the row item's own flags decide which of them are visible.
 */
#region Using Directives


using Xamarin.Forms;

using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;

using Color = ELLERA.Common.Helpers.Color;

#endregion

namespace ELLERA.Common.Views
{
	public class BaseDialogView : ReusableContentView
	{
		#region Internal Properties

		/// <summary>
		/// Defaults to 1, which matches the list's starting height of one 48-unit row. The
		/// constructor binds it two-way, so the view model drives it, and each change goes through
		/// OnItemCountChanged.
		/// </summary>
		public static BindableProperty ItemCountProperty = BindableProperty.Create<BaseDialogView, int>(o => o.ItemCount, 1, BindingMode.OneWay, null, OnItemCountChanged);

		public int ItemCount
		{
			get { return (int)GetValue(ItemCountProperty); }
			set { SetValue(ItemCountProperty, value); }
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// Used only inside nameof to build binding paths, so a null or non-BaseViewModel
		/// BindingContext does not affect those paths.
		/// </summary>
		dynamic ViewModel
		{
			get { return BindingContext as BaseViewModel; }
		}

		/// <summary>
		/// OnItemCountChanged resizes this field. The constructor reassigns it, and that new
		/// instance is the list actually placed in the dialog.
		/// </summary>
		ListView lvItems = new ListView()
		{
			RowHeight = 48
		};

		#endregion

		public BaseDialogView(string viewModelName) : base(viewModelName)
		{
			SetBinding(IsVisibleProperty, new Binding(GetPropertyName(nameof(ViewModel.IsDialogVisible))));
			SetBinding(ItemCountProperty, new Binding(GetPropertyName(nameof(ViewModel.ItemCount)), BindingMode.TwoWay));
			var background = new Frame()
			{
				Content = new Label { Text = "" },
				OutlineColor = Xamarin.Forms.Color.FromRgb(6, 104, 207),
				BackgroundColor = Xamarin.Forms.Color.FromRgba(0, 0, 0, 0.4),
				HasShadow = true,
			};
			// The recognizer has no command or handler, so tapping the dimmed area does nothing
			// and does not close the dialog.
			background.GestureRecognizers.Add(new TapGestureRecognizer());

			// Rows are a 5-unit gap, an auto-height toolbar row (1), a gap, a star row for the
			// list (3) and a gap. The 10-unit outer columns are margins, and content goes in
			// column 1.
			var dialog = new Grid
			{
				VerticalOptions = LayoutOptions.Center,
				RowDefinitions = {
									new RowDefinition{ Height = new GridLength(5) },
									new RowDefinition { Height = GridLength.Auto },
									new RowDefinition { Height = new GridLength(5) },
									new RowDefinition { Height = new GridLength(48, GridUnitType.Star) },
									new RowDefinition { Height = new GridLength(5) },
								},
				ColumnDefinitions = {
									  new ColumnDefinition{ Width = new GridLength(10) },
									  new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
									  new ColumnDefinition { Width = new GridLength(10) },
								  },
				ColumnSpacing = 1,
				RowSpacing = 1,
				Padding = 0,
				BackgroundColor = Color.SearchBackground.ToFormsColor(),
			};

			var commandBar = new LRCToolbarView
			{
				BackgroundColor = Xamarin.Forms.Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			var cancelBtn = new Button() { Text = "Cancel" };
			cancelBtn.SetBinding(Button.CommandProperty, GetPropertyName(nameof(ViewModel.CancelCommand)));
			// The fixed width keeps the Cancel button from growing or shrinking with the title
			// text.
			cancelBtn.WidthRequest = 90;
			commandBar.AddToobarView(cancelBtn, LRCPosition.Left);

			var lblTitle = new Label
			{
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center,
			};
			lblTitle.SetBinding(Label.TextProperty, GetPropertyName(nameof(ViewModel.Title)));
			commandBar.AddToobarView(lblTitle, LRCPosition.Center);

			var saveBtn = new Button() { Text = "Done" };
			saveBtn.SetBinding(Button.CommandProperty, GetPropertyName(nameof(ViewModel.DoneCommand)));
			commandBar.AddToobarView(saveBtn, LRCPosition.Right);
			dialog.Children.Add(commandBar, 1, 1);

			var buttonBar = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.End,
			};
			// A starting HeightRequest of 48 shows one row until OnItemCountChanged sets the
			// height from the item count.
			lvItems = new ListView
			{
				RowHeight = 48,
				MinimumHeightRequest = 48,
				HeightRequest = 48,
				HasUnevenRows = true,
			};
			// Each item in AvailableItems becomes the binding context of one row built by
			// CreateDTForList, so it must expose the properties that template binds.
			lvItems.SetBinding(ItemsView<Cell>.ItemsSourceProperty, GetPropertyName(nameof(ViewModel.AvailableItems)));
			lvItems.ItemTemplate = CreateDTForList();
			buttonBar.Children.Add(lvItems);
			dialog.Children.Add(buttonBar, 1, 3);

			var frame = new Frame()
			{
				Content = dialog,
				Padding = 5,
				OutlineColor = Color.GridAltRowBackground.ToFormsColor(),
				BackgroundColor = Color.SearchBackground.ToFormsColor(),
				HasShadow = true
			};

			var relativeLayout = new RelativeLayout();

			// The backdrop is pinned at the origin and sized to the parent, so it covers the whole
			// page behind the frame.
			relativeLayout.Children.Add(background,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; }));

			// The x position is 0.225 of the parent width and the width is 0.55 of it, which
			// leaves equal side margins. For a 1000-wide parent, that gives x = 225 and width =
			// 550. The top is 60 on iOS and 40 on the other platforms. No height is given, so the
			// frame takes its content's height.
			relativeLayout.Children.Add(frame,
				Constraint.RelativeToParent((parent) => { return parent.Width * 0.45 / 2; }),
				Constraint.Constant(Device.OnPlatform(60, 40, 40)),
				Constraint.RelativeToParent((parent) => { return parent.Width * 0.55; }));

			Content = relativeLayout;
		}


		/// <summary>
		/// Sets the list height from the new count, with a cap of seven rows. For example, 3 items
		/// give 144 and 10 items give 7 × 48 = 336, beyond which the list scrolls. A count of 0
		/// gives a height of 0.
		/// </summary>
		static void OnItemCountChanged(BindableObject bindable, int oldvalue, int newvalue)
		{
			var control = bindable as BaseDialogView;
			control.ItemCount = newvalue;
			if(newvalue > 7)
				newvalue = 7;
			
			control.lvItems.HeightRequest = 48 * newvalue;
			// Forces layout so the frame, which has no fixed height, is re-measured around the
			// list's new height.
			control.ForceLayout();

		}

		DataTemplate CreateDTForList()
		{
			var DT = new DataTemplate(() =>
			{
				// Columns are a 10-unit margin, a 144-unit title column (1), a 5-unit gap, a
				// star-width editor column (3) and a 10-unit margin.
				Grid layout = new Grid()
				{
					RowDefinitions = {
									new RowDefinition{ Height = new GridLength(48) },
								},
					ColumnDefinitions = {
									  new ColumnDefinition{ Width = new GridLength(10) },
									  new ColumnDefinition { Width = new GridLength(144) },
									  new ColumnDefinition { Width = new GridLength(5) },
									  new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
									  new ColumnDefinition { Width = new GridLength(10) },
								  },
					ColumnSpacing = 1,
					RowSpacing = 1,
					Padding = 0,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.White.ToFormsColor(),
				};

				var lblFieldTitle = new Label
				{
					TextColor = Xamarin.Forms.Color.Black,
					VerticalOptions = LayoutOptions.Center,
					XAlign = TextAlignment.Start,
					YAlign = TextAlignment.Center,
					BackgroundColor = Color.White.ToFormsColor(),
				};
				lblFieldTitle.SetBinding(Label.TextProperty, "Title");

				var lblFieldValue = new Label
				{
					TextColor = Xamarin.Forms.Color.Black,
					VerticalOptions = LayoutOptions.Center,
					XAlign = TextAlignment.Center,
					YAlign = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					BackgroundColor = Color.White.ToFormsColor(),

				};

				lblFieldValue.SetBinding(Label.TextProperty, "TextValue");
				// A read-only label is shown when IsTextDisplay is true, while the Entry below
				// edits the same TextValue when IsTextEntry is true.
				lblFieldValue.SetBinding(IsVisibleProperty, new Binding("IsTextDisplay"));

				var entFieldValue = new Entry()
				{
					TextColor = Xamarin.Forms.Color.Black,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.White.ToFormsColor(),
				};
				entFieldValue.SetBinding(Entry.TextProperty, new Binding("TextValue", BindingMode.TwoWay));
				entFieldValue.SetBinding(IsVisibleProperty, new Binding("IsTextEntry"));

				var EntryUoM = new Switch()
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.White.ToFormsColor(),
				};
				EntryUoM.SetBinding(Switch.IsToggledProperty, new Binding("BoolValue"));
				EntryUoM.SetBinding(IsVisibleProperty, new Binding("IsSwitch"));

				var pkrType = new BindablePicker
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.White.ToFormsColor(),
				};

				// The picker binds the selected item and the selected index two-way at the same
				// time, so both view-model properties must agree on the same option.
				pkrType.SetBinding(BindablePicker.SelectedItemProperty, new Binding("SelectedOption", BindingMode.TwoWay));
				pkrType.SetBinding(BindablePicker.ItemsSourceProperty, new Binding("AvailableOptions", BindingMode.TwoWay));
				pkrType.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedOptionIndex", BindingMode.TwoWay));
				pkrType.SetBinding(IsVisibleProperty, new Binding("IsTextPicker"));

				var dateTimeLayout = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};

				// "D" is the .NET long date pattern and "t" is the short time pattern. The date
				// and the time bind to separate properties, DateValue and TimeValue.
				var dtpDate = new DatePicker()
				{
					Format = "D",
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.White.ToFormsColor(),
				};
				dtpDate.SetBinding(DatePicker.DateProperty, new Binding("DateValue", BindingMode.TwoWay));
				var tpTime = new TimePicker()
				{
					Format = "t",
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.White.ToFormsColor(),
				};
				tpTime.SetBinding(TimePicker.TimeProperty, new Binding("TimeValue", BindingMode.TwoWay));
				dateTimeLayout.Children.Add(dtpDate);
				dateTimeLayout.Children.Add(tpTime);
				dateTimeLayout.SetBinding(IsVisibleProperty, new Binding("IsDateTime"));

				// All five editors share column 3 and overlap, so the row item's Is… flags should
				// leave exactly one of them visible. Otherwise the editors draw on top of each
				// other.
				layout.Children.Add(lblFieldTitle, 1, 0);

				layout.Children.Add(lblFieldValue, 3, 0);
				layout.Children.Add(entFieldValue, 3, 0);
				layout.Children.Add(EntryUoM, 3, 0);
				layout.Children.Add(pkrType, 3, 0);
				layout.Children.Add(dateTimeLayout, 3, 0);

				// A white cell with no separator lets consecutive rows read as one continuous
				// white form.
				return new global::Common.Controls.CustomViewCell
				{
					View = layout,
					AltRowBackgroundColor = Color.White.ToFormsColor(),
					BackgroundColor = Color.White.ToFormsColor(),
					ShowSeparator = false,
				};
			});
			return DT;
		}
	}
}
