/*
 * Builds a dropdown-style options menu: a semi-transparent full-screen layer with a white framed
 * list pinned to the top right, both stacked in one grid cell. The list's items and selection are
 * bound two-way to the view model named at construction. A tap on the dim layer writes a
 * placeholder option into the selection, so the view model learns of it through that same binding.
 * The constructor calls LoadContentStack once, and the fields are null until it has run.
 */
using System;
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
	public class DialogMenuOptionsView : ReusableContentView
	{
		internal StackLayout MenuBackgroundStackLayout;

		internal ListView ItemsListView;

		internal StackLayout MainContentStackLayout;

		internal Xamarin.Forms.Frame MainContentFrame;

		public DialogMenuOptionsView(string viewModelName)
			: base(viewModelName)
		{
			SetBinding(VisualElement.IsVisibleProperty, new Binding(GetPropertyName("IsDialogVisible"), BindingMode.Default));
			LoadContentStack();
		}

		public void LoadContentStack()
		{
			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += delegate
			{
				// Setting the list's SelectedItem, rather than a view-model property, is what
				// routes the tap: the two-way SelectedItem binding pushes this new PickerOption
				// (ID "99", empty Description) to the view model.
				ItemsListView.SelectedItem = new PickerOption
				{
					ID = "99",
					Description = ""
				};
			};
			MenuBackgroundStackLayout = new StackLayout
			{
				BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.4),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			MenuBackgroundStackLayout.GestureRecognizers.Add(tapGestureRecognizer);
			// The size is fixed at 125 by 200, so with RowHeight 48 about four rows show before
			// the list scrolls.
			ItemsListView = new ListView
			{
				WidthRequest = 125.0,
				HeightRequest = 200.0,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start,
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
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start
			};
			MainContentStackLayout.Children.Add(ItemsListView);
			MainContentFrame = new Xamarin.Forms.Frame
			{
				OutlineColor = Color.Gray,
				BackgroundColor = Color.White,
				HasShadow = true,
				Padding = (Thickness)5.0,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start
			};
			MainContentFrame.Content = MainContentStackLayout;
			// Both children share the grid's single cell. The dim layer is added first, so the
			// frame is drawn over it and only taps landing outside the frame reach the layer's
			// recognizer.
			Grid content = new Grid();
			content.Children.Add(MenuBackgroundStackLayout);
			content.Children.Add(MainContentFrame);
			Content = content;
		}
	}
}
