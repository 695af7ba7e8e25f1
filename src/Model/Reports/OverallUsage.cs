/*
 * Presents an overall-usage report. The base Report class supplies snapshots through Update, which
 * copies each snapshot field into a property, keeps the snapshot's alert order in unsortedAlerts,
 * reapplies any active sort and notifies the view. Sorting runs the Sorter with the CurrentSort
 * specification, whose column resolver is looked up by name in the registered column resolvers.
 * CancelSorting restores snapshot order. ExportReport and ExportReportToJson serialize the current
 * properties, with alerts in their currently displayed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model.Sorting;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Model.Reports
{
	[Serializable]
	public class OverallUsage : Report<IOverallUsageSnapshot>
	{
		private readonly Sorter<IAggregatedAlertSnapshot> sorter;
		/// <summary>
		/// Turns a column name from the view into a key-value pair that the sorter compares. The
		/// constructor registers "Count" and "Alerts".
		/// </summary>
		private readonly ColumnResolversRegistry<IAggregatedAlertSnapshot> columnResolvers;
		/// <summary>
		/// Alerts in snapshot order, kept so that CancelSorting can undo a sort. Update resets it
		/// with every snapshot.
		/// </summary>
		private IEnumerable<IAggregatedAlertSnapshot> unsortedAlerts;

		public OverallUsage(Func<IOverallUsageSnapshot> getSnapshot, ITrackingService trackingService)
			: base(trackingService, getSnapshot, null)
		{
			DisplayName = "Overall Usage";
			// These empty defaults let export and sorting run before the first snapshot arrives.
			AggregatedAlerts = new IAggregatedAlertSnapshot[0];
			unsortedAlerts = new IAggregatedAlertSnapshot[0];
			AggregatedEntities = new Dictionary<string, TotalAndAverage>();

			sorter = new Sorter<IAggregatedAlertSnapshot>();
			columnResolvers = new ColumnResolversRegistry<IAggregatedAlertSnapshot>();
			// "Count" sorts by occurrence count, and "Alerts" sorts by alert title rather than by
			// the alert object.
			columnResolvers.Register("Count", x => new KeyValuePair<string, object>("Count", x.Count));
			columnResolvers.Register("Alerts", x => new KeyValuePair<string, object>("Alerts", x.Alert.Title));
			// Created once and then changed in place by Sort and CancelSorting, so anything bound
			// to CurrentSort keeps the same instance.
			CurrentSort = new SortSpecification<IAggregatedAlertSnapshot>(trackingService) {Direction = ListSortDirection.Descending};
		}

		public SortSpecification<IAggregatedAlertSnapshot> CurrentSort { get; set; }
		public IDictionary<string, TotalAndAverage> AggregatedEntities { get; set; }
		public IEnumerable<IAggregatedAlertSnapshot> AggregatedAlerts { get; set; }
		public double AverageEntitiesLoadedPerSession { get; set; }
		public int NumberOfEntitiesTypes { get; set; }
		public int NumberOfAlerts { get; set; }
		public double? AverageQueryRowCount { get; set; }
		public int NumberOfTransactionRollbacks { get; set; }
		public int NumberOfTransactionCommits { get; set; }
		public int NumberOfTransactions { get; set; }
		public double AverageStatementsPerSession { get; set; }
		public int CountOfSessions { get; set; }

		protected override void Update(IOverallUsageSnapshot snapshot)
		{
			// Null collections in the snapshot become empty ones, so the view and the exports
			// never see null. Both alert fields start out as the same snapshot sequence.
			unsortedAlerts = AggregatedAlerts = snapshot.AggregatedAlerts ?? new IAggregatedAlertSnapshot[0];
			AggregatedEntities = snapshot.AggregatedEntities ?? new Dictionary<string, TotalAndAverage>();
			AverageEntitiesLoadedPerSession = snapshot.AverageEntitiesLoadedPerSession;
			AverageQueryRowCount = snapshot.AverageQueryRowCount;
			AverageStatementsPerSession = snapshot.AverageStatementsPerSession;
			CountOfSessions = snapshot.CountOfSessions;
			NumberOfAlerts = snapshot.NumberOfAlerts;
			NumberOfEntitiesTypes = snapshot.NumberOfEntitiesTypes;
			NumberOfTransactionCommits = snapshot.NumberOfTransactionCommits;
			NumberOfTransactionRollbacks = snapshot.NumberOfTransactionRollbacks;
			NumberOfTransactions = snapshot.NumberOfTransactions;
			// Reapplies the active sort, so a refresh keeps the user's chosen order. The empty
			// property name that follows tells bindings that every property changed.
			SortBySelectedColumn();
			NotifyOfPropertyChange("");
		}

		/// <summary>
		/// Leaves every figure in place; the figures change only on the next Update.
		/// </summary>
		public override void Clear()
		{
		}

		/// <summary>
		/// Alert titles are written untranslated here, unlike in the JSON export, and alerts appear
		/// in the current sort order.
		/// </summary>
		public override XElement ExportReport()
		{
			XElement export = new XElement(Namespace + "overall-usage",
										   new XElement(Namespace + "aggregated-alerts",
														AggregatedAlerts.Select(x =>
																				new XElement(Namespace + "alert",
																							 new XAttribute("title", x.Alert.Title),
																							 new XAttribute("help-topic", x.Alert.HelpTopic),
																							 new XAttribute("severity", x.Alert.Severity),
																							 new XAttribute("count", x.Count)
																				))
										   ),
										   new XElement(Namespace + "aggregated-entities",
														AggregatedEntities.Select(x =>
																				  new XElement(Namespace + "entity",
																							   new XAttribute("name", x.Key),
																							   new XAttribute("total", x.Value.Total),
																							   new XAttribute("average-per-session", x.Value.Average)
																				  ))
										   ),
										   new XElement(Namespace + "average-entities-loaded-per-session", AverageEntitiesLoadedPerSession),
										   new XElement(Namespace + "average-statements-per-session", AverageStatementsPerSession),
										   new XElement(Namespace + "count-of-sessions", CountOfSessions),
										   new XElement(Namespace + "number-of-alerts", NumberOfAlerts),
										   new XElement(Namespace + "number-of-entities-types", NumberOfEntitiesTypes),
										   new XElement(Namespace + "number-of-transaction-commits", NumberOfTransactionCommits),
										   new XElement(Namespace + "number-of-transaction-rollbacks", NumberOfTransactionRollbacks),
										   new XElement(Namespace + "number-of-transactions", NumberOfTransactions)
				);
			// The average row count is optional. A null value omits the element entirely; a
			// present value is appended after all the other elements.
			if (AverageQueryRowCount != null) export.Add(new XElement(Namespace + "average-query-row-count", AverageQueryRowCount));
			return export;
		}

		public override string JsonReportName
		{
			get { return "overallUsage"; }
		}

		[ CLSCompliant(false) ]
		protected override Newtonsoft.Json.Linq.JContainer ExportReportToJson()
		{
			// Titles pass through Profile.Current.Translate. Averages are rounded to two places,
			// so 3.14159 becomes 3.14, but averageEntitiesLoadedPerSession is written unrounded. A
			// null averageQueryRowCount is written as 0 instead of being omitted.
			return new Newtonsoft.Json.Linq.JObject(
				new Newtonsoft.Json.Linq.JProperty("aggregatedAlerts",
				                                   new Newtonsoft.Json.Linq.JArray(AggregatedAlerts.Select(x =>
				                                                                                           new Newtonsoft.Json.Linq.JObject(
				                                                                                           	new Newtonsoft.Json.Linq.JProperty("alert",
				                                                                                           	                                   Profile.Current.Translate(x.Alert.Title)),
				                                                                                           	new Newtonsoft.Json.Linq.JProperty("helpTopic",
				                                                                                           	                                   x.Alert.HelpTopic),
				                                                                                           	new Newtonsoft.Json.Linq.JProperty("count",
				                                                                                           	                                   x.Count))
				                                   ))),
				new Newtonsoft.Json.Linq.JProperty("aggregatedEntities",
				                                   new Newtonsoft.Json.Linq.JArray(AggregatedEntities.Select(x =>
				                                                                                             new Newtonsoft.Json.Linq.JObject(
				                                                                                             	new Newtonsoft.Json.Linq.JProperty("name",
				                                                                                             	                                   x.Key),
				                                                                                             	new Newtonsoft.Json.Linq.JProperty("total",
				                                                                                             	                                   x.Value.Total),
				                                                                                             	new Newtonsoft.Json.Linq.JProperty(
				                                                                                             		"averagePerSession",
				                                                                                             		Math.Round(x.Value.Average, 2)))
				                                   ))),
				new Newtonsoft.Json.Linq.JProperty("averageEntitiesLoadedPerSession", AverageEntitiesLoadedPerSession),
				new Newtonsoft.Json.Linq.JProperty("averageQueryRowCount", Math.Round(AverageQueryRowCount ?? 0, 2)),
				new Newtonsoft.Json.Linq.JProperty("averageStatementsPerSession", Math.Round(AverageStatementsPerSession, 2)),
				new Newtonsoft.Json.Linq.JProperty("countOfSessions", CountOfSessions),
				new Newtonsoft.Json.Linq.JProperty("numberOfAlerts", NumberOfAlerts),
				new Newtonsoft.Json.Linq.JProperty("numberOfEntitiesTypes", NumberOfEntitiesTypes),
				new Newtonsoft.Json.Linq.JProperty("numberOfTransactionCommits", NumberOfTransactionCommits),
				new Newtonsoft.Json.Linq.JProperty("numberOfTransactionRollbacks", NumberOfTransactionRollbacks),
				new Newtonsoft.Json.Linq.JProperty("numberOfTransactions", NumberOfTransactions));
		}

		/// <summary>
		/// The resolver and column are set before sorting so that the Sorter uses the new column.
		/// The currently displayed list is copied with ToList and then sorted, and unsortedAlerts
		/// is left untouched.
		/// </summary>
		public void Sort(string columnName)
		{
			CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
			CurrentSort.ColumnName = columnName;

			AggregatedAlerts = sorter.Sort(AggregatedAlerts.ToList(), CurrentSort);
			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("AggregatedAlerts");

		}

		/// <summary>
		/// Does nothing while no sort is defined, so snapshot order is kept until a column is
		/// chosen.
		/// </summary>
		public void SortBySelectedColumn()
		{
			if (CurrentSort.IsUndefined == false)
			{
				AggregatedAlerts = sorter.Sort(AggregatedAlerts.ToList(), CurrentSort);
				NotifyOfPropertyChange("AggregatedAlerts");
			}
		}

		/// <summary>
		/// Restores the snapshot order saved by Update and marks the sort undefined, so later calls
		/// to Update stop re-sorting.
		/// </summary>
		public override void CancelSorting()
		{
			AggregatedAlerts = unsortedAlerts;
			CurrentSort.IsUndefined = true;
			CurrentSort.ColumnName = "";
			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("AggregatedAlerts");
		}
	}
}
