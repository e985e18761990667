/*
 * Shows one of two arrow images in a single grid cell, picked by the binding context's
 * IsCollapseVisible flag; tapping the visible image runs CollapseCommand or ExpandCommand from
 * that same context.
 */
using Xamarin.Forms;

using ELLERA.Common.Helpers;

using ELLERA.Common;
using ELLERA.Common.ValueConverters;

namespace ELLERA.Common.Views
{
	public class ExpandCollapseIconView : ContentView		
	{
		/// <summary>
		/// Icon height per platform, in Device.OnPlatform order: 26 on iOS, 24 on Android and
		/// Windows Phone.
		/// </summary>
		private double bvSize = Device.OnPlatform (26, 24, 24);
		
		public ExpandCollapseIconView ()
		{
			var rootView = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions = {
						new RowDefinition { Height = GridLength.Auto}
					},
     			ColumnDefinitions = {
						new	ColumnDefinition { Width = GridLength.Auto}
					},
			};

				Image collapseImage = new Image
					{
						Source = Device.OnPlatform(ImageSource.FromFile("pc_open.png"),
							ImageSource.FromFile("pc_open.png"), ImageSource.FromFile("pc_open.png")),
						VerticalOptions = LayoutOptions.Center,
						HeightRequest = bvSize
					};
						
				var collapseTapGesture = new TapGestureRecognizer();
				collapseTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "CollapseCommand", mode: BindingMode.Default);
				collapseImage.GestureRecognizers.Add(collapseTapGesture);
				
				// The collapse image shows while IsCollapseVisible is true.
				collapseImage.SetBinding (IsVisibleProperty, path: "IsCollapseVisible", mode: BindingMode.Default);
				
				rootView.Children.Add (collapseImage, 0, 0);
				
				Image expandImage = new Image
					{
						Source = Device.OnPlatform(ImageSource.FromFile("pc_closed.png"),
							ImageSource.FromFile("pc_closed.png"), ImageSource.FromFile("pc_closed.png")),
						VerticalOptions = LayoutOptions.Center,
						HeightRequest = bvSize
					};
					
					var expandTapGesture = new TapGestureRecognizer();
					expandTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ExpandCommand", mode: BindingMode.Default);
					expandImage.GestureRecognizers.Add(expandTapGesture);
					// The reversing converter inverts the collapse image's binding, so the two
					// images take turns in the same cell.
					expandImage.SetBinding (IsVisibleProperty, path: "IsCollapseVisible", mode: BindingMode.Default, converter: new ReverseBooleanConverter ());

					// Same cell (0, 0) as the collapse image: the two overlap, and only the
					// visibility bindings decide which one is seen and tapped.
					rootView.Children.Add (expandImage, 0, 0);

				this.Content = rootView;
			
	}
}
}
