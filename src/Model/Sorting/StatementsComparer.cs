/*
 * Compares two items by the value a resolver picks from each. IComparable values are compared
 * directly; other values go to a comparer chosen by column key from a registry. Negating the
 * result for descending order lets one comparer serve both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
    public class StatementsComparer<T> : IComparer<T>
    {
        public StatementsComparer(Func<T, KeyValuePair<string, object>> resolver, ListSortDirection direction)
        {
            SortColumnResolver = resolver;
            Direction = direction;
            // Each fallback comparer is registered under its column key; only these four keys have
            // one.
            Comparators = new ComparatorsRegistry();
            Comparators.Register("RowCount", new CountOfRowsComparer(direction));
            Comparators.Register("Duration", new DurationComparer(direction));
            Comparators.Register("Alerts", new AlertsComparer());
            Comparators.Register("AvgDuration", new AvgDurationComparer(direction));
        }

        public Func<T, KeyValuePair<string, object>> SortColumnResolver { get; set; }

        public ListSortDirection Direction { get; set; }

        public ComparatorsRegistry Comparators { get; set; }

        public int Compare(T x, T y)
        {
            var xValue = SortColumnResolver(x).Value;
            var yValue = SortColumnResolver(y).Value;
            var xComparable = xValue as IComparable;
            var yComparable = yValue as IComparable;

            // Both values must be IComparable. If either is null or not comparable, the registry
            // comparer is used, looked up by the key resolved from x; for example, two
            // non-comparable values under key "Duration" go to DurationComparer.
            if (xComparable != null && yComparable != null)
            {
                var result = xComparable.CompareTo(yComparable);
                return Direction == ListSortDirection.Ascending ? result : -result;
            }

            var comparer = Comparators.Resolve(SortColumnResolver(x).Key);
            var comparison = comparer.Compare(xValue, yValue);
            return Direction == ListSortDirection.Ascending ? comparison : -comparison;
        }
    }
}
