/*
 * Builds a one-row toolbar grid with a bold title label in column 0 and buttons on the right. The
 * star-sized column 1 stays empty and takes the spare width, which pushes the Auto columns 2 and 3
 * to the right edge. Each button is bound by name to a command on the BindingContext. The collapse
 * and expand buttons share column 3, and their visibility is bound to IsCollapseVisible with
 * opposite values, so one of them shows at a time.
 */
using Xamarin.Forms;
using ELLERA.Common.Helpers;
using ELLERA.Common.Pages;
using ELLERA.Common.ValueConverters;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
	public class PatientDetailsToolbarView : ContentView
	{
		private Grid patientDetailsTb;

		/// <summary>
		/// Icon size depends on the platform, in Device.OnPlatform order: 26 on iOS, 24 on Android
		/// and Windows Phone.
		/// </summary>
		double bvSize = Device.OnPlatform(26, 24, 24);

        public PatientDetailsToolbarView()
		{
			patientDetailsTb = new Grid
			{
				Padding = new Thickness(0),
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				ColumnSpacing = Device.OnPlatform(8,20,8),
				RowSpacing = 0
			};
			patientDetailsTb.BackgroundColor = Color.HomePageBorders.ToFormsColor();

			var CollapseBtn = PlatformUtil.CreatePictureButton("pc_open_centered.png",(int)bvSize, "CollapseCommand", HomePage.IconFontSize, 0, 10);
			patientDetailsTb.Children.Add(CollapseBtn, 3, 0);
			CollapseBtn.SetBinding(VisualElement.IsVisibleProperty, "IsCollapseVisible");

			var ExpandBtn = PlatformUtil.CreatePictureButton("pc_closed_centered.png",(int)bvSize, "ExpandCommand", HomePage.IconFontSize, 0, 10);
			patientDetailsTb.Children.Add(ExpandBtn, 3, 0);
			// The converter inverts IsCollapseVisible, so Expand shows when Collapse is hidden.
			ExpandBtn.SetBinding(VisualElement.IsVisibleProperty, "IsCollapseVisible", converter: new ReverseBooleanConverter());

			var MakeCallBtn = PlatformUtil.CreatePictureButton("pi_icon_contact.png", (int)bvSize, "MakeCallCommand", HomePage.IconFontSize, 0, 10);
			// The call button has no visibility binding.
			patientDetailsTb.Children.Add(MakeCallBtn, 2, 0);

			patientDetailsTb.Children.Add(
				new Label
				{
					Text = "Patient Details",
					Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
					HorizontalTextAlignment = TextAlignment.End,
					VerticalTextAlignment = TextAlignment.End,
					TextColor = Color.Black.ToFormsColor()
				}, 0, 0);


			// Replaces the zero padding set in the initializer.
			patientDetailsTb.Padding = new Thickness(5, 5, 5, 10);
			Content = patientDetailsTb;
		}
	}
}
