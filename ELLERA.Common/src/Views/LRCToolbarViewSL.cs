/*
 * Non-generic form of the three-part toolbar: a full-width horizontal StackLayout with a dark
 * background that holds left, center and right horizontal stacks. The stacks are internal fields,
 * so other code in the assembly can reach them directly. The constructor's flags choose whether
 * each stack expands into spare width, and AddToobarView routes a view into a stack by position.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Views {
    public class LRCToolbarViewSL: StackLayout
    {
        internal StackLayout leftDockLocation;
        internal StackLayout middleDockLocation;
        internal StackLayout rightDockLocation;

        Color DarkBackgroundColor = ELLERA.Common.Helpers.Color.DarkBackground.ToFormsColor();

        public LRCToolbarViewSL(bool expandLeft = true, bool expandCenter = false, bool expandRight = true)
        {
            leftDockLocation = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            }; ;

            middleDockLocation = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            }; ;

            rightDockLocation = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };


            // These instances, built from the expand flags, are the ones left in the fields and
            // added as children below, so the flags govern the final layout. For example, passing
            // expandCenter as true with the other defaults lets all three stacks share the spare
            // width.
            leftDockLocation = new StackLayout
            {
                HorizontalOptions = expandLeft ? LayoutOptions.StartAndExpand : LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };

            middleDockLocation = new StackLayout
            {
                HorizontalOptions = expandCenter ? LayoutOptions.CenterAndExpand : LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            rightDockLocation = new StackLayout
            {
                HorizontalOptions = expandRight ? LayoutOptions.EndAndExpand : LayoutOptions.End,
                Orientation = StackOrientation.Horizontal
            };

            BackgroundColor = DarkBackgroundColor;

            Orientation = StackOrientation.Horizontal;

            HorizontalOptions = LayoutOptions.FillAndExpand;

            // Child order fixes the visual order from left to right.
            Children.Add(leftDockLocation);
            Children.Add(middleDockLocation);
            Children.Add(rightDockLocation);
        }

 


        public void AddToobarView(View view, LRCPosition position)
        {
            // Positions without a matching case leave the view in the left stack.
            StackLayout location = leftDockLocation;

            switch (position)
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
