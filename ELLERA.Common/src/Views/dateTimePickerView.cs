/*
 * Builds a dimmed full-screen overlay framing date and time pickers with Cancel and Ok buttons,
 * all bound through DateTimePickerViewModel.
 */
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    public class DateTimePickerView : ContentView
    {
		public DateTimePickerView()
        {
			InitializeComponent();
        }

		private void InitializeComponent()
        {
			this.SetBinding(IsVisibleProperty, new Binding("DateTimePickerViewModel.IsDateTimePickerViewVisible"));

			DateTimePickerBackgroundStackLayout = new StackLayout
			{
				BackgroundColor = Color.FromRgba(0, 0, 0, 0.4),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,

				GestureRecognizers =
				{
				new TapGestureRecognizer()
				}
			};

			DateTimePickerContentStackLayout = new StackLayout
			{
				BackgroundColor = Color.Gray,
				WidthRequest = 360,
				HeightRequest = 120,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			DateTimePickerStackLayout = new StackLayout
			{
				WidthRequest = 360,
				HeightRequest = 50,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			DatePicker = new DatePicker
			{
				WidthRequest = 260,
				HeightRequest = 45,
				Format = "D",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			this.DatePicker.SetBinding(DatePicker.DateProperty, new Binding("DateTimePickerViewModel.SelectedDate"));

			TimePicker = new TimePicker
			{
				WidthRequest = 100,
				HeightRequest = 45,
				Format = "t",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			this.TimePicker.SetBinding(TimePicker.TimeProperty, new Binding("DateTimePickerViewModel.SelectedTime"));

			ButtonStackLayout = new StackLayout
			{
				WidthRequest = 360,
				HeightRequest = 50,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			CancelButton = new Button
			{
				Text = "Cancel",
				TextColor = Color.Black,
				WidthRequest = 60,
				HeightRequest = 35,
				Font = Font.SystemFontOfSize(10),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			CancelButton.SetBinding(Button.CommandProperty, new Binding("DateTimePickerViewModel.CancelCommand"));
			CancelButton.WidthRequest = 90;

			OkButton = new Button
			{
				Text = "Ok",
				TextColor = Color.Black,
				WidthRequest = 60,
				HeightRequest = 35,
				Font = Font.SystemFontOfSize(10),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			OkButton.SetBinding(Button.CommandProperty, new Binding("DateTimePickerViewModel.OkCommand"));

			DateTimePickerStackLayout.Children.Add(DatePicker);
			DateTimePickerStackLayout.Children.Add(TimePicker);
			DateTimePickerContentStackLayout.Children.Add(DateTimePickerStackLayout);

			ButtonStackLayout.Children.Add(CancelButton);
			ButtonStackLayout.Children.Add(OkButton);
			DateTimePickerContentStackLayout.Children.Add(ButtonStackLayout);

			DateTimePickerContentFrame = new Frame
			{
				BackgroundColor = Color.Gray,
				OutlineColor = Color.White,
				HasShadow = true,
				WidthRequest = 380,
				HeightRequest = 140,
				Padding = 10,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			this.DateTimePickerContentFrame.Content = this.DateTimePickerContentStackLayout;

			this.DateTimePickerBackgroundStackLayout.Children.Add(this.DateTimePickerContentFrame);
			this.Content = this.DateTimePickerBackgroundStackLayout;
		}

		/// <summary>
		/// Nesting runs background, frame, content stack, then picker and button rows.
		/// </summary>
		internal StackLayout DateTimePickerBackgroundStackLayout;
		internal Frame DateTimePickerContentFrame;
	    internal StackLayout DateTimePickerContentStackLayout;
	    internal StackLayout DateTimePickerStackLayout;
		internal DatePicker DatePicker;
		internal TimePicker TimePicker;
		internal StackLayout ButtonStackLayout;
		internal Button CancelButton;
		internal Button OkButton;
	}
}
