using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ELLERA.Common.Views;
using Xamarin.Forms;

namespace ELLERA.Common.Layouts
{
    /// <summary>
    /// Shows one ChargeSectionView per item of ItemsSource, flowed left to right in equal columns
    /// and wrapped into rows (one column on a phone). It follows the collection's changes.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        const double MinColumnWidth = 300;
        const double Spacing = 10;

        readonly bool isSettingMode;
        INotifyCollectionChanged observed;

        public WrapLayout(bool isSettingMode)
        {
            this.isSettingMode = isSettingMode;
            Padding = new Thickness(Spacing);
        }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(WrapLayout), null,
                propertyChanged: (b, o, n) => ((WrapLayout)b).OnItemsSourceReplaced());

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        void OnItemsSourceReplaced()
        {
            if (observed != null)
                observed.CollectionChanged -= OnCollectionChanged;
            observed = ItemsSource as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += OnCollectionChanged;
            OnItemsSourceChanged();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsSourceChanged();
        }

        /// <summary>
        /// Brings the children in line with ItemsSource (keeping the view of an item that stays)
        /// and lays them out again.
        /// </summary>
        public void OnItemsSourceChanged()
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (!items.SequenceEqual(Children.Select(c => c.BindingContext)))
            {
                var old = Children.ToList();
                Children.Clear();
                foreach (var item in items)
                    Children.Add(old.FirstOrDefault(c => c.BindingContext == item) ?? new ChargeSectionView(isSettingMode) { BindingContext = item });
            }
            InvalidateLayout();
        }

        double ColumnWidth(double width, out int columns)
        {
            columns = Device.Idiom == TargetIdiom.Phone ? 1 : System.Math.Max(1, (int)((width + Spacing) / (MinColumnWidth + Spacing)));
            return (width - Spacing * (columns - 1)) / columns;
        }

        // Runs the flow: calls place(child, x, y, width, height) for each visible child and returns
        // the height used.
        double Flow(double x, double y, double width, System.Action<View, Rectangle> place)
        {
            var columnWidth = ColumnWidth(width, out var columns);
            var rowY = y;
            var visible = Children.Where(c => c.IsVisible).ToList();
            for (var start = 0; start < visible.Count; start += columns)
            {
                var row = visible.Skip(start).Take(columns).ToList();
                var rowHeight = row.Max(c => c.Measure(columnWidth, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height);
                for (var i = 0; i < row.Count; i++)
                    place?.Invoke(row[i], new Rectangle(x + i * (columnWidth + Spacing), rowY, columnWidth, rowHeight));
                rowY += rowHeight + Spacing;
            }
            return visible.Count == 0 ? 0 : rowY - y - Spacing;
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Layout.Measure has taken the padding off the constraints and adds it back.
            var width = double.IsPositiveInfinity(widthConstraint) ? MinColumnWidth : widthConstraint;
            return new SizeRequest(new Size(width, Flow(0, 0, width, null)));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Flow(x, y, width, LayoutChildIntoBoundingRegion);
        }
    }
}
