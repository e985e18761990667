/*
 * Fills its parent with dark blue and centres a bold white label above a running spinner.
 */

using Xamarin.Forms;

namespace ELLERA.Common.Views
{
	/// <summary>
	/// The whole view is built once in the constructor, with a centred inner stack inside the
	/// full-size outer one.
	/// </summary>
	internal class BlankOverlayView : StackLayout
	{
		public BlankOverlayView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The spinner is white on iOS and keeps the platform default colour on Android and Windows
		/// Phone.
		/// </summary>
		private void InitializeComponent()
		{

			this.BackgroundColor = Common.Helpers.Color.DarkBlueBackground.ToFormsColor();
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;

			var msg = new Label
			{
				TextColor = Xamarin.Forms.Color.White,
				Font = Font.SystemFontOfSize(20, FontAttributes.Bold),
				HorizontalOptions = LayoutOptions.Center,
			};

			var ind = new ActivityIndicator()
			{
				Color = Device.OnPlatform(Xamarin.Forms.Color.White, Xamarin.Forms.Color.Default, Xamarin.Forms.Color.Default),
				IsRunning = true,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			var layout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { msg, ind }
			};

			Children.Add(layout);
		}
	}
}
