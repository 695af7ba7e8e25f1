/*
 * Keeps one query group per isolation level in a bindable list, refreshed from snapshots, and
 * exports it as XML or JSON. The base report passes snapshots to Update, which merges them into
 * the list by isolation level. The current group is tracked apart from the list and moved with
 * NavigationManager's GetNext and GetPrevious, which leave it unchanged at either end. Clear
 * empties both the list and the selection.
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
	public class QueriesByIsolationLevel : Report<IEnumerable<IIsolationLevelQueriesSnapshot>>, INavigateItems
	{

		/// <summary>
		/// The selection is not serialized; after deserialization it is null and the getter picks
		/// the first group again.
		/// </summary>
		[NonSerialized]
		private IsolationLevelQuery currentIsolationLevel;

		public QueriesByIsolationLevel(Func<IEnumerable<IIsolationLevelQueriesSnapshot>> getSnapshot, IFilterServiceModel filterService, ITrackingService trackingService)
			: base(trackingService, getSnapshot, filterService)
		{
			DisplayName = "Queries by Isolation Level";
			StatementsByIsolationLevel = new BindableCollection<IsolationLevelQuery>();
		}

		public BindableCollection<IsolationLevelQuery> StatementsByIsolationLevel { get; private set; }

		public void  NextItem()
		{
			CurrentIsolationLevel = NavigationManager.GetNext(StatementsByIsolationLevel, CurrentIsolationLevel);
		}

		public void PreviousItem()
		{
			CurrentIsolationLevel = NavigationManager.GetPrevious(StatementsByIsolationLevel, CurrentIsolationLevel);
		}

		public IsolationLevelQuery CurrentIsolationLevel
		{
			get
			{
				// With nothing selected yet, the first group becomes the selection and is marked
				// selected; an empty list gives null.
				if(currentIsolationLevel == null)
				{
					currentIsolationLevel = StatementsByIsolationLevel.FirstOrDefault();
					if (currentIsolationLevel != null)
						currentIsolationLevel.IsSelected = true;
				}
				return currentIsolationLevel;
			}
			set
			{
				// Null and the already-current group are ignored, so navigation that stays on the
				// same item raises no change notification. The old group is unmarked before the
				// new one is marked, so only one group is flagged.
				if (value == null)
					return;
				if (currentIsolationLevel == value)
					return;
				if(currentIsolationLevel != null)
					currentIsolationLevel.IsSelected = false;
				
				currentIsolationLevel = value;
				if (currentIsolationLevel != null)
					currentIsolationLevel.IsSelected = true;

				NotifyOfPropertyChange("CurrentIsolationLevel");
			}
		}
		
		public override bool FilteringSupported
		{
			get { return true; }
		}

		protected override void Update(IEnumerable<IIsolationLevelQueriesSnapshot> snapshots)
		{
			foreach(var snapshot in snapshots)
			{
				// Groups are matched by IsolationLevel. An unseen level appends a new group; a
				// known one is updated in place, so bound views keep the same object.
				var stmtsForIsolation = StatementsByIsolationLevel.Where(x => x.IsolationLevel == snapshot.IsolationLevel).FirstOrDefault();
				if(stmtsForIsolation == null)
				{
					StatementsByIsolationLevel.Add(IsolationLevelQuery.CreateFrom(snapshot, filterService, trackingService));
				}
				else
				{
				    stmtsForIsolation.UpdateFrom(snapshot);
				}
			}
		}

		public override void Clear()
		{
			// Each group is cleared before removal. The field is nulled directly because the
			// setter ignores null. Both properties are then announced so bindings refresh.
			foreach (var stmtsForIsolation in StatementsByIsolationLevel)
			{
				stmtsForIsolation.Clear();
			}
			StatementsByIsolationLevel.Clear();
			currentIsolationLevel = null;
			NotifyOfPropertyChange("StatementsByIsolationLevel");
			NotifyOfPropertyChange("CurrentIsolationLevel");
		}

		public override XElement ExportReport()
		{
			var queryCount = 0;
			var indexes = new Dictionary<QueryAggregation, int>();
			// getId gives each distinct aggregation a sequential id from 0 and returns the same id
			// when it is seen again. For example, queries A, B, A get 0, 1, 0. Ids run across all
			// isolation levels within one export.
			Func<QueryAggregation, int> getId = queryAgg =>
			{
				int index;
				if(indexes.TryGetValue(queryAgg, out index))
					return index;
				indexes[queryAgg] = index = queryCount++;
				return index;
			};
			return new XElement(Namespace + "queries-by-isolation-level",
				StatementsByIsolationLevel.Select(x => new XElement(Namespace + "isolation-level",
					new XAttribute("isolation-level", x.IsolationLevel),
					new XAttribute("statement-count", x.Statements.Count),
					x.Statements.Select(q => new XElement(Namespace + "query",
						new XAttribute("query-id", getId(q)),
                        q.Duration.ToXml(),
						q.AverageDuration.ToXml("average-duration"),
						new XElement(Namespace + "count", q.Count),
						new XAttribute("is-cached", q.IsCached),
						new XAttribute("is-ddl", q.IsDDL),
						new XElement(Namespace + "short-sql", q.ShortSql),
						new XElement(Namespace + "formatted-sql", q.FormattedSql))))));
		}

		[CLSCompliant(false)]
		protected override JContainer ExportReportToJson()
		{
			// Same id scheme with its own counter. Unlike the XML export, no duration is written
			// here, only the average.
			var queryCount = 0;
			var indexes = new Dictionary<QueryAggregation, int>();
			Func<QueryAggregation, int> getId = queryAgg =>
			{
				int index;
				if (indexes.TryGetValue(queryAgg, out index))
					return index;
				indexes[queryAgg] = index = queryCount++;
				return index;
			};
			return new JArray(StatementsByIsolationLevel.Select(x => new JObject(
				new JProperty("isolationLevel", x.IsolationLevel),
				new JProperty("statementCount", x.Statements.Count),
				new JProperty("queries", new JArray(x.Statements.Select(q => new JObject(
					new JProperty("queryId", getId(q)),
					new JProperty("averageDuration", q.AverageDuration),
					new JProperty("count", q.Count),
					new JProperty("isCached", q.IsCached),
					new JProperty("isDdl", q.IsDDL),
					new JProperty("shortSql", q.ShortSql),
					new JProperty("formattedSql", q.FormattedSql))))))));
		}

		/// <summary>
		/// Name under which this report's JSON is placed.
		/// </summary>
		public override string JsonReportName
		{
			get { return "queriesByIsolationLevel"; }
		}
	}
}
