/*
 * Keeps one aggregation per distinct raw SQL text, merges periodic snapshots into it, and exposes
 * a filtered, ordered view with a navigable current item. Update either refreshes an existing
 * aggregation or adds a new one. Additions, and changes in count or average duration, re-sort by
 * the chosen column if one is set. Changes are announced through a FilteredQueries notification so
 * the view rebuilds. With no column chosen, the view orders by count instead, and both exports
 * cover all aggregations regardless of filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Reports;

using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace SolsaVels.Profiler.Client.Model.Reports
{
    using Profiler.Client.Model.Filtering;

    [Serializable]
    public class UniqueQueries : Report<IEnumerable<IQueryAggregationSnapshot>>, INavigateItems
	{
		/// <summary>
		/// Not readonly: sorting swaps in a new sorted collection, and each swap must re-attach the
		/// CollectionChanged handler.
		/// </summary>
		private ObservableCollection<QueryAggregation> unfilteredQueries = new ObservableCollection<QueryAggregation>();
		
		private QueryAggregation currentQueryAggregation;

		public UniqueQueries(Func<IEnumerable<IQueryAggregationSnapshot>> getSnapshot, IFilterServiceModel filterservice, ITrackingService trackingService) : base(trackingService, getSnapshot, filterservice)
		{
			DisplayName = "Unique Queries";

			unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
			// Filters are applied at read time in FilteredQueries, so a filter change only needs a
			// notification, not a data change.
			filterService.FiltersChanged += (sender, args) => NotifyOfPropertyChange("FilteredQueries");
		}

		private void UnfilteredQueriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// Runs on every change, including each Add from Update, so a new aggregation takes its
			// sorted position.
			SortBySelectedColumn();
			NotifyOfPropertyChange("FilteredQueries");
		}

        public void NextItem()
        {
            CurrentQueryAggregation = NavigationManager.GetNext(FilteredQueries, CurrentQueryAggregation);
        }

        public void PreviousItem()
        {
            CurrentQueryAggregation = NavigationManager.GetPrevious(FilteredQueries, CurrentQueryAggregation);
        }

		public QueryAggregation CurrentQueryAggregation
		{
			get
			{
				if (currentQueryAggregation == null)
				{
					// Lazily picks the first visible aggregation and flags it; stays null when
					// nothing passes the filters.
					currentQueryAggregation = FilteredQueries.FirstOrDefault();
					if (currentQueryAggregation != null)
						currentQueryAggregation.IsSelected = true;
				}
				return currentQueryAggregation;
			}
			set
			{
				// The flag is moved rather than added, so among items set through this property
				// only the current one stays flagged.
				if (currentQueryAggregation != null)
					currentQueryAggregation.IsSelected = false;
				currentQueryAggregation = value;
				if (currentQueryAggregation != null)
					currentQueryAggregation.IsSelected = true;
				NotifyOfPropertyChange("CurrentQueryAggregation");
			}
		}
		
		public ObservableCollection<QueryAggregation> FilteredQueries
		{
			get
			{
                // Each read builds a new collection. With no sort column chosen, the view orders
                // by Count descending, so counts 2, 5, 1 show as 5, 2, 1. Otherwise it keeps the
                // order that Sort and SortBySelectedColumn already gave unfilteredQueries.
                if (CurrentSort.IsUndefined)
                {
                    return new ObservableCollection<QueryAggregation>(
                                    unfilteredQueries.Where(x => filterService.FilterStatement(x))
                                                        .OrderByDescending(x => x.Count));
                }
                return new ObservableCollection<QueryAggregation>(
                                    unfilteredQueries.Where(x => filterService.FilterStatement(x)));
				
			}
		}

		public override void Clear()
		{
			unfilteredQueries.Clear();
			// Going through the setter clears IsSelected on the old current item; the next read
			// picks the first visible item again.
			CurrentQueryAggregation = null;
		}

		protected override void Update(IEnumerable<IQueryAggregationSnapshot> snapshots)
		{
		    foreach (var snapshot in snapshots)
		    {
		        // Aggregations are matched by exact RawSql with a linear search, so each snapshot
		        // costs one scan of the collection.
		        var aggregation =
		            unfilteredQueries.Where(query => query.RawSql == snapshot.RawSql).FirstOrDefault();
                if (aggregation != null)
		        {
		            var originalCount = aggregation.Count;
                    var originalDuration = aggregation.AverageDuration;
                    aggregation.UpdateFrom(snapshot);
                    // Re-sorts only when Count or AverageDuration moved, for example a count going
                    // from 3 to 4. An unchanged snapshot leaves the order as it was.
                    if (originalCount != aggregation.Count || originalDuration != aggregation.AverageDuration)
                    {
		                SortBySelectedColumn();
		            }
		        }
                else
		            unfilteredQueries.Add(QueryAggregation.CreateFrom(snapshot));
		    }
		}

        public override bool FilteringSupported
		{
			get { return true; }
		}

		public override XElement ExportReport()
		{
			// Exports the whole unfiltered set, with total and average duration as child elements
			// and the SQL in both short and formatted form.
			return new XElement(Namespace + "unique-queries",
			                    unfilteredQueries.Select(x => new XElement(Namespace + "query",
			                                                               new XAttribute("count", x.Count),
			                                                               x.Duration.ToXml(),
			                                                               x.AverageDuration.ToXml("average-duration"),
			                                                               new XAttribute("is-cached", x.IsCached),
			                                                               new XAttribute("is-ddl", x.IsDDL),
			                                                               new XElement(Namespace + "short-sql", x.ShortSql),
			                                                               new XElement(Namespace + "formatted-sql", x.FormattedSql)
			                                                               	)));
		}

		public override string JsonReportName
		{
			get { return "uniqueQueries"; }
		}

		[CLSCompliant(false)]
		protected override JContainer ExportReportToJson()
		{
			// Unlike the XML export, only the average duration is written, not the total.
			return new JArray(unfilteredQueries.Select(x => new JObject(
				new JProperty("averageDuration", x.AverageDuration),
				new JProperty("count", x.Count),
				new JProperty("isCached", x.IsCached),
				new JProperty("isDdl", x.IsDDL), 
				new JProperty("shortSql", x.ShortSql),
				new JProperty("formattedSql", x.FormattedSql))));
		}

        public void Sort(string columnName)
        {
            // Setting the resolved column makes CurrentSort defined, so later updates and
            // additions keep this order through SortBySelectedColumn.
            CurrentSort.SortColumnResolver = registry.Resolve(columnName);
            CurrentSort.ColumnName = columnName;
            unfilteredQueries = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredQueries, CurrentSort));
            unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;

            NotifyOfPropertyChange("CurrentSort");
            NotifyOfPropertyChange("FilteredQueries");
        }

        public void SortBySelectedColumn()
        {
            // While no column is chosen there is nothing to keep in order, since FilteredQueries
            // sorts by count on every read.
            if (!CurrentSort.IsUndefined)
            {
                unfilteredQueries = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredQueries, CurrentSort));
                unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;

                NotifyOfPropertyChange("FilteredQueries");
            }
        }
	}
}
