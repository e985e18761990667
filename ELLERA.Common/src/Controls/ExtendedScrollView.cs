using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A ScrollView whose Position can be set to scroll there, with or without animation.
    /// </summary>
    public class ExtendedScrollView : ScrollView
    {
        public bool AnimateScroll { get; set; }

        public Point Position
        {
            get { return new Point(ScrollX, ScrollY); }
            set { ScrollToAsync(value.X, value.Y, AnimateScroll); }
        }
    }
}
