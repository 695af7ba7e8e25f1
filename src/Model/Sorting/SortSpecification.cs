/*
 * Holds which column a statement list is sorted by and in which direction, and answers per-column
 * questions for the view. Setting SortColumnResolver to the same delegate again flips the
 * direction, while a different delegate resets it to descending. ColumnName is set separately, and
 * each non-empty name is reported to the tracking service once a resolver has been set. The
 * resolver and Direction have the shapes a StatementsComparer takes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
    public class SortSpecification<T>
    {
        private readonly ITrackingService trackingService;
        private Func<T, KeyValuePair<string, object>> sortColumnResolver;
        private string columnName;

        public SortSpecification(ITrackingService trackingService)
        {
            this.trackingService = trackingService;
            // The setter returns early for an empty name, so construction reports nothing to
            // tracking.
            ColumnName = "";
            IsUndefined = true;
        }

        public Func<T, KeyValuePair<string, object>> SortColumnResolver
        {
            get { return sortColumnResolver; }
            set
            {
                // A null value never clears IsUndefined; once a non-null resolver is set,
                // IsUndefined stays false unless it is set directly.
                if (value != null)
                    IsUndefined = false;

                // Delegate equality compares target and method, so setting the same resolver
                // again, as on a repeated click of one column, toggles Direction; any other
                // resolver is stored and starts Descending.
                if (sortColumnResolver == value)
                {
                    ChangeDirection();
                }
                else
                {
                    sortColumnResolver = value;
                    Direction = ListSortDirection.Descending;
                }
            }
        }

        public string ColumnName
        {
            get { return columnName; }
            set
            {
                columnName = value;
                // Tracking is skipped for empty names and while no resolver has been set, so on a
                // first sort the name is only reported if SortColumnResolver is assigned before
                // ColumnName.
                if (string.IsNullOrEmpty(columnName) || IsUndefined)
                    return;
                trackingService.Track("Sorting", columnName);
            }
        }

        public ListSortDirection Direction { get; set; }

        public bool IsUndefined { get; set; }

        public void ChangeDirection()
        {
            Direction = Direction == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
        }

        /// <summary>
        /// Returns null when the sort is not by ShortSql, so a binding can tell "not this column"
        /// from descending (true) and ascending (false); the properties below follow the same
        /// pattern for their columns.
        /// </summary>
        public bool? IsSortedDescendingByShortSql
        {
            get { return ColumnName.Equals("ShortSql") ? Direction == ListSortDirection.Descending : (bool?)null; }
        }

        public bool? IsSortedDescendingByQueryCount
        {
            get { return ColumnName.Equals("QueryCount") ? Direction == ListSortDirection.Descending : (bool?)null; }
        }

        public bool? IsSortedDescendingByAvgDuration
        {
            get { return ColumnName.Equals("AvgDuration") ? Direction == ListSortDirection.Descending : (bool?)null; }
        }

        public bool? IsSortedDescendingByRowCount
        {
            get { return ColumnName.Equals("RowCount") ? Direction == ListSortDirection.Descending : (bool?)null; }
        }

        public bool? IsSortedDescendingByDuration
        {
            get { return ColumnName.Equals("Duration") ? Direction == ListSortDirection.Descending : (bool?)null; }
        }

        public bool? IsSortedDescendingByAlerts
        {
            get { return ColumnName.Equals("Alerts") ? Direction == ListSortDirection.Descending : (bool?)null; }
        }

        public bool? IsSortedDescendingByCount
        {
            get { return ColumnName.Equals("Count") ? Direction == ListSortDirection.Descending : (bool?)null; }
        }

        /// <summary>
        /// True only on an exact match; string.Equals is case-sensitive, so "shortsql" would not
        /// match.
        /// </summary>
        public bool IsSortedByShortSql
        {
            get { return ColumnName.Equals("ShortSql"); }
        }

        public bool IsSortedByQueryCount
        {
            get { return ColumnName.Equals("QueryCount"); }
        }

        public bool IsSortedByAvgDuration
        {
            get { return ColumnName.Equals("AvgDuration"); }
        }

        public bool IsSortedByRowCount
        {
            get { return ColumnName.Equals("RowCount"); }
        }

        public bool IsSortedByDuration
        {
            get { return ColumnName.Equals("Duration"); }
        }

        public bool IsSortedByAlerts
        {
            get { return ColumnName.Equals("Alerts"); }
        }

        public bool? IsSortedByCount
        {
            get { return ColumnName.Equals("Count"); }
        }
    }
}
