/*
 * Builds a report of profiled SQL statements grouped by URL, keeps it up to date from repeated
 * snapshots, and exports it as XML or JSON. QueriesByUrl holds one UrlQuery per distinct Url, and
 * each UrlQuery holds one QueryAggregation per distinct RawSql. A statement is created the first
 * time it is seen, and later snapshots update its Count, AverageDuration and RelatedSessions in
 * place. UrlQuery keeps two lists: an insertion-order list used to undo sorting, and a working
 * list that sorting replaces and that Statements filters on every read. Selection is tracked by
 * clearing IsSelected on the old current item and setting it on the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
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
	public class QueriesByUrl : Report<IEnumerable<IUrlQueriesSnapshot>>, INavigateItems
	{
		/// <summary>
		/// The URL list starts empty and is filled only by Update. The services go to the base
		/// class, and Update hands them on to each new UrlQuery.
		/// </summary>
		public QueriesByUrl(Func<IEnumerable<IUrlQueriesSnapshot>> getSnapshot, IFilterServiceModel filterService, ITrackingService trackingService)
			: base(trackingService, getSnapshot, filterService)
		{
			DisplayName = "Queries By Url";
			StatementsByUrl = new BindableCollection<UrlQuery>();
		}

		public override bool FilteringSupported
		{
			get { return true; }
		}

		/// <summary>
		/// If the navigation manager returns null, the CurrentUrl setter ignores it and the
		/// selection stays where it was.
		/// </summary>
		public void NextItem()
		{
			CurrentUrl = NavigationManager.GetNext(StatementsByUrl, CurrentUrl);
		}

		public void PreviousItem()
		{
			CurrentUrl = NavigationManager.GetPrevious(StatementsByUrl, CurrentUrl);
		}

		/// <summary>
		/// The selection is not serialized. After deserialization, the CurrentUrl getter selects
		/// the first URL again.
		/// </summary>
		[NonSerialized]
		private UrlQuery currentUrl;
		private BindableCollection<UrlQuery> statementsByUrl;

		public BindableCollection<UrlQuery> StatementsByUrl
		{
			get { return statementsByUrl; }
			private set { statementsByUrl = value; }
		}

		public UrlQuery CurrentUrl
		{
			get
			{
				// Selection is lazy: the first URL is picked on the first read. With an empty
				// list, FirstOrDefault gives null, the setter ignores it, and the getter returns
				// null.
				if (currentUrl == null)
					CurrentUrl = StatementsByUrl.FirstOrDefault();
				return currentUrl;
			}
			set
			{
				// Assigning null cannot clear the selection; only Clear resets it. The equality
				// guard skips redundant IsSelected flips and change notifications.
				if (value == null)
					return;
				if (value == currentUrl)
					return;
				if (currentUrl != null)
					currentUrl.IsSelected = false;
				currentUrl = value;
				if (currentUrl != null)
					currentUrl.IsSelected = true;
				NotifyOfPropertyChange(() => CurrentUrl);
			}
		}

		/// <summary>
		/// Matches on the exact Url string with a linear scan for each snapshot. URLs that are
		/// missing from a snapshot are never removed and keep their last data. Example: with "/a"
		/// present and snapshots for "/a" and "/b", "/a" is updated in place and a new "/b" entry
		/// is appended.
		/// </summary>
		protected override void Update(IEnumerable<IUrlQueriesSnapshot> snapshots)
		{
			foreach (var snapshot in snapshots)
			{
				var existingUrl = StatementsByUrl.Where(x => x.Url == snapshot.Url).FirstOrDefault();

				if (existingUrl == null)
					StatementsByUrl.Add(UrlQuery.CreateFrom(snapshot, filterService, trackingService));
				else
					existingUrl.UpdateFrom(snapshot);
			}
		}

		/// <summary>
		/// Each UrlQuery is cleared before the list is dropped, so its statement lists are emptied
		/// too. The field is reset directly because the setter refuses null.
		/// </summary>
		public override void Clear()
		{
			foreach (UrlQuery aggregation in StatementsByUrl)
			{
				aggregation.Clear();
			}
			StatementsByUrl.Clear();
			currentUrl = null;

			// An empty property name tells bindings that every property may have changed.
			NotifyOfPropertyChange(String.Empty);
			NotifyOfPropertyChange(() => StatementsByUrl);
			NotifyOfPropertyChange(() => CurrentUrl);
		}

		public override XElement ExportReport()
		{
			// Statement elements come from Statements, so they follow the current filter and sort
			// order. url-count counts every URL, including URLs whose statements are all filtered
			// out.
			return new XElement(Namespace + "queries-by-url",
			                            new XAttribute("url-count", StatementsByUrl.Count),
			                            from url in StatementsByUrl
			                            select
			                            	new XElement(Namespace + "url",
			                            	             new XAttribute("url", url.Url),
			                            	             new XAttribute("statement-count", url.Statements.Count),
			                            	             from q in url.Statements
			                            	             select
			                            	             	new XElement(Namespace + "query",
			                            	             	             q.Duration.ToXml(),
			                            	             	             q.AverageDuration.ToXml("average-duration"),
			                            	             	             new XElement(Namespace + "count", q.Count),
			                            	             	             new XAttribute("is-cached", q.IsCached),
			                            	             	             new XAttribute("is-ddl", q.IsDDL),
			                            	             	             new XElement(Namespace + "short-sql", q.ShortSql),
			                            	             	             new XElement(Namespace + "formatted-sql", q.FormattedSql)
			                            	             	)
			                            	));
		}

		public override string JsonReportName
		{
			get { return "queriesByUrl"; }
		}

		[System.CLSCompliant(false)]
		protected override JContainer ExportReportToJson()
		{
			// Mirrors the XML export, except that the Duration element is left out.
			return new JArray(
							from url in StatementsByUrl
							select
								new JObject(new JProperty("url", url.Url),
											new JProperty("statementCount", url.Statements.Count),
											new JProperty("queries", new JArray(
												from q in url.Statements
												select
												    new JObject(new JProperty("averageDuration", q.AverageDuration),
																new JProperty("count", q.Count),
																new JProperty("isCached", q.IsCached),
																new JProperty("isDdl", q.IsDDL),
																new JProperty("shortSql", q.ShortSql),
																new JProperty("formattedSql", q.FormattedSql)
												)))));
		}

	}

	/// <summary>
	/// One UI row for a distinct SQL text under a URL. Only Count and AverageDuration raise change
	/// notifications, since they are the only values that snapshots change after creation.
	/// </summary>
	public class QueryAggregation : SelectionBase, IFilterableStatementSnapshot
	{
		private int count;
		private double? averageDuration;
		private string rawSql;
		private bool isCached;
		private bool isDdl;
		private bool isTransaction;
		private string shortSql;
		private string formattedSql;
		private IList<RelatedSessionSpecification> relatedSessions;

		public int Count
		{
			get { return count; }
			set
			{
				count = value;
				NotifyOfPropertyChange(() => Count);
			}
		}

		public double? AverageDuration
		{
			get { return averageDuration; }
			set
			{
				averageDuration = value;
				NotifyOfPropertyChange(() => AverageDuration);
			}
		}

		public string RawSql
		{
			get { return rawSql; }
			set { rawSql = value; }
		}

		public QueryDuration Duration
		{
			get
			{
				// A new object is built on each read, with the average cast to int? for both
				// fields. The cast truncates, so 12.7 becomes 12, and null stays null.
				return new QueryDuration
				       	{
				       		InDatabase = (int?)averageDuration,
				       		InNHibernate = (int?)averageDuration
				       	};
			}
		}

		public bool IsCached
		{
			get { return isCached; }
			set { isCached = value; }
		}

		public bool IsDDL
		{
			get { return isDdl; }
			set { isDdl = value; }
		}

		public bool IsTransaction
		{
			get { return isTransaction; }
			set { isTransaction = value; }
		}

		public int SessionStatementCount
		{
			get { return -1; }
		}

		public string ShortSql
		{
			get { return shortSql; }
			set { shortSql = value; }
		}

		public string FormattedSql
		{
			get { return formattedSql; }
			set { formattedSql = value; }
		}

		public IList<RelatedSessionSpecification> RelatedSessions
		{
			get { return relatedSessions; }
			set { relatedSessions = value; }
		}

		/// <summary>
		/// Updates only the changing values. The SQL texts and flags stay as they were at creation,
		/// because RawSql is the key these rows are matched by.
		/// </summary>
		public void UpdateFrom(IQueryAggregationSnapshot statement)
		{
			Count = statement.Count;
			AverageDuration = statement.AverageDuration;
			RelatedSessions = statement.RelatedSessions;
		}

		public static QueryAggregation CreateFrom(IQueryAggregationSnapshot statement)
		{
			return new QueryAggregation
				{
					AverageDuration = statement.AverageDuration,
					Count = statement.Count,
					FormattedSql = statement.FormattedSql,
					RawSql = statement.RawSql,
					ShortSql = statement.ShortSql,
					IsCached = statement.IsCached,
					IsDDL = statement.IsDDL,
					IsTransaction = statement.IsTransaction,
					RelatedSessions = statement.RelatedSessions,
				};
		}
	}

	public class UrlQuery : SelectionBase, INavigateItems
	{
		private readonly IFilterServiceModel filterService;
		private QueryAggregation currentStatement;

		/// <summary>
		/// The FiltersChanged handlers make bindings re-read Statements and CurrentStatement,
		/// because both are computed through the filter. The sort starts in descending direction,
		/// and the resolvers map the column names used by Sort to the values sorted on.
		/// </summary>
		public UrlQuery(IFilterServiceModel filterService, ITrackingService trackingService)
		{
			this.filterService = filterService;
			filterService.FiltersChanged += (sender, args) => NotifyOfPropertyChange(() => Statements);
			filterService.FiltersChanged += (s, e) => NotifyOfPropertyChange(() => CurrentStatement);
			unfilteredStatements = new BindableCollection<QueryAggregation>();
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
			unsortedStatements = new BindableCollection<QueryAggregation>();

			sorter = new Sorter<QueryAggregation>();
			columnResolvers = new ColumnResolversRegistry<QueryAggregation>();
			columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortSql));
			columnResolvers.Register("AvgDuration", x => new KeyValuePair<string, object>("AvgDuration", x.AverageDuration));
			columnResolvers.Register("QueryCount", x => new KeyValuePair<string, object>("QueryCount", x.Count));
			CurrentSort = new SortSpecification<QueryAggregation>(trackingService) { Direction = System.ComponentModel.ListSortDirection.Descending };
		}

		private readonly Sorter<QueryAggregation> sorter;
		private readonly ColumnResolversRegistry<QueryAggregation> columnResolvers;
		private SortSpecification<QueryAggregation> currentSort;

		public SortSpecification<QueryAggregation> CurrentSort
		{
			get { return currentSort; }
			set { currentSort = value; }
		}

		/// <summary>
		/// Any add or remove on the working list triggers a re-sort. The re-sort replaces the list
		/// with a new collection, so every replacement must subscribe this handler again, or later
		/// changes go unnoticed.
		/// </summary>
		private void UnfilteredStatementsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
		{
			SortBySelectedColumn();
			NotifyOfPropertyChange(() => Statements);
		}

		private BindableCollection<QueryAggregation> unsortedStatements;
		private BindableCollection<QueryAggregation> unfilteredStatements;
		private string url;

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public void NextItem()
		{
			CurrentStatement = NavigationManager.GetNext(Statements, CurrentStatement);
		}

		public void PreviousItem()
		{
			CurrentStatement = NavigationManager.GetPrevious(Statements, CurrentStatement);
		}

		/// <summary>
		/// Each read builds a new filtered copy of the working list. Edits to the returned
		/// collection do not reach the model.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<QueryAggregation> Statements
		{
			get
			{
				IEnumerable<QueryAggregation> enumerable = unfilteredStatements.Where(x => filterService.FilterStatement(x));
				return new System.Collections.ObjectModel.ObservableCollection<QueryAggregation>(enumerable);
			}
		}

		public QueryAggregation CurrentStatement
		{
			get
			{
				// When nothing passes the filter, this returns a blank aggregation that is neither
				// stored nor selected, so bindings still get an object. currentStatement may still
				// point at a filtered-out row.
				if (Statements.Count() == 0)
				{
					return new QueryAggregation();
				}
				if (currentStatement == null)
					CurrentStatement = Statements.FirstOrDefault();
				return currentStatement;
			}
			set
			{
				if (value == null)
					return;
				if (value == currentStatement)
					return;
				if (currentStatement != null)
					currentStatement.IsSelected = false;
				currentStatement = value;
				if (currentStatement != null)
					currentStatement.IsSelected = true;
				NotifyOfPropertyChange(() => CurrentStatement);
			}
		}

		/// <summary>
		/// Statements are matched on exact RawSql. A new statement goes into both lists; adding it
		/// to the working list fires the collection handler, which re-sorts and replaces that list.
		/// </summary>
		public void UpdateFrom(IUrlQueriesSnapshot snapshot)
		{
			foreach (IQueryAggregationSnapshot statement in snapshot.Statements)
			{
				var existingStatement = unfilteredStatements.Where(item => item.RawSql == statement.RawSql).FirstOrDefault();
				if (existingStatement == null)
				{
					existingStatement = QueryAggregation.CreateFrom(statement);
					unfilteredStatements.Add(existingStatement);
					unsortedStatements.Add(existingStatement);
					continue;
				}
				// These values are captured before the update so the re-sort below runs only if
				// something changed. For example, count 3 to 3 with average 10 to 10 skips
				// sorting, while count 3 to 4 re-sorts.
				int countBeforeUpdate = existingStatement.Count;
				double? durationBeforeUpdate = existingStatement.AverageDuration;
				existingStatement.UpdateFrom(statement);

				// No need to resort if no new runs of the query happened.
				if ((!existingStatement.Count.Equals(countBeforeUpdate) || durationBeforeUpdate != existingStatement.AverageDuration))
				{
					SortBySelectedColumn();
				}
			}
		}

		public static UrlQuery CreateFrom(IUrlQueriesSnapshot snapshot, IFilterServiceModel filterService, ITrackingService trackingService)
		{
			var urlQuery = new UrlQuery(filterService, trackingService) { Url = snapshot.Url };
			foreach (IQueryAggregationSnapshot statement in snapshot.Statements)
			{
				var aggregation = QueryAggregation.CreateFrom(statement);
				// Each add fires the collection handler, which re-sorts only once a sort column is
				// defined.
				urlQuery.unfilteredStatements.Add(aggregation);
				urlQuery.unsortedStatements.Add(aggregation);
			}
			return urlQuery;
		}

		public void Sort(string columnName)
		{
			// The column is resolved through the registry built in the constructor. The sorted
			// result becomes a new working list, so the handler is subscribed again.
			CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
			CurrentSort.ColumnName = columnName;

			unfilteredStatements = new BindableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
			NotifyOfPropertyChange(() => CurrentSort);
			NotifyOfPropertyChange(() => Statements);
		}

		public void SortBySelectedColumn()
		{
			// Does nothing until a column has been chosen, so unsorted lists keep their insertion
			// order.
			if (!CurrentSort.IsUndefined)
			{
				unfilteredStatements = new BindableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
				unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
				NotifyOfPropertyChange(() => Statements);
			}
		}

		public void CancelSorting()
		{
			CurrentSort.IsUndefined = true;
			CurrentSort.ColumnName = "";
			// Insertion order is restored by copying unsortedStatements, which sorting never
			// reorders.
			unfilteredStatements = new BindableCollection<QueryAggregation>(unsortedStatements);
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
			NotifyOfPropertyChange(() => CurrentSort);
			NotifyOfPropertyChange(() => Statements);
		}

		public void Clear()
		{
			unfilteredStatements.Clear();
			unsortedStatements.Clear();
			// Nulling the selection lets the CurrentStatement getter pick the first statement
			// again once new data arrives.
			currentStatement = null;
			NotifyOfPropertyChange(() => Statements);
		}
	}
}
