/*
 * Lets the user reorder a charge section's fields by selecting one and moving it up or down. Show
 * copies the section's fields into a new collection, so the moves reorder only that copy.
 * Selection is kept as IsSelected flags on the field objects rather than in SelectedItem. The move
 * commands find the flagged field and swap it with its neighbour through MoveUpDown. On done, the
 * flags are cleared, the reordered collection goes to the callback, and then that same collection
 * is emptied.
 */
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ELLERA.Common.ViewModels
{
    public static class ObservableCollectionExtensions
    {
        public enum MovementDirection
        {
            Up = 0,
            Down
        }

        /// <summary>
        /// Swaps the item at itemIndex with the item above or below it. An out-of-range index,
        /// moving the first item up or moving the last item down returns with no change.
        /// </summary>
        public static void MoveUpDown<T>(this ObservableCollection<T> collection, int itemIndex, MovementDirection direction)
        {
            int toIndex = -1;
            // A value cast from an undefined enum number is neither Up nor Down, so it is ignored.
            if (direction != MovementDirection.Up && direction != MovementDirection.Down)
                return;
            if (itemIndex < 0 || itemIndex > collection.Count - 1)
                return;
            if (direction == MovementDirection.Up && itemIndex <= 0)
                return;

            if (direction == MovementDirection.Down && itemIndex >= collection.Count - 1)
                return;

            System.Collections.Generic.List<int> indexes = new System.Collections.Generic.List<int>();

            // indexes always holds the lower position first. For example, moving index 2 up gives
            // {1, 2}, and moving it down gives {2, 3}.
            if (direction == MovementDirection.Up)
            {
                toIndex = itemIndex - 1;
                indexes = new System.Collections.Generic.List<int>{toIndex,itemIndex};
            }
            if (direction == MovementDirection.Down)
            {
                toIndex = itemIndex + 1;
                indexes = new System.Collections.Generic.List<int> { itemIndex, toIndex };
            }
                

            System.Collections.Generic.List<T> items = new System.Collections.Generic.List<T>
            {
                collection[indexes[0]],
                collection[indexes[1]]
            };

            // The higher index is removed first so that the lower index still points at its item.
            // Reinserting the items crosswise swaps them. For example, with {1, 2}, c2 lands at 1
            // and c1 at 2.
            collection.RemoveAt(indexes[1]);
            collection.RemoveAt(indexes[0]);
            collection.Insert(indexes[0], items[1]);
            collection.Insert(indexes[1], items[0]);
        }
    }

    public class DialogOrderSectionFieldsViewModel : DialogBaseViewModel
    {
        ObservableCollection<ChargeSectionFieldBaseViewModel> _items = null;
        private Action<bool, ObservableCollection<ChargeSectionFieldBaseViewModel>> callback;

        public DialogOrderSectionFieldsViewModel() : base("Reorder fields", false)
        {
            MoveUpCommand = new Command(OnMoveItemUpCommandExecuted);
            MoveDownCommand = new Command(OnMoveItemDownCommandExecuted);
        }

        public void Show(ChargeSectionViewModel chargSection,
            Action<bool, ObservableCollection<ChargeSectionFieldBaseViewModel>> newOrderedFieldsListCallback)
        {
            SectionTitle = chargSection.Header;

            callback = newOrderedFieldsListCallback;
            // A new collection is built from the section's fields, so the section's own list keeps
            // its order until the callback applies the result.
            Items = new ObservableCollection<ChargeSectionFieldBaseViewModel>(chargSection.ChargeSectionFields);
            IsDialogVisible = true;
        }

        public ObservableCollection<ChargeSectionFieldBaseViewModel> Items
        {
            get { return _items; }
            set
            {
                SetProperty(ref _items, value);
            }
        }

        ChargeSectionFieldBaseViewModel _selectedItem = null;
        public ChargeSectionFieldBaseViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Clears the flag on every other field and sets it on the chosen one, so at most
                // one field is flagged. The backing field is always set to null, so the getter
                // returns null and the selection lives only in those flags.
                foreach (var s in Items)
                {
                    if (!s.Equals(value))
                    {
                        s.IsSelected = false;
                    }

                }
                if (value != null)
                    value.IsSelected = true;

                SetProperty(ref _selectedItem, null);
            }
        }

        string _sectionTitle = null;
        public string SectionTitle
        {
            get { return _sectionTitle; }
            set
            {
                SetProperty(ref _sectionTitle, value);

            }
        }

        public ICommand MoveUpCommand { get; protected set; }
        public ICommand MoveDownCommand { get; protected set; }

        public void OnMoveItemUpCommandExecuted()
        {
            if (Items == null || Items.Count <= 1)
                return;
            // With no flagged field there is nothing to move.
            if (Items.Where(x => x.IsSelected).Count() <= 0)
                return;
            // SingleOrDefault throws if two fields are flagged. The SelectedItem setter keeps this
            // to one.
            var selectedIndex = Items.IndexOf(Items.SingleOrDefault(x => x.IsSelected));
            ObservableCollectionExtensions.MoveUpDown(Items,selectedIndex,ObservableCollectionExtensions.MovementDirection.Up);
        
        }
        
        public void OnMoveItemDownCommandExecuted()
        {
            if (Items == null || Items.Count <= 1)
                return;
            if (Items.Where(x => x.IsSelected).Count() <= 0)
                return;
            var selectedIndex = Items.IndexOf(Items.SingleOrDefault(x => x.IsSelected));
            ObservableCollectionExtensions.MoveUpDown(Items,selectedIndex, ObservableCollectionExtensions.MovementDirection.Down);

        }

        /// <summary>
        /// The flags are reset before the list is handed over, so the callback receives fields with
        /// no selection.
        /// </summary>
        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                foreach (var s in Items)
                    s.IsSelected = false;

                callback.Invoke(completed, Items);
            }

            // The callback gets this same collection, so it must copy the order during the call.
            // The collection is empty after the callback returns.
            Items.Clear();
            return System.Threading.Tasks.Task.FromResult(true);
        }

    }
}
