/*
 * Builds a toolbar from three horizontal stacks placed by proportional position inside an
 * AbsoluteLayout: one at the left edge, one at the center and one at the right edge, each
 * vertically centered. The constructor creates the stacks before InitializeComponent places them,
 * because placement needs them to exist. AddToobarView then appends a view to the stack that the
 * position names.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Views {
	public class LRCToolbarView: AbsoluteLayout
	{
		internal StackLayout leftDockLocation;
		internal StackLayout middleDockLocation;
		internal StackLayout rightDockLocation;

		public LRCToolbarView()
		{
			leftDockLocation = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Orientation = StackOrientation.Horizontal
			};;

			middleDockLocation = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal
			};;

			rightDockLocation = new StackLayout
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Orientation = StackOrientation.Horizontal
			};

			InitializeComponent();
		}

  

		void InitializeComponent()
		{

			AbsoluteLayout.SetLayoutFlags(leftDockLocation, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(middleDockLocation, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(rightDockLocation, AbsoluteLayoutFlags.PositionProportional);

			Children.Add(leftDockLocation, new Point(0,.5));
			Children.Add(middleDockLocation, new Point(.5,.5));
			Children.Add(rightDockLocation, new Point(1,.5));


		}

		public void AddToobarView(View view, LRCPosition position)
		{
			// Any position value without a matching case keeps this default, so the view goes to
			// the left stack.
			StackLayout location = leftDockLocation;

			switch(position)
			{
				case LRCPosition.Left:
					location = leftDockLocation;
					break;
				case LRCPosition.Center:
					location = middleDockLocation;
					break;
				case LRCPosition.Right:
					location = rightDockLocation;
					break;
			}

			location.Children.Add(view);
		}
	}
}
