/*
 * Shows a centered pick-one list over a dim full-screen layer, with a Cancel button, a bound title
 * and a hidden Done button in its toolbar. Items, selection and visibility are bound by name to
 * the view model. A bindable ItemCount resizes the frame, stack and list whenever the count
 * changes.
 */
using System;
using System.Linq.Expressions;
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

		public static BindableProperty ItemCountProperty = BindableProperty.Create<DialogSimpleListView, int>((Expression<Func<DialogSimpleListView, int>>)((DialogSimpleListView o) => o.ItemCount), 5, BindingMode.OneWay, (BindableProperty.ValidateValueDelegate<int>)null, (BindableProperty.BindingPropertyChangedDelegate<int>)OnItemCountChanged, (BindableProperty.BindingPropertyChangingDelegate<int>)null, (BindableProperty.CoerceValueDelegate<int>)null, (BindableProperty.CreateDefaultValueDelegate<DialogSimpleListView, int>)null);

		public int ItemCount
		{
			get
			{
				return (int)GetValue(ItemCountProperty);
			}
			set
			{
				SetValue(ItemCountProperty, (object)value);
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
			((BindableObject)this).SetBinding(VisualElement.IsVisibleProperty, (BindingBase)new Binding(GetPropertyName("IsDialogVisible"), BindingMode.Default, (IValueConverter)null, (object)null, (string)null, (object)null));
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
			((BindableObject)ItemsListView).SetBinding(ListView.SelectedItemProperty, (BindingBase)new Binding(GetPropertyName("SelectedItem"), BindingMode.TwoWay, (IValueConverter)null, (object)null, (string)null, (object)null));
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
			((VisualElement)CancelButton).WidthRequest = 90.0;
			ActionToolbar.AddToobarView((View)(object)CancelButton, LRCPosition.Left);
			Label titleLabel = new Label
			{
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center
			};
			titleLabel.SetBinding(Label.TextProperty, GetPropertyName("Title"));
			ActionToolbar.AddToobarView((View)(object)titleLabel, LRCPosition.Center);
			OkButton = new Button
			{
				Text = "Done"
			};
			OkButton.SetBinding(Button.CommandProperty, GetPropertyName("DoneCommand"));
			OkButton.IsVisible = false;
			ActionToolbar.AddToobarView((View)(object)OkButton, LRCPosition.Right);
			((Layout<View>)(object)MainContentStackLayout).Children.Add((View)(object)ActionToolbar);
			((Layout<View>)(object)MainContentStackLayout).Children.Add((View)(object)ItemsListView);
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
			((ContentView)(object)MainContentFrame).Content = (View)(object)MainContentStackLayout;
			((Layout<View>)(object)FacilityBackgroundStackLayout).Children.Add((View)(object)MainContentFrame);
			((ContentView)this).Content = (View)(object)FacilityBackgroundStackLayout;
			((BindableObject)this).SetBinding(ItemCountProperty, (BindingBase)new Binding(GetPropertyName("ItemCount"), BindingMode.TwoWay, (IValueConverter)null, (object)null, (string)null, (object)null));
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
			((VisualElement)dialogSimpleListView.MainContentStackLayout).HeightRequest = (double)(48 * newvalue + 48);
			((VisualElement)dialogSimpleListView.MainContentFrame).HeightRequest = (double)(48 * newvalue + 48);
			((VisualElement)dialogSimpleListView.ItemsListView).HeightRequest = (double)(48 * newvalue);
			dialogSimpleListView.ForceLayout();
		}
	}
}
