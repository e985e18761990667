/*
 * Sets HeightRequest to the number of items times RowHeight. It recomputes whenever ItemsSource is
 * replaced, when RowHeight changes, or when an observable source raises CollectionChanged. It
 * stays subscribed only to the current source, dropping the previous one first.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A ListView that asks for the height of all its rows, so it never scrolls inside the layout
    /// that stacks it.
    /// </summary>
    public class FixedListView : ListView
    {
        INotifyCollectionChanged observed;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ItemsSourceProperty.PropertyName)
            {
                if (observed != null)
                    observed.CollectionChanged -= OnCollectionChanged;
                observed = ItemsSource as INotifyCollectionChanged;
                if (observed != null)
                    observed.CollectionChanged += OnCollectionChanged;
                FitRows();
            }
            else if (propertyName == RowHeightProperty.PropertyName)
            {
                FitRows();
            }
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FitRows();
        }

        void FitRows()
        {
            var count = 0;
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                    count++;
            // Counts the items by enumerating the source. For example, 5 items at RowHeight 44
            // request 220, and a null source requests 0.
            HeightRequest = count * RowHeight;
        }
    }
}
