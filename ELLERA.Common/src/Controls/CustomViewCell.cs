using System.Collections;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A ViewCell whose view is coloured BackgroundColor on even rows and AltRowBackgroundColor on
    /// odd rows. The row is RowNum when set, else the item's place in the list.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        public Color AltRowBackgroundColor { get; set; } = Color.Default;

        public Color BackgroundColor { get; set; } = Color.Default;

        public int RowNum { get; set; } = -1;

        public bool ShowSeparator { get; set; } = true;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ApplyRowColor();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            ApplyRowColor();
        }

        void ApplyRowColor()
        {
            if (View == null)
                return;
            var row = RowNum;
            if (row < 0 && BindingContext != null && (Parent as ListView)?.ItemsSource is IEnumerable items)
            {
                var index = 0;
                foreach (var item in items)
                {
                    if (Equals(item, BindingContext))
                    {
                        row = index;
                        break;
                    }
                    index++;
                }
            }
            View.BackgroundColor = row % 2 == 1 ? AltRowBackgroundColor : BackgroundColor;
        }
    }
}
