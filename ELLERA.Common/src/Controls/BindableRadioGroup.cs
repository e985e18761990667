/*
 * Builds one CustomRadioButton per item of ItemsSource, with Id set to the item's position, and
 * keeps at most one of them checked. A button checked by a tap unchecks the others and raises
 * CheckedChanged. A new SelectedIndex checks the button whose Id matches and unchecks the rest.
 * Replacing ItemsSource unhooks and drops the old buttons before it makes new ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A row (or column) of CustomRadioButtons, one per item of ItemsSource, of which at most one is
    /// checked. Checking one raises CheckedChanged with that button as sender and its Id.
    /// SelectedIndex checks the button with that Id.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        /// <summary>
        /// Public, and kept in step with Children; OnItemsSourceChanged clears both.
        /// </summary>
        public List<CustomRadioButton> rads = new List<CustomRadioButton>();

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindableRadioGroup), null,
                propertyChanged: (b, o, n) => ((BindableRadioGroup)b).OnItemsSourceChanged());

        /// <summary>
        /// OneWay and never written back from taps, so it can differ from the checked button. It is
        /// applied only when it changes, so buttons built after it was set start unchecked.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BindableRadioGroup), 0, BindingMode.OneWay,
                propertyChanged: (b, o, n) => ((BindableRadioGroup)b).OnSelectedIndexChanged());

        public event EventHandler<int> CheckedChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        void OnItemsSourceChanged()
        {
            foreach (var rad in rads)
                rad.CheckedChanged -= OnRadioCheckedChanged;
            rads.Clear();
            Children.Clear();
            if (ItemsSource == null)
                return;

            var index = 0;
            foreach (var item in ItemsSource)
            {
                // A null item gets null text; its button still shows the mark.
                var rad = new CustomRadioButton { Id = index++, Text = item?.ToString() };
                rad.CheckedChanged += OnRadioCheckedChanged;
                rads.Add(rad);
                Children.Add(rad);
            }
        }

        void OnRadioCheckedChanged(object sender, bool isChecked)
        {
            // The unchecks made by the loop below come back here with false and stop. So only the
            // newly checked button raises CheckedChanged.
            if (!isChecked)
                return;
            var checkedRad = (CustomRadioButton)sender;
            foreach (var rad in rads)
                if (rad != checkedRad)
                    rad.Checked = false;
            CheckedChanged?.Invoke(checkedRad, checkedRad.Id);
        }

        void OnSelectedIndexChanged()
        {
            foreach (var rad in rads)
                rad.Checked = rad.Id == SelectedIndex;
        }
    }
}
