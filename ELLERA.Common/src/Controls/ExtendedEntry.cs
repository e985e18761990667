using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// An Entry that can select all of its text when it gets the focus.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty SelectOnFocusProperty =
            BindableProperty.Create(nameof(SelectOnFocus), typeof(bool), typeof(ExtendedEntry), false);

        public bool SelectOnFocus
        {
            get { return (bool)GetValue(SelectOnFocusProperty); }
            set { SetValue(SelectOnFocusProperty, value); }
        }

        public ExtendedEntry()
        {
            Focused += (sender, e) =>
            {
                if (SelectOnFocus && !string.IsNullOrEmpty(Text))
                {
                    CursorPosition = 0;
                    SelectionLength = Text.Length;
                }
            };
        }
    }
}
