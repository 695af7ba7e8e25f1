/*
 * Base for reports that refresh from a snapshot of type T, supplied by a caller-given function.
 * Each timer tick or ForceUpdate takes a snapshot and passes it to the subclass's Update. A report
 * in state NotFinalized gets one more update and is then marked Finalized, and the next tick
 * detaches the handler from Timer. Sorting uses a registry that maps the column names ShortSql,
 * AvgDuration and QueryCount to name and value pairs. The default sort is descending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.Sorting;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Model.Reports
{
    public abstract class Report<T> : Report
    {
        private readonly Func<T> getSnapshot;
        protected readonly Sorter<QueryAggregation> sorter;
        protected readonly ColumnResolversRegistry<QueryAggregation> registry;
        protected readonly IFilterServiceModel filterService;
        private SortSpecification<QueryAggregation> currentSort;

        protected Report(ITrackingService trackingService, Func<T> getSnapshot, IFilterServiceModel filterService) : base(trackingService)
        {
            this.getSnapshot = getSnapshot;
            this.filterService = filterService;
            if (filterService != null)
                filterService.FiltersChanged += (sender, args) => NotifyOfPropertyChange("IsGoToSessionMenuVisible");
            sorter = new Sorter<QueryAggregation>();
            registry = new ColumnResolversRegistry<QueryAggregation>();
            registry.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortSql));
            registry.Register("AvgDuration", x => new KeyValuePair<string, object>("AvgDuration", x.AverageDuration));
            registry.Register("QueryCount", x => new KeyValuePair<string, object>("QueryCount", x.Count));
            CurrentSort =
                new SortSpecification<QueryAggregation>(trackingService) { Direction = ListSortDirection.Descending };
        }

        #region GoToSessions
        public SortSpecification<QueryAggregation> CurrentSort
        {
            get { return currentSort; }
            set { currentSort = value; }
        }

        /// <summary>
        /// Hidden as soon as any starred-session filter is active.
        /// </summary>
        public bool IsGoToSessionMenuVisible
        {
            get
            {
                var count = filterService.Filters.OfType<FilterByStarredSessions>().Count();
                return count == 0;
            }
        }
        #endregion GoToSessions

        protected abstract void Update(T snapshot);

        public override void TimerTicked(object sender, EventArgs e)
        {
            if (state == PollingState.Finalized)
            {
                Timer.Tick -= TimerTicked;
                return;
            }

            Update(getSnapshot.Invoke());

            if (state == PollingState.NotFinalized)
                state = PollingState.Finalized;
        }

        public void ForceUpdate()
        {
            Update(getSnapshot.Invoke());
            if (state == PollingState.NotFinalized)
                state = PollingState.Finalized;
        }
        
        /// <summary>
        /// Marks the sort as undefined and clears its column, then raises CurrentSort and
        /// FilteredQueries so that bound views re-read both.
        /// </summary>
        public virtual void CancelSorting()
        {
            CurrentSort.IsUndefined = true;
            CurrentSort.ColumnName = string.Empty;
            NotifyOfPropertyChange("CurrentSort");
            NotifyOfPropertyChange("FilteredQueries");
        }   
    }
}
