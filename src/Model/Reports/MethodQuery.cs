/*
 * Holds the aggregated queries issued by one method, merges in new snapshots, filters them through
 * the filter service and keeps them in the chosen sort order. Two lists hold the same items.
 * unsortedStatements keeps arrival order so that sorting can be cancelled. unfilteredStatements is
 * the displayed order; it is rebuilt as a new collection whenever a sort is applied, and its
 * change handler is attached again each time. Statements is computed on every read by filtering
 * unfilteredStatements, so bindings are told to re-read it when filters change, items arrive or
 * the sort changes. CurrentStatement tracks the selected item and keeps its IsSelected flag in
 * step.
 */
namespace SolsaVels.Profiler.Client.Model.Reports
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Caliburn.PresentationFramework;
    using SolsaVels.Profiler.BackEnd.Reports;
    using SolsaVels.Profiler.Client.Model.Filtering;
    using SolsaVels.Profiler.Client.Model.Sorting;
    using SolsaVels.Profiler.Client.Services;
    using SolsaVels.Profiler.Client.Tracking;

    public class MethodQuery : SelectionBase, INavigateItems
    {
        private readonly IFilterServiceModel filterService;
        [NonSerialized]
        private QueryAggregation currentStatement;
        private BindableCollection<QueryAggregation> unfilteredStatements = new BindableCollection<QueryAggregation>();
        private readonly Sorter<QueryAggregation> sorter;
        private readonly ColumnResolversRegistry<QueryAggregation> columnResolvers;
        private string name;
        private string fullName;
        private string typeName;
        private SortSpecification<QueryAggregation> currentSort;
        /// <summary>
        /// Copy of the same items in arrival order, used by CancelSorting to restore that order.
        /// </summary>
        private BindableCollection<QueryAggregation> unsortedStatements = new BindableCollection<QueryAggregation>();

        public MethodQuery(IFilterServiceModel filterService, ITrackingService trackingService)
        {
            this.filterService = filterService;
            // Filtering happens in the Statements getter, so a filter change only has to tell
            // bindings to re-read the list and the current item.
            filterService.FiltersChanged += (sender, args) => NotifyOfPropertyChange("Statements");
            filterService.FiltersChanged += (s, e) => NotifyOfPropertyChange("CurrentStatement");
            unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;

            sorter = new Sorter<QueryAggregation>();
            columnResolvers = new ColumnResolversRegistry<QueryAggregation>();
            // The names registered here are the ones Sort accepts; each resolver pairs the column
            // name with the value to compare.
            columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortSql));
            columnResolvers.Register("AvgDuration", x => new KeyValuePair<string, object>("AvgDuration", x.AverageDuration));
            columnResolvers.Register("QueryCount", x => new KeyValuePair<string, object>("QueryCount", x.Count));
            CurrentSort = new SortSpecification<QueryAggregation>(trackingService) { Direction = ListSortDirection.Descending };
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
            }
        }

        public string FullName
        {
            get { return fullName; }
            set
            {
                fullName = value;
            }
        }

        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }

        public SortSpecification<QueryAggregation> CurrentSort
        {
            get { return currentSort; }
            set
            {
                currentSort = value;
            }
        }

        private void UnfilteredStatementsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // Any addition or removal re-sorts so that items take their place under the active
            // sort.
            SortBySelectedColumn();
            NotifyOfPropertyChange("Statements");
        }

        public void NextItem()
        {
            // Navigation walks the filtered list, so items hidden by filters are skipped.
            CurrentStatement = NavigationManager.GetNext<QueryAggregation>(Statements, CurrentStatement);
        }

        public void PreviousItem()
        {
            CurrentStatement = NavigationManager.GetPrevious<QueryAggregation>(Statements, CurrentStatement);
        }

        public ObservableCollection<QueryAggregation> Statements
        {
            get
            {
                // A new collection is built on every read, so a kept reference is a snapshot that
                // will not see later changes.
                return new ObservableCollection<QueryAggregation>(
                    unfilteredStatements.Where(x => filterService.FilterStatement(x)));
            }
        }

        public QueryAggregation CurrentStatement
        {
            get
            {
                // When nothing passes the filters, an empty placeholder is returned and
                // currentStatement is left as it is.
                if(Statements.Count() == 0)
                {
                    return new QueryAggregation();
                }
                // If nothing has been chosen yet, the first visible item becomes current and is
                // marked selected.
                if (currentStatement == null)
                {
                    currentStatement = Statements.FirstOrDefault();
                    if (currentStatement != null)
                        currentStatement.IsSelected = true;
                }

                return currentStatement;
            }
            set
            {
                // Null is ignored, so this setter cannot clear the selection; Clear resets it
                // instead.
                if (value == null)
                    return;
                if (currentStatement != null)
                    currentStatement.IsSelected = false;
                currentStatement = value;
                if (currentStatement != null)
                    currentStatement.IsSelected = true;
                NotifyOfPropertyChange("CurrentStatement");
            }
        }

        public void UpdateFrom(IMethodQueriesSnapshot snapshot)
        {
            foreach (var statement in snapshot.Statements)
            {
                // Items are matched by raw SQL text, so the same SQL in a later snapshot updates
                // the existing aggregation instead of adding a duplicate.
                var item = unfilteredStatements.Where(x => x.RawSql == statement.RawSql).FirstOrDefault();
                if (item == null)
                {
                    item = QueryAggregation.CreateFrom(statement);
                    // This add raises CollectionChanged, which re-sorts and notifies Statements.
                    unfilteredStatements.Add(item);
                    unsortedStatements.Add(item);
                }
                else
                {
                    var previousCount = item.Count;
                    var previousAverageDuration = item.AverageDuration;
                    item.UpdateFrom(statement);
                    if (previousCount == item.Count
                        && previousAverageDuration == item.AverageDuration)// no new query requests have been issued by the session, so we do not need to re-sort
                    {// this optimization does allow the profiler to stand out in heavily loaded environment
                        continue;
                    }
                    // Re-sorts after each changed item, because a new count or average can move it
                    // under the current sort.
                    SortBySelectedColumn();
                }
            }
        }

        public static MethodQuery CreateFrom(IMethodQueriesSnapshot snapshot, IFilterServiceModel filterService, ITrackingService trackingService)
        {
            var result = new MethodQuery(filterService, trackingService)
            {
                Name = snapshot.Name,
                FullName = snapshot.FullName,
                TypeName = snapshot.TypeName,
            };
            foreach (IQueryAggregationSnapshot item in snapshot.Statements)
            {
                var queryAggregation = QueryAggregation.CreateFrom(item);
                // Each add raises the change handler wired in the constructor, so
                // SortBySelectedColumn runs once per item.
                result.unfilteredStatements.Add(queryAggregation);
                result.unsortedStatements.Add(queryAggregation);
            }
            return result;
        }

        /// <summary>
        /// Sorts the statements based on the column
        /// </summary>
        /// <param name="columnName">Expects "AvgDuration", "QueryCount", "ShortSql"</param>
        public void Sort(string columnName)
        {
            // The resolver and name are set on CurrentSort before the list is rebuilt, so the
            // sorter uses the newly chosen column.
            CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
            CurrentSort.ColumnName = columnName;
            // Sorting produces a new collection, so the change handler has to be attached again;
            // otherwise later additions would neither re-sort nor notify.
            unfilteredStatements = new BindableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
            unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
            NotifyOfPropertyChange("CurrentSort");
            NotifyOfPropertyChange("Statements");
        }

        public void SortBySelectedColumn()
        {
            // Does nothing while the sort is undefined, which leaves items in their current order.
            if (!CurrentSort.IsUndefined)
            {
                unfilteredStatements = new BindableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
                unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
                NotifyOfPropertyChange("Statements");
            }
        }

        public void CancelSorting()
        {
            // Marking the sort undefined makes SortBySelectedColumn skip re-sorting when items
            // change.
            CurrentSort.IsUndefined = true;
            CurrentSort.ColumnName = "";
            // Rebuilt from the arrival-order list, which restores the original order.
            unfilteredStatements = new BindableCollection<QueryAggregation>(unsortedStatements);
            unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
            NotifyOfPropertyChange("CurrentSort");
            NotifyOfPropertyChange("Statements");
        }

        public void Clear()
        {
            unfilteredStatements.Clear();
            unsortedStatements.Clear();
            // Clearing currentStatement lets the getter pick the first visible item from the next
            // data.
            currentStatement = null;
            NotifyOfPropertyChange("Statements");
        }
    }
}
