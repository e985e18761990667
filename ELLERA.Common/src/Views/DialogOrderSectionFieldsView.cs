/*
 * Lays out a popup for reordering an order section's fields: a toolbar holds the bound section
 * title on the left and up and down arrow buttons on the right, and a list of field rows sits
 * below it. It plugs into DialogBaseView by overriding LoadContentStack and appending both views
 * to the inherited ContentStack; the toolbar is added first, so it sits above the list. The arrow
 * buttons only forward to MoveUpCommand and MoveDownCommand, and the list binds Items and a
 * two-way SelectedItem. The view model therefore decides which row moves, and the view redraws
 * from the rebound data.
 */
using System;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
	public class DialogOrderSectionFieldsView : DialogBaseView
	{
		public DialogOrderSectionFieldsView(string viewModelName)
			: base(viewModelName, true, true, true)
		{
		}

		public override void LoadContentStack()
		{
			LRCToolbarView toolbar = new LRCToolbarView
			{
				HeightRequest = 35.0,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			Label titleLabel = new Label
			{
				TextColor = Color.Black
			};
			titleLabel.SetBinding(Label.TextProperty, GetPropertyName("SectionTitle"));
			toolbar.AddToobarView(titleLabel, LRCPosition.Left);
			Button moveUpButton = new Button
			{
				Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None),
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 45.0,
				HeightRequest = 35.0,
				Padding = new Thickness(0.0),
				Text = "▲"
			};
			moveUpButton.SetBinding(Button.CommandProperty, GetPropertyName("MoveUpCommand"));
			Button moveDownButton = new Button
			{
				Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.None),
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 45.0,
				HeightRequest = 35.0,
				Padding = new Thickness(0.0),
				Text = "▼"
			};
			moveDownButton.SetBinding(Button.CommandProperty, GetPropertyName("MoveDownCommand"));
			// Up is added before down, so both land on the right side in that order.
			toolbar.AddToobarView(moveUpButton, LRCPosition.Right);
			toolbar.AddToobarView(moveDownButton, LRCPosition.Right);
			ContentStack.Children.Add(toolbar);
			// The list is 350 units tall on any non-phone idiom and 200 on a phone, which at 48
			// per row shows about seven rows versus four.
			ListView itemsListView = new ListView
			{
				HeightRequest = (Device.Idiom != TargetIdiom.Phone) ? 350 : 200,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowHeight = 48
			};
			((ItemsView<Cell>)itemsListView).ItemTemplate = CreateTemplate();
			itemsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, GetPropertyName("Items"));
			itemsListView.SetBinding(ListView.SelectedItemProperty, new Binding(GetPropertyName("SelectedItem"), BindingMode.TwoWay));
			ContentStack.Children.Add(itemsListView);
		}

		public DataTemplate CreateTemplate()
		{
			// Each row is a one-row grid 35 units high. The display text fills the star column,
			// and the code and the checkmark take only the width they need in two auto columns
			// after it.
			DataTemplate template = new DataTemplate((Func<object>)delegate
			{
				Grid grid = new Grid
				{
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				grid.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(35.0, GridUnitType.Absolute)
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(1.0, GridUnitType.Star)
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = GridLength.Auto
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = GridLength.Auto
				});
				// Columns are spaced 5 apart off phones and 3 apart on phones.
				grid.ColumnSpacing = (Device.Idiom != TargetIdiom.Phone) ? 5 : 3;
				grid.RowSpacing = 1.0;
				grid.Padding = (Thickness)5.0;
				// The row background is bound to each item's BkColor property.
				grid.SetBinding(VisualElement.BackgroundColorProperty, "BkColor");
				Label displayTextLabel = new Label
				{
					XAlign = TextAlignment.Start,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				displayTextLabel.SetBinding(Label.TextProperty, "DisplayText");
				grid.Children.Add(displayTextLabel, 0, 0);
				Label codeLabel = new Label
				{
					XAlign = TextAlignment.Start,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				codeLabel.SetBinding(Label.TextProperty, "Code");
				grid.Children.Add(codeLabel, 1, 0);
				Image checkmarkImage = new Image
				{
					Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("checkmark_blue.png"), ImageSource.FromFile("checkmark_blue.png"), ImageSource.FromFile("checkmark_blue.png")),
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				};
				// The checkmark shows only while the item's IsSelected is true.
				checkmarkImage.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
				grid.Children.Add(checkmarkImage, 2, 0);
				return new ViewCell
				{
					View = grid
				};
			});
			return template;
		}
	}
}
