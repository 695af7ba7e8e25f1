/*
 * Keeps one MethodQuery per method full name and merges incoming method snapshots into that list,
 * updating an entry already held instead of adding a second one. A selection cursor over the list
 * (CurrentMethod) is moved by the navigation methods and kept in step with each item's IsSelected
 * flag. Clear empties the list and drops the cursor together. The same list can be written out as
 * an XML element tree or as a JSON array; both exports number each distinct query aggregation, so
 * one that appears under several methods carries a single id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd.Reports;
using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace SolsaVels.Profiler.Client.Model.Reports
{
	[Serializable]
    public class QueriesByMethod : Report<IEnumerable<IMethodQueriesSnapshot>>, INavigateItems
	{
		/// <summary>
		/// Left out of serialization, so a deserialized report starts with no selection and the
		/// CurrentMethod getter picks the first item again.
		/// </summary>
		[NonSerialized]
		private MethodQuery currentMethod;

        public QueriesByMethod(Func<IEnumerable<IMethodQueriesSnapshot>> getSnapshot, IFilterServiceModel filterService, ITrackingService trackingService)
            : base(trackingService, getSnapshot, filterService)
        {
        	DisplayName = "Queries By Method";
            StatementsByMethod = new BindableCollection<MethodQuery>();
        }

		/// <summary>
		/// The result goes through the CurrentMethod setter, so a null from the navigation helper
		/// leaves the selection unchanged.
		/// </summary>
		public void NextItem()
		{
			CurrentMethod = NavigationManager.GetNext(StatementsByMethod, CurrentMethod);
		}

		public void PreviousItem()
		{
			CurrentMethod = NavigationManager.GetPrevious(StatementsByMethod, CurrentMethod);
		}

        BindableCollection<MethodQuery> statementsByMethod;
        public BindableCollection<MethodQuery> StatementsByMethod
        {
            get { return statementsByMethod; }
            private set { statementsByMethod = value; }
        }

        /// <summary>
        /// Reading this when nothing is selected selects the first item and marks it IsSelected
        /// without raising a change notification. On an empty list it stays null, and the next read
        /// tries again.
        /// </summary>
        public MethodQuery CurrentMethod
        {
			get
			{
			    if (currentMethod != null) return currentMethod;
			    currentMethod = StatementsByMethod.FirstOrDefault();
			    if (currentMethod != null) 
                    currentMethod.IsSelected = true;
			    return currentMethod;
			}
			set
			{
				// Null is ignored, so the selection can't be cleared through this setter; Clear
				// resets the field directly instead.
				if (value == null) return;
				if (currentMethod == value) return;
                // The previous item is unmarked before the new one is marked, so moving the
                // selection never leaves the old item flagged.
                if (currentMethod != null) 
                    currentMethod.IsSelected = false;
				currentMethod = value;
                if (currentMethod != null) 
                    currentMethod.IsSelected = true;
				NotifyOfPropertyChange("CurrentMethod");
			}
        }

        public override bool FilteringSupported { get { return true; } }
        /// <summary>
        /// Merges snapshots by FullName: a known method is updated in place and an unknown one is
        /// appended, while methods missing from this batch keep their entries. If one batch holds
        /// the same name twice, the first adds the entry and the second updates it, because the
        /// lookup sees the item just added.
        /// </summary>
        protected override void Update(IEnumerable<IMethodQueriesSnapshot> snapshots)
        {
            foreach (IMethodQueriesSnapshot snapshot in snapshots)
            {
                var methodQueries = StatementsByMethod.Where(x => x.FullName == snapshot.FullName).FirstOrDefault();
                if (methodQueries == null)
                    StatementsByMethod.Add(MethodQuery.CreateFrom(snapshot, filterService, trackingService));
                else
                    methodQueries.UpdateFrom(snapshot);
            }
        }

        /// <summary>
        /// Each item is cleared before the list is emptied. Both notifications follow, so bindings
        /// see the empty list and the null selection.
        /// </summary>
        public override void Clear()
        {
            foreach (var methodQuery in StatementsByMethod)
            {
                methodQuery.Clear();
            }
            StatementsByMethod.Clear();
            currentMethod = null;
            NotifyOfPropertyChange("StatementsByMethod");
            NotifyOfPropertyChange("CurrentMethod");
        }

        public override XElement ExportReport()
        {
            int queryCount = 0;
            var indexes = new Dictionary<QueryAggregation, int>();
            // getId hands out ids in the order aggregations are first met, keyed by
            // QueryAggregation. For example, method A with queries q1 and q2 and method B with q1
            // give q1 id 0, q2 id 1, and B's q1 id 0 again. The counter and dictionary are local,
            // so numbering restarts at 0 on every export.
            Func<QueryAggregation, int> getId = queryAgg =>
            {
            	int result;
                if(indexes.TryGetValue(queryAgg, out result))
                    return result;
                return indexes[queryAgg] = queryCount++;
            };
            // The XElement constructor enumerates these query expressions at once, so getId runs
            // here in list order and the ids follow document order.
            return new XElement(Namespace + "queries-by-method",
                                from x in StatementsByMethod
                                select new XElement(Namespace + "method",
                                                    new XAttribute("full-name", x.FullName),
                                                    new XAttribute("statement-count", x.Statements.Count),
                                                    from q in x.Statements
                                                    select new XElement(Namespace + "query",
                                                                        new XAttribute("query-id", getId(q)),
                                                                        q.Duration.ToXml(),
                                                                        q.AverageDuration.ToXml("average-duration"),
                                                                        new XElement(Namespace + "count", q.Count),
                                                                        new XAttribute("is-cached", q.IsCached),
                                                                        new XAttribute("is-ddl", q.IsDDL),
                                                                        new XElement(Namespace + "short-sql", q.ShortSql),
                                                                        new XElement(Namespace + "formatted-sql", q.FormattedSql)
                                                                    )
                                                    )
                                );
        }

        public override string JsonReportName
        {
            get { return "queriesByMethod"; }
        }

        [CLSCompliant(false)]
        protected override JContainer ExportReportToJson()
        {
            // Numbered the same way as ExportReport, starting again at 0 for this call.
            int queryCount = 0;
            var indexes = new Dictionary<QueryAggregation, int>();
            Func<QueryAggregation, int> getId = queryAgg =>
            {
            	int result;
                if(indexes.TryGetValue(queryAgg, out result))
                    return result;
                return indexes[queryAgg] = queryCount++;
            };
            // Unlike the XML export, each query object carries averageDuration but no total
            // duration.
            return new JArray(from x in StatementsByMethod
                              select new JObject(new JProperty("fullName", x.FullName),
										 new JProperty("statementCount", x.Statements.Count),
                                         new JProperty("queries", new JArray(from q in x.Statements
                                                                             select new JObject(new JProperty("queryId", getId(q)),
                                                                                                new JProperty("averageDuration", q.AverageDuration),
                                                                                                new JProperty("count", q.Count),
                                                                                                new JProperty("isCached", q.IsCached),
                                                                                                new JProperty("isDdl", q.IsDDL),
                                                                                                new JProperty("shortSql", q.ShortSql),
                                                                                                new JProperty("formattedSql", q.FormattedSql))))));
        }
	}
}
