/*
 * Horizontal toolbar strip with a dark background, made of three nested horizontal stacks for
 * left, center and right content. The view model passed in becomes the binding context, which
 * views added later inherit. The expand flags decide which stacks take leftover width, and
 * AddToobarView appends a view to the stack for the given position.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Views {
    public class LRCToolbarView<T>: StackLayout where T: class, new()
    {
        StackLayout leftSL;
        StackLayout middleSL;
        StackLayout rightSL;

        Color DarkBackgroundColor = ELLERA.Common.Helpers.Color.DarkBackground.ToFormsColor();

        public LRCToolbarView(T ViewModel, bool expandLeft = true, bool expandCenter = false, bool expandRight = true)
        {
			BindingContext = ViewModel;
            // With the default flags, left and right expand and center does not, so spare width is
            // split between the outer stacks and the center group sits between them.
            leftSL = new StackLayout
            {
                HorizontalOptions = expandLeft ? LayoutOptions.StartAndExpand : LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };

            middleSL = new StackLayout
            {
                HorizontalOptions = expandCenter ? LayoutOptions.CenterAndExpand : LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            rightSL = new StackLayout
            {
                HorizontalOptions = expandRight ? LayoutOptions.EndAndExpand : LayoutOptions.End,
                Orientation = StackOrientation.Horizontal
            };

            BackgroundColor = DarkBackgroundColor;

            Orientation = StackOrientation.Horizontal;

            HorizontalOptions = LayoutOptions.FillAndExpand;

            // Child order fixes the visual order from left to right.
            Children.Add(leftSL);
            Children.Add(middleSL);
			Children.Add(rightSL);
        }

		public void AddToobarView(View view, LRCPosition position)
		{
			// Position values without a matching case fall back to the left stack.
			StackLayout location = leftSL;

			switch(position)
			{
				case LRCPosition.Left:
					location = leftSL;
					break;
				case LRCPosition.Center:
					location = middleSL;
					break;
				case LRCPosition.Right:
					location = rightSL;
					break;
			}

			location.Children.Add(view);
		}
    }
}
