using Common.Controls.Enums;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A Button that shows an image beside (or above) its text; the image goes to Button.ImageSource
    /// and Orientation to the button's content layout.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), null,
                propertyChanged: (b, o, n) => ((ImageButton)b).ImageSource = (ImageSource)n);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(ImageOrientation), typeof(ImageButton), ImageOrientation.Left,
                propertyChanged: (b, o, n) => ((ImageButton)b).UpdateContentLayout());

        public ImageOrientation Orientation
        {
            get { return (ImageOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public int ImageHeightRequest { get; set; }

        public int ImageWidthRequest { get; set; }

        void UpdateContentLayout()
        {
            // Forms has no text-over-image layout, so TextOverlay stacks the text under the image.
            var position = Orientation == ImageOrientation.Right ? ButtonContentLayout.ImagePosition.Right
                : Orientation == ImageOrientation.Bottom ? ButtonContentLayout.ImagePosition.Bottom
                : Orientation == ImageOrientation.Left ? ButtonContentLayout.ImagePosition.Left
                : ButtonContentLayout.ImagePosition.Top;
            ContentLayout = new ButtonContentLayout(position, ContentLayout.Spacing);
        }
    }
}
