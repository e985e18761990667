/*
 * Shows a radio choice as one transparent button whose text is a filled or hollow circle followed
 * by Text. A tap sets Checked to true, never to false. Each change of Checked redraws the text and
 * raises CheckedChanged with the new state, which BindableRadioGroup listens to.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// One choice of a BindableRadioGroup: a button showing a mark and the text; tapping it checks
    /// it.
    /// </summary>
    public class CustomRadioButton : ContentView
    {
        readonly Button button = new Button { BackgroundColor = Color.Transparent, TextColor = Color.Black, Padding = new Thickness(5, 0) };

        /// <summary>
        /// The callback fires only on a real change, so setting Checked to its current value raises
        /// nothing.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CustomRadioButton), false,
                propertyChanged: (b, o, n) => ((CustomRadioButton)b).OnCheckedChanged((bool)n));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomRadioButton), null,
                propertyChanged: (b, o, n) => ((CustomRadioButton)b).UpdateButtonText());

        public event EventHandler<bool> CheckedChanged;

        /// <summary>
        /// The choice's place in its group; -1 while it belongs to none.
        /// </summary>
        public new int Id { get; set; } = -1;

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public CustomRadioButton()
        {
            // A tap on a button that is already checked sets true again, so it does nothing.
            button.Clicked += (sender, e) => Checked = true;
            UpdateButtonText();
            Content = button;
        }

        void OnCheckedChanged(bool isChecked)
        {
            UpdateButtonText();
            CheckedChanged?.Invoke(this, isChecked);
        }

        void UpdateButtonText()
        {
            // A null Text leaves only the mark and a space.
            button.Text = (Checked ? "◉ " : "○ ") + Text;
        }
    }
}
