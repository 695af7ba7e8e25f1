/*
 * Data shapes that the report calculator fills: per-SQL aggregates, their URL, method and
 * isolation-level groupings, and the overall alert and usage summary. The interfaces are
 * read-only. The classes behind them have public setters and are filled by object initializers,
 * and RelatedSessionSpecification points back to the session and statement each aggregate came
 * from.
 */
using System;
using System.Collections.Generic;

namespace SolsaVels.Profiler.BackEnd.Reports
{
	/// <summary>One statement, in one session, that belongs to an aggregate.</summary>
	public class RelatedSessionSpecification
	{
		public RelatedSessionSpecification(Guid sessionId, Guid statementId)
		{
			SessionId = sessionId;
			StatementId = statementId;
		}

		public Guid SessionId { get; private set; }
		public Guid StatementId { get; private set; }
	}

	/// <summary>All the statements with one SQL text.</summary>
	public interface IQueryAggregationSnapshot
	{
		string RawSql { get; }
		string FormattedSql { get; }
		string ShortSql { get; }
		int Count { get; }
		/// <summary>
		/// Null when no statement in the aggregate has a duration.
		/// </summary>
		double? AverageDuration { get; }
		/// <summary>
		/// True only when every statement in the aggregate is cached.
		/// </summary>
		bool IsCached { get; }
		/// <summary>
		/// IsDDL and IsTransaction are taken from the aggregate's first statement.
		/// </summary>
		bool IsDDL { get; }
		bool IsTransaction { get; }
		/// <summary>
		/// Holds one entry per statement, so its length equals Count.
		/// </summary>
		IList<RelatedSessionSpecification> RelatedSessions { get; }
	}

	public interface IUrlQueriesSnapshot
	{
		string Url { get; }
		IEnumerable<IQueryAggregationSnapshot> Statements { get; }
	}

	public interface IMethodQueriesSnapshot
	{
		string Name { get; }
		/// <summary>
		/// TypeName and Name joined by a dot; this is also the grouping key.
		/// </summary>
		string FullName { get; }
		string TypeName { get; }
		IEnumerable<IQueryAggregationSnapshot> Statements { get; }
	}

	public interface IIsolationLevelQueriesSnapshot
	{
		string IsolationLevel { get; }
		/// <summary>
		/// The first grouped statement's session id as text, even when the group holds statements
		/// from several sessions.
		/// </summary>
		string SessionId { get; }
		IEnumerable<IQueryAggregationSnapshot> Statements { get; }
	}

	public class QueryAggregationSnapshot : IQueryAggregationSnapshot
	{
		public string RawSql { get; set; }
		public string FormattedSql { get; set; }
		public string ShortSql { get; set; }
		public int Count { get; set; }
		public double? AverageDuration { get; set; }
		public bool IsCached { get; set; }
		public bool IsDDL { get; set; }
		public bool IsTransaction { get; set; }
		public IList<RelatedSessionSpecification> RelatedSessions { get; set; }
	}

	public class UrlQueriesSnapshot : IUrlQueriesSnapshot
	{
		public string Url { get; set; }
		public IEnumerable<IQueryAggregationSnapshot> Statements { get; set; }
	}

	public class MethodQueriesSnapshot : IMethodQueriesSnapshot
	{
		public string Name { get; set; }
		public string FullName { get; set; }
		public string TypeName { get; set; }
		public IEnumerable<IQueryAggregationSnapshot> Statements { get; set; }
	}

	public class IsolationLevelQueriesSnapshot : IIsolationLevelQueriesSnapshot
	{
		public string IsolationLevel { get; set; }
		public string SessionId { get; set; }
		public IEnumerable<IQueryAggregationSnapshot> Statements { get; set; }
	}

	/// <summary>One alert over all sessions, with the statements that raised it.</summary>
	public class AggregatedAlertSnapshot : IAggregatedAlertSnapshot
	{
		public AlertInformation Alert { get; set; }
		public int Count { get; set; }
		/// <summary>
		/// Holds one entry per occurrence of the alert.
		/// </summary>
		public IList<RelatedSessionSpecification> RelatedSessions { get; set; }
	}

	public class OverallUsageSnapshot : IOverallUsageSnapshot
	{
		public IEnumerable<IAggregatedAlertSnapshot> AggregatedAlerts { get; set; }
		public IDictionary<string, TotalAndAverage> AggregatedEntities { get; set; }
		/// <summary>
		/// The summed entity count divided by the session count; 0 when there are no sessions.
		/// </summary>
		public double AverageEntitiesLoadedPerSession { get; set; }
		/// <summary>
		/// Null when no statement reported any row counts.
		/// </summary>
		public double? AverageQueryRowCount { get; set; }
		/// <summary>
		/// Counts non-transaction statements only; 0 when there are no sessions.
		/// </summary>
		public double AverageStatementsPerSession { get; set; }
		public int CountOfSessions { get; set; }
		public int NumberOfAlerts { get; set; }
		public int NumberOfEntitiesTypes { get; set; }
		public int NumberOfTransactionCommits { get; set; }
		public int NumberOfTransactionRollbacks { get; set; }
		public int NumberOfTransactions { get; set; }
	}
}
