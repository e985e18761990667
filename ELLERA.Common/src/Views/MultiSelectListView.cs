/*
 * Extends the Xamarin.Forms ListView so that its requested height covers every row, letting an
 * enclosing layout scroll instead of the list. The constructor wires the ItemTapped and
 * ItemSelected events to two private handlers. Those handlers forward non-null items to commands
 * held in bindable properties, so view models can bind them. A tap that runs its command then
 * clears SelectedItem, so the row does not stay highlighted.
 */
using System.Collections;
using System.Linq;
using System.Windows.Input;

using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    /// <summary>
    /// A list view that sizes itself to fit all of its items and forwards item
    /// selection and item taps to bindable commands.
    /// </summary>
    public class MultiSelectListView : ListView
    {
        /// <summary>
        /// The command which runs when selecting an item from the list.
        /// </summary>
        public static BindableProperty ItemSelectedCommandProperty =
            BindableProperty.Create<MultiSelectListView, ICommand>(
                x => x.ItemSelectedCommand,
                null,
                BindingMode.OneWay);

        /// <summary>
        /// The command which runs when tapping the list.
        /// </summary>
        public static BindableProperty ItemTappedCommandProperty =
            BindableProperty.Create<MultiSelectListView, ICommand>(
                x => x.ItemTappedCommand,
                null,
                BindingMode.OneWay);

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiSelectListView"/> class.
        /// </summary>
        public MultiSelectListView()
        {
            ItemTapped += OnItemTapped;
            ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Gets or sets the command which is executed when an item is selected.
        /// </summary>
        /// <value>The item selected command.</value>
        public ICommand ItemSelectedCommand
        {
            // The value lives in the bindable property, so a XAML binding can set and update the
            // command. OneWay mode pushes changes from the binding source to the view only.
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command which is executed when an item is tapped.
        /// </summary>
        /// <value>The item tapped command.</value>
        public ICommand ItemTappedCommand
        {
            get { return (ICommand)GetValue(ItemTappedCommandProperty); }
            set { SetValue(ItemTappedCommandProperty, value); }
        }

        /// <summary>
        /// Invoked whenever the size of an element is being negotiated.
        /// </summary>
        /// <param name="widthConstraint">A double that indicates, in device-independent units, the width constraint to consider while calculating layout.</param>
        /// <param name="heightConstraint">A double that indicates, in device-independent units, the height constraint to consider while calculating layout.</param>
        /// <returns>A SizeRequest structure that contains the amount of space that the element is requesting.</returns>
        protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
        {
            // Only an IList source supplies a count. A null or non-IList ItemsSource is sized as a
            // single row.
            var list = ItemsSource as IList;
            var numberOfItems = 1;

            if (list != null)
            {
                numberOfItems = list.Count;
            }

            // Add 0.5 per row for padding.
            var desiredSizeRequest = new Size(widthConstraint, numberOfItems * (RowHeight + 0.5));
            // Example: 5 items at RowHeight 40 request 5 × 40.5 = 202.5 units of height at the
            // full width constraint. The layout may shrink the list to no less than 40 by 40.
            var minimumSizeRequest = new Size(40, 40);
            return new SizeRequest(desiredSizeRequest, minimumSizeRequest);
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null SelectedItem arrives when the selection is cleared, including the reset in
            // OnItemTapped, and runs no command.
            if (e.SelectedItem != null)
            {
                // CanExecute and Execute both receive only the selected item. A command's check
                // therefore sees the same parameter as its action.
                if (ItemSelectedCommand != null && ItemSelectedCommand.CanExecute(e.SelectedItem))
                {
                    ItemSelectedCommand.Execute(e.SelectedItem);
                }
            }
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                if (ItemTappedCommand != null && ItemTappedCommand.CanExecute(e.Item))
                {
                    // The selection is reset only after the command runs. If the command is unset
                    // or CanExecute returns false, the tapped row stays selected.
                    ItemTappedCommand.Execute(e.Item);

                    // Deselect the tapped item
                    // https://stackoverflow.com/a/49288584
                    SelectedItem = null;
                }
            }
        }
    }
}
