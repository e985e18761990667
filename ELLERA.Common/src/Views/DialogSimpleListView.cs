/*
 * Shows a centered pick-one list over a dim full-screen layer, with a Cancel button, a bound title
 * and a hidden Done button in its toolbar. Items, selection and visibility are bound by name to
 * the view model. A bindable ItemCount resizes the frame, stack and list whenever the count
 * changes.
 */
using System;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
	public class DialogSimpleListView : ReusableContentView
	{
		internal LRCToolbarView ActionToolbar;

		internal Button CancelButton;

		internal StackLayout FacilityBackgroundStackLayout;

		internal Frame MainContentFrame;

		internal StackLayout MainContentStackLayout;

		internal ListView ItemsListView;

		internal Button OkButton;

		public static BindableProperty ItemCountProperty = BindableProperty.Create<DialogSimpleListView, int>(o => o.ItemCount, 5, BindingMode.OneWay, propertyChanged: OnItemCountChanged);

		public int ItemCount
		{
			get
			{
				return (int)GetValue(ItemCountProperty);
			}
			set
			{
				SetValue(ItemCountProperty, value);
			}
		}

		public DialogSimpleListView(string viewModelName)
			: base(viewModelName)
		{
			InitializeComponent();
		}

		/// <summary>
		/// The ItemCount binding is set last, so its change callback finds the frame, stack and
		/// list already built.
		/// </summary>
		private void InitializeComponent()
		{
			SetBinding(VisualElement.IsVisibleProperty, new Binding(GetPropertyName("IsDialogVisible"), BindingMode.Default));
			FacilityBackgroundStackLayout = new StackLayout
			{
				BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.4),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			ItemsListView = new ListView
			{
				WidthRequest = 370.0,
				HeightRequest = 240.0,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowHeight = 48,
				ItemTemplate = new DataTemplate((Func<object>)delegate
				{
					TextCell textCell = new TextCell
					{
						TextColor = Color.Black
					};
					textCell.SetBinding(TextCell.TextProperty, "Name");
					return textCell;
				})
			};
			ItemsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, GetPropertyName("Items"));
			ItemsListView.SetBinding(ListView.SelectedItemProperty, new Binding(GetPropertyName("SelectedItem"), BindingMode.TwoWay));
			MainContentStackLayout = new StackLayout
			{
				BackgroundColor = Color.White,
				WidthRequest = 370.0,
				HeightRequest = 288.0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			ActionToolbar = new LRCToolbarView
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			CancelButton = new Button
			{
				Text = "Cancel"
			};
			CancelButton.SetBinding(Button.CommandProperty, GetPropertyName("CancelCommand"));
			CancelButton.WidthRequest = 90.0;
			ActionToolbar.AddToobarView(CancelButton, LRCPosition.Left);
			Label titleLabel = new Label
			{
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center
			};
			titleLabel.SetBinding(Label.TextProperty, GetPropertyName("Title"));
			ActionToolbar.AddToobarView(titleLabel, LRCPosition.Center);
			OkButton = new Button
			{
				Text = "Done"
			};
			OkButton.SetBinding(Button.CommandProperty, GetPropertyName("DoneCommand"));
			OkButton.IsVisible = false;
			ActionToolbar.AddToobarView(OkButton, LRCPosition.Right);
			MainContentStackLayout.Children.Add(ActionToolbar);
			MainContentStackLayout.Children.Add(ItemsListView);
			MainContentFrame = new Frame
			{
				OutlineColor = Color.Gray,
				BackgroundColor = Color.White,
				HasShadow = true,
				WidthRequest = 390.0,
				HeightRequest = 288.0,
				Padding = (Thickness)5.0,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			MainContentFrame.Content = MainContentStackLayout;
			FacilityBackgroundStackLayout.Children.Add(MainContentFrame);
			Content = FacilityBackgroundStackLayout;
			SetBinding(ItemCountProperty, new Binding(GetPropertyName("ItemCount"), BindingMode.TwoWay));
		}

		private static void OnItemCountChanged(BindableObject bindable, int oldvalue, int newvalue)
		{
			DialogSimpleListView dialogSimpleListView = bindable as DialogSimpleListView;
			dialogSimpleListView.ItemCount = newvalue;
			// Rows are capped at five, and one extra 48-unit row is kept for the toolbar. For
			// example, 3 items give a 144 list in a 192 frame, while 8 items are treated as 5,
			// giving a 240 list in a 288 frame, the sizes built at start.
			if (newvalue > 5)
			{
				newvalue = 5;
			}
			dialogSimpleListView.MainContentStackLayout.HeightRequest = 48 * newvalue + 48;
			dialogSimpleListView.MainContentFrame.HeightRequest = 48 * newvalue + 48;
			dialogSimpleListView.ItemsListView.HeightRequest = 48 * newvalue;
			dialogSimpleListView.ForceLayout();
		}
	}
}
