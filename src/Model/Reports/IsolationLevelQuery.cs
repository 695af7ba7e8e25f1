/*
 * Holds the statements of one session at one isolation level as aggregates matched by RawSql, and
 * exposes them filtered and optionally sorted by ShortSql, AvgDuration or QueryCount. CreateFrom
 * builds an instance from a snapshot; UpdateFrom merges later snapshots by updating matches and
 * appending new statements, never removing any. Two lists share the same instances:
 * unfilteredStatements, which sorting replaces, and unsortedStatements, which keeps arrival order
 * so CancelSorting can restore it. Each replacement of unfilteredStatements re-attaches its
 * collection-changed handler, which re-sorts and refreshes Statements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd.Reports;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.Sorting;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Model.Reports
{
	public class IsolationLevelQuery : SelectionBase, INavigateItems
	{
		private IFilterServiceModel filterService;

		public IsolationLevelQuery(IFilterServiceModel filterService, ITrackingService trackingService)
		{
			this.filterService = filterService;
			filterService.FiltersChanged += (sender, args) => NotifyOfPropertyChange("Statements");
			// The current statement is announced too, since its fallback to the first visible
			// statement depends on the filters.
			filterService.FiltersChanged += (s, e) => NotifyOfPropertyChange("CurrentStatement");
			unfilteredStatements = new BindableCollection<QueryAggregation>();
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
			unsortedStatements = new BindableCollection<QueryAggregation>();
			sorter = new Sorter<QueryAggregation>();
			columnResolvers = new ColumnResolversRegistry<QueryAggregation>();
			// These keys are the only column names Sort can resolve; each resolver pairs the key
			// with the value compared.
			columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortSql));
			columnResolvers.Register("AvgDuration", x => new KeyValuePair<string, object>("AvgDuration", x.AverageDuration));
			columnResolvers.Register("QueryCount", x => new KeyValuePair<string, object>("QueryCount", x.Count));

			// The sort direction starts as descending.
			CurrentSort = new SortSpecification<QueryAggregation>(trackingService){ Direction = ListSortDirection.Descending};
		}

		private SortSpecification<QueryAggregation> currentSort;

		public SortSpecification<QueryAggregation> CurrentSort
		{
			get { return currentSort; }
			set { currentSort = value; }
		}

		private void UnfilteredStatementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			SortBySelectedColumn(); 
			NotifyOfPropertyChange("Statements");
		}

		private string isolationLevel;
		public string IsolationLevel
		{
			get { return isolationLevel; }
			set { isolationLevel = value; }
		}

		private string sessionId;
		public string SessionId
		{
			get { return sessionId; }
			set { sessionId = value; }
		}

		#region Navigation

		public void NextItem()
		{
			CurrentStatement = NavigationManager.GetNext(Statements, CurrentStatement);
		}

		public void PreviousItem()
		{
			CurrentStatement = NavigationManager.GetPrevious(Statements, CurrentStatement);
		}

		#endregion

		public ObservableCollection<QueryAggregation> Statements
		{
			get
			{
				// Recomputed on every read, so filter changes need only a notification.
				var results = unfilteredStatements.Where(x => filterService.FilterStatement(x));

				return new ObservableCollection<QueryAggregation>(results);
			}
		}

		private QueryAggregation currentStatement;
		public QueryAggregation CurrentStatement
		{
			get
			{
				// With nothing visible, a fresh empty QueryAggregation is returned so bindings
				// never see null; it is not stored as current.
				if(Statements.Count() == 0)
				{
					return new QueryAggregation();
				}

				if (currentStatement == null)
					CurrentStatement = Statements.FirstOrDefault();

				return currentStatement;
			}
			set
			{
				// Null and the same value are ignored, so this setter cannot clear the selection;
				// Clear resets the field directly.
				if (value == null) return;
				if (value == currentStatement) return;
				if (currentStatement != null)
					currentStatement.IsSelected = false;
				currentStatement = value;
				if (currentStatement != null)
					currentStatement.IsSelected = true;
				NotifyOfPropertyChange("CurrentStatement");
			}
		}

		private BindableCollection<QueryAggregation> unfilteredStatements;
		private readonly Sorter<QueryAggregation> sorter;
		private readonly ColumnResolversRegistry<QueryAggregation> columnResolvers;

		public void UpdateFrom(IIsolationLevelQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// Statements missing from the snapshot stay in both lists; only RawSql matches are
				// updated.
				var query = unfilteredStatements.Where(item => item.RawSql == statement.RawSql).FirstOrDefault();

				if(query == null)
				{
					query = QueryAggregation.CreateFrom(statement);
					unfilteredStatements.Add(query);
					// The same instance goes into both lists, so later updates show whether
					// sorting is active or cancelled.
					unsortedStatements.Add(query);
					continue;
				}

				var previousCount = query.Count;
				var previousAverageDuration = query.AverageDuration;

				query.UpdateFrom(statement);

				// Re-sorts only when a value a column can sort on changed.
				if(previousCount != query.Count || previousAverageDuration != query.AverageDuration)
				{
					SortBySelectedColumn();
				}
			}
		}

		public static IsolationLevelQuery CreateFrom(
			IIsolationLevelQueriesSnapshot snapshot, 
			IFilterServiceModel filterService, ITrackingService trackingService)
		{
			var result = new IsolationLevelQuery(filterService, trackingService)
							 {
								 IsolationLevel = snapshot.IsolationLevel,
								 SessionId = snapshot.SessionId,
							 };
			foreach (var statement in snapshot.Statements)
			{
				var query = QueryAggregation.CreateFrom(statement);
				// Each add raises the handler attached in the constructor, re-sorting and
				// announcing Statements.
				result.unfilteredStatements.Add(query);
				result.unsortedStatements.Add(query);
			}

			return result;
		}

		#region Sorting

		public void Sort(string columnName)
		{
			CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
			CurrentSort.ColumnName = columnName;
			unfilteredStatements = new BindableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
			// The new collection needs the handler, or later adds in UpdateFrom would no longer
			// re-sort.
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;

			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("Statements");
		}

		public void SortBySelectedColumn()
		{
			if (CurrentSort.IsUndefined == false)
			{
				unfilteredStatements = new BindableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
				unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
				NotifyOfPropertyChange("Statements");
			}
		}

		private BindableCollection<QueryAggregation> unsortedStatements;
		public void CancelSorting()
		{
			// Marks the sort as undefined and restores arrival order from a copy of
			// unsortedStatements, which sorting never reorders.
			CurrentSort.IsUndefined = true;
			CurrentSort.ColumnName = "";
			unfilteredStatements = new BindableCollection<QueryAggregation>(unsortedStatements);
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
			
			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("Statements");
		}

		public void Clear()
		{
			unfilteredStatements.Clear();
			unsortedStatements.Clear();
			// Set on the field because the setter ignores null; the next read selects the first
			// visible statement or returns the empty placeholder.
			currentStatement = null;
			NotifyOfPropertyChange("Statements");
		}

		#endregion
	}
}
