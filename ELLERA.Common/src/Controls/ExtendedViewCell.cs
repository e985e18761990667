using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A ViewCell with a disclosure flag and the colour its row takes while selected.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
        public bool ShowDisclosure { get; set; } = true;

        public Color SelectionBackgroundColor { get; set; } = Color.Default;
    }
}
