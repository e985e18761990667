/*
 * Lets a Forms picker be bound to a collection of PickerOption items and to a selected option
 * object instead of an index. Setting ItemsSource fills the visible Items with each option's
 * Description. A user pick maps the index back to the option at that position and writes
 * SelectedItem. Setting SelectedItem looks up the row by Description. Both directions rely on
 * Items and ItemsSource keeping the same order and length, and every handler swallows its
 * exceptions, so a failed update stops silently.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.Helpers
{
    public class BindablePicker : Xamarin.Forms.Picker
    {
        #region Fields

        public BindablePicker()
        {
            // Subscribed once here; this handler is the only path from a user's selection to
            // SelectedItem.
            this.SelectedIndexChanged += this.OnSelectedIndexChanged;
        }

        /// <summary>
        /// OneWay by default, so a pick is pushed back to the bound source only if the binding asks
        /// for TwoWay mode.
        /// </summary>
        public static BindableProperty SelectedItemProperty =
            BindableProperty.Create<BindablePicker, object>(
                o => o.SelectedItem,
                null,
                BindingMode.OneWay,
                propertyChanged: OnSelectedItemChanged);

        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create<BindablePicker, IEnumerable>(
                o => o.ItemsSource,
                null,
                BindingMode.OneWay,
                propertyChanged: OnItemsSourceChanged);
        #endregion

        #region Properties

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(ItemsSourceProperty);
            }

            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        public object SelectedItem
        {
            get
            {
                return this.GetValue(SelectedItemProperty);
            }

            set
            {
                this.SetValue(SelectedItemProperty, value);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// A null new source leaves the old Items in place. Only PickerOption entries get a row, so
        /// other item types would shift indices against ItemsSource.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            try
            {
                if (newvalue != null)
                {
                    var picker = bindable as BindablePicker;

                    try
                    {
                        picker.Items.Clear();
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        Console.WriteLine("Somethingwentwrong");
                    }

                    var castItems = newvalue.Cast<object>().ToList();
                    var k = new ObservableCollection<object>(castItems);

                    foreach (var item in k)
                    {
                        if (item is PickerOption)
                        {
                            PickerOption value = item as PickerOption;
                            picker.Items.Add(value.Description);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string error = ex.Message;
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                // SelectedIndex is -1 when nothing is chosen, and any index outside Items clears
                // SelectedItem.
                if (this.SelectedIndex < 0 || this.SelectedIndex > this.Items.Count - 1)
                {
                    this.SelectedItem = null;
                }
                else
                {
                    // Looks up the PickerOption entries of ItemsSource in order, matching the rows
                    // built in OnItemsSourceChanged.
                    var itemsSource = this.ItemsSource.OfType<PickerOption>().ToList();

                    this.SelectedItem = itemsSource[this.SelectedIndex];
                }
            }
            catch (Exception ex)
            {
                string error = ex.Message;
            }
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            try
            {
                var picker = bindable as BindablePicker;

                // A null SelectedItem changes nothing, so the picker keeps showing its last row.
                if (newvalue != null)
                {
                    var itemsSource = picker.ItemsSource as ObservableCollection<PickerOption>;
                    // Rebuilds the rows when their count no longer matches the source, such as
                    // after options were added to the collection, whose change events are not
                    // watched here.
                    if (itemsSource != null && itemsSource.Count != picker.Items.Count)
                    {
                        picker.Items.Clear();

                        foreach (var item in itemsSource)
                        {
                            picker.Items.Add(item.Description);
                        }
                    }

                    // updates the selected index to the selected item. If
                    // ItemsSource has not been loaded it does not work.
                    if (newvalue is PickerOption)
                    {
                        PickerOption desiredop = newvalue as PickerOption;

                        // Matching is by Description, so with duplicate descriptions the first row
                        // wins. An unknown description gives -1, which clears the selection and,
                        // through OnSelectedIndexChanged, sets SelectedItem to null.
                        picker.SelectedIndex = picker.Items.IndexOf(desiredop.Description);
                    }
                }
            }
            catch (Exception ex)
            {
                string error = ex.Message;
            }
        }

        #endregion
    }
}
