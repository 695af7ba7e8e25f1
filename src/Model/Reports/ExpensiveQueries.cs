/*
 * Keeps a live list of aggregated queries built from back-end snapshots, matched by their RawSql
 * text, and exposes a filtered, optionally sorted view of it for binding. Update drops entries
 * missing from the new snapshot, updates or adds the rest, and re-sorts when a count or average
 * duration changes. With no sort column chosen, the list is rebuilt in the snapshot's order
 * instead. Sorting replaces the backing collection rather than reordering it, so each replacement
 * re-attaches the collection-changed handler that re-sorts and refreshes the view. A current item
 * is tracked through IsSelected flags for navigation, and the full unfiltered list is exported to
 * XML and JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using SolsaVels.Profiler.BackEnd.Reports;
using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.Sorting;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace SolsaVels.Profiler.Client.Model.Reports
{
	[Serializable]
	public class ExpensiveQueries : Report<IEnumerable<IQueryAggregationSnapshot>>, INavigateItems
	{
		public ExpensiveQueries(
			Func<IEnumerable<IQueryAggregationSnapshot>> getSnapshot, 
			IFilterServiceModel filterservice, 
			ITrackingService trackingService)
			: base( trackingService, getSnapshot, filterservice)
		{
			DisplayName = "Expensive Queries";
			// Adding or removing a query re-sorts and refreshes the view; every later replacement
			// of unfilteredQueries must repeat this subscription or the behaviour stops.
			unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
			// Only a notification is needed, because FilteredQueries recomputes its result on
			// every read.
			filterservice.FiltersChanged += (sender, args) => NotifyOfPropertyChange("FilteredQueries");
		}

		private void UnfilteredQueriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			SortBySelectedColumn();
			NotifyOfPropertyChange("FilteredQueries");
		}

		#region Navigation

		public void NextItem()
		{
			// Navigation walks the filtered view, so queries hidden by filters are skipped.
			CurrentQueryAggregation = NavigationManager.GetNext(FilteredQueries, CurrentQueryAggregation);
		}

		public void PreviousItem()
		{
			CurrentQueryAggregation = NavigationManager.GetPrevious(FilteredQueries, CurrentQueryAggregation);
		}

		#endregion

		private QueryAggregation currentQueryAggregation;
		public QueryAggregation CurrentQueryAggregation
		{
			get
			{
				// Lazily selects the first visible query; stays null when the filtered view is
				// empty.
				if (currentQueryAggregation == null)
				{
					currentQueryAggregation = FilteredQueries.FirstOrDefault();
					if (currentQueryAggregation != null)
						currentQueryAggregation.IsSelected = true;
				}
				return currentQueryAggregation;
			}
			set
			{
				// The old item is deselected first so its highlight does not linger; assigning
				// null only deselects.
				if (currentQueryAggregation != null)
					currentQueryAggregation.IsSelected = false;
				currentQueryAggregation = value;
				if (currentQueryAggregation != null)
					currentQueryAggregation.IsSelected = true;
				NotifyOfPropertyChange("CurrentQueryAggregation");
			}
		}

		/// <summary>
		/// Holds every query of the latest snapshot regardless of filters; sorting swaps in a new
		/// instance instead of mutating this one.
		/// </summary>
		ObservableCollection<QueryAggregation> unfilteredQueries = new ObservableCollection<QueryAggregation>();
		public ObservableCollection<QueryAggregation> FilteredQueries
		{
			get
			{
				// Without a sort column the view orders by AverageDuration descending; otherwise
				// it keeps the order SortBySelectedColumn already gave unfilteredQueries. Each
				// read builds a new collection.
				if (CurrentSort.IsUndefined)
				{
					return new ObservableCollection<QueryAggregation>
						(unfilteredQueries
							.Where(query => filterService.FilterStatement(query))
							.OrderByDescending(x => x.AverageDuration));
				}
				else
				{
					return new ObservableCollection<QueryAggregation>(unfilteredQueries
							.Where(query => filterService.FilterStatement(query)));
				}
			}
		}

		public override void Clear()
		{
			unfilteredQueries.Clear();
			// Deselects the current item; the next read of CurrentQueryAggregation picks the first
			// visible query again.
			CurrentQueryAggregation = null;
		}

		protected override void Update(IEnumerable<IQueryAggregationSnapshot> snapshots)
		{
			// Removal comes first so that afterwards the list holds exactly the snapshot's
			// queries, which the order comparison below relies on.
			RemoveNoLongerPresent(snapshots);
			foreach (var snapshot in snapshots)
			{
				var query = unfilteredQueries.Where(q => q.RawSql == snapshot.RawSql).FirstOrDefault();

				var previousCount = 0;
				double? previousAverageDuration = null;
				if (query != null)
				{
					previousCount = query.Count;
					previousAverageDuration = query.AverageDuration;
				}

				if (query == null)
				{
					// The add raises CollectionChanged, which re-sorts; a new entry has no
					// previous values to compare, hence the continue.
					unfilteredQueries.Add(QueryAggregation.CreateFrom(snapshot));
					continue;
				}

				query.UpdateFrom(snapshot);

				// Re-sorts only when a sortable value moved, e.g. a count going from 3 to 4; an
				// update leaving both values equal skips it.
				if (previousCount != query.Count || previousAverageDuration != query.AverageDuration)
				{
					SortBySelectedColumn();
				}

			}
			// For example, a list [A, B] against a snapshot [B, A] is rebuilt as [B, A]. A
			// replaced collection raises no CollectionChanged, and the handler must be attached to
			// the new instance.
			if (CurrentSort.IsUndefined && unfilteredQueries.Select(x => x.RawSql).SequenceEqual(snapshots.Select(x => x.RawSql)) == false)
			{
				// Unsorted, the queries keep the back end's order: highest average duration first.
				unfilteredQueries = new ObservableCollection<QueryAggregation>(snapshots.Select(x => unfilteredQueries.First(q => q.RawSql == x.RawSql)));
				unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
			}
		}

		private void RemoveNoLongerPresent(IEnumerable<IQueryAggregationSnapshot> snapshots)
		{
			// Matches are collected first because removing from the collection while enumerating
			// it would throw; each later Remove raises CollectionChanged.
			IList<QueryAggregation> toRemove = new List<QueryAggregation>();

			foreach (var query in unfilteredQueries)
			{
				var snapshot = snapshots.Where(snap => snap.RawSql == query.RawSql).FirstOrDefault();

				if (snapshot == null)
				{
					toRemove.Add(query);
				}
			}


			foreach (var query in toRemove)
			{
				unfilteredQueries.Remove(query);
			}
		}

		public override bool FilteringSupported
		{
			get { return true; }
		}

		public override XElement ExportReport()
		{
			// Exports all queries, including ones hidden by filters, in the list's current order.
			return new XElement(Namespace + "expensive-queries",
									  from queryValue in unfilteredQueries
									  select new XElement(Namespace + "query",
														  new XAttribute("count", queryValue.Count),
														  queryValue.Duration.ToXml(),
														  queryValue.AverageDuration.ToXml("average-duration"),
														  new XAttribute("is-cached", queryValue.IsCached),
														  new XAttribute("is-ddl", queryValue.IsDDL),
														  new XElement(Namespace + "short-sql", queryValue.ShortSql),
														  new XElement(Namespace + "formatted-sql", queryValue.FormattedSql)));
		}

		public override string JsonReportName
		{
			get { return "expensiveQueries"; }
		}

		[CLSCompliant(false)]
		protected override JContainer ExportReportToJson()
		{
			// Unlike the XML export, the JSON omits the total duration.
			return new JArray(from queryValue in unfilteredQueries
									select new JObject(
										new JProperty("averageDuration", queryValue.AverageDuration),
										new JProperty("count", queryValue.Count),
										new JProperty("isCached", queryValue.IsCached),
										new JProperty("isDdl", queryValue.IsDDL),
										new JProperty("shortSql", queryValue.ShortSql),
										new JProperty("formattedSql", queryValue.FormattedSql)));
		}

		#region Sorting

		public void Sort(string columnName)
		{
			// The resolver is set before sorting because the sorter uses CurrentSort; the result
			// replaces the collection, so the handler is re-attached and both properties are
			// announced.
			CurrentSort.SortColumnResolver = registry.Resolve(columnName);
			CurrentSort.ColumnName = columnName;
			unfilteredQueries = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredQueries, CurrentSort));
			unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;

			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("FilteredQueries");
		}

		public void SortBySelectedColumn()
		{
			// Does nothing with no column chosen; FilteredQueries then applies its own
			// average-duration order.
			if (CurrentSort.IsUndefined == false)
			{
				unfilteredQueries = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredQueries, CurrentSort));
				unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
				NotifyOfPropertyChange("FilteredQueries");
			}
		}

		#endregion
	}
}
