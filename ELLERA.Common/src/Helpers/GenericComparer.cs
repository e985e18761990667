/*
 * Orders objects of type T by a public property named at construction, ascending or descending,
 * for use with list sorts.
 */
using System;
using System.Collections.Generic;

namespace ELLERA.Common.Helpers
{
    public sealed class GenericComparer<T> : IComparer<T>
    {
        public enum SortOrder
        {
            Ascending,
            Descending
        }

        private string sortColumn;

        private SortOrder sortingOrder;

        public GenericComparer(string sortColumn, SortOrder sortingOrder)
        {
            this.sortColumn = sortColumn;
            this.sortingOrder = sortingOrder;
        }

        public string SortColumn => sortColumn;
        public SortOrder SortingOrder => sortingOrder;

        public int Compare(T x, T y)
        {
            // The property is found by reflection on every comparison, and its values must
            // implement IComparable. A name that matches no property throws; null values order
            // before non-null values. Descending order swaps the operands.
            var property = typeof(T).GetProperty(sortColumn);
            var xValue = (IComparable)property.GetValue(x, null);
            var yValue = (IComparable)property.GetValue(y, null);

            if (sortingOrder == SortOrder.Ascending)
            {
                return Comparer<IComparable>.Default.Compare(xValue, yValue);
            }
            else
            {
                return Comparer<IComparable>.Default.Compare(yValue, xValue);
            }
        }
    }
}
