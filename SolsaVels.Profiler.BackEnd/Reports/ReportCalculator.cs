/*
 * Turns captured statements into report snapshots by SQL text, by URL, by calling method and by
 * isolation level, plus an overall summary over sessions. AggregateQueries is the shared step: the
 * URL, method and isolation-level reports first group the statements and then aggregate each group
 * by SQL text. Every result is materialized with ToList, so a snapshot reflects the statements at
 * call time and is not re-evaluated later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.Appender.StackTraces;
using SolsaVels.Profiler.BackEnd.Model;

namespace SolsaVels.Profiler.BackEnd.Reports
{
	/// <summary>Computes the report snapshots from the statements received so far.</summary>
	public static class ReportCalculator
	{
		/// <summary>
		/// Statements with the same RawSql form one entry. Text, DDL and transaction flags come
		/// from the group's first statement, while IsCached needs every statement to be cached.
		/// </summary>
		public static IEnumerable<IQueryAggregationSnapshot> AggregateQueries(IEnumerable<Statement> statements)
		{
			return statements.GroupBy(x => x.RawSql)
				.Select(g => (IQueryAggregationSnapshot)new QueryAggregationSnapshot
				{
					// Average over double? skips nulls: durations 10, null and 20 give 15, and a
					// group with no durations gives null.
					RawSql = g.Key,
					FormattedSql = g.First().FormattedSql,
					ShortSql = g.First().ShortSql,
					Count = g.Count(),
					AverageDuration = g.Average(x => (double?)x.Duration.Value),
					IsCached = g.All(x => x.IsCached),
					IsDDL = g.First().IsDDL,
					IsTransaction = g.First().IsTransaction,
					RelatedSessions = g.Select(x => new RelatedSessionSpecification(x.SessionId, x.Id)).ToList(),
				})
				.ToList();
		}

		public static IEnumerable<IUrlQueriesSnapshot> ByUrl(IEnumerable<Statement> statements)
		{
			// Statements with a null or empty Url are left out; each remaining URL's statements
			// are aggregated by SQL text.
			return statements.Where(x => string.IsNullOrEmpty(x.Url) == false)
				.GroupBy(x => x.Url)
				.Select(g => (IUrlQueriesSnapshot)new UrlQueriesSnapshot { Url = g.Key, Statements = AggregateQueries(g) })
				.ToList();
		}

		/// <summary>Groups by the user's calling method: the first frame outside the infrastructure namespaces.</summary>
		public static IEnumerable<IMethodQueriesSnapshot> ByMethod(IEnumerable<Statement> statements, IEnumerable<string> infrastructureNamespaces)
		{
			// Materialized once, so the namespace list isn't re-enumerated for every statement's
			// frame search.
			var namespaces = infrastructureNamespaces.ToArray();
			// Statements whose stack trace yields no calling frame are dropped; the rest are
			// grouped under type and method joined by a dot, so type T and method M give the key
			// T.M.
			return statements.Select(x => new { Statement = x, Frame = FindCallingFrame(x.StackTrace, namespaces) })
				.Where(x => x.Frame != null)
				.GroupBy(x => x.Frame.Type + "." + x.Frame.Method)
				.Select(g => (IMethodQueriesSnapshot)new MethodQueriesSnapshot
				{
					FullName = g.Key,
					Name = g.First().Frame.Method,
					TypeName = g.First().Frame.Type,
					Statements = AggregateQueries(g.Select(x => x.Statement)),
				})
				.ToList();
		}

		public static IEnumerable<IIsolationLevelQueriesSnapshot> ByIsolationLevel(IEnumerable<Statement> statements)
		{
			// Statements with no isolation level are left out; SessionId is taken from the first
			// statement of each group only, even when the group spans several sessions.
			return statements.Where(x => string.IsNullOrEmpty(x.IsolationLevel) == false)
				.GroupBy(x => x.IsolationLevel)
				.Select(g => (IIsolationLevelQueriesSnapshot)new IsolationLevelQueriesSnapshot
				{
					IsolationLevel = g.Key,
					SessionId = g.First().SessionId.ToString(),
					Statements = AggregateQueries(g),
				})
				.ToList();
		}

		/// <summary>Transaction entries are statements flagged IsTransaction whose SQL begins with BEGIN, COMMIT or ROLLBACK.</summary>
		public static IOverallUsageSnapshot OverallUsage(ICollection<Session> sessions)
		{
			var statements = sessions.SelectMany(x => x.Statements).ToList();
			// Leading whitespace is trimmed so the prefix checks below still match, and case is
			// ignored there: "  commit" counts as a commit.
			var transactions = statements.Where(x => x.IsTransaction).Select(x => x.RawSql.TrimStart()).ToList();
			// Only statements that report at least one row count enter the row-count average.
			var withRows = statements.Where(x => x.CountOfRows.Length > 0).ToList();
			var count = sessions.Count;
			// Entity counts are summed per entity name across sessions: 3 of a type in one session
			// and 2 in another give a total of 5, and with 2 sessions an average of 2.5. With no
			// sessions this dictionary is empty, so the per-entity division by count never runs on
			// zero.
			var entities = sessions.SelectMany(x => x.Entities)
				.GroupBy(x => x.Key)
				.ToDictionary(g => g.Key, g => g.Sum(x => x.Value.Count));
			// Each alert group lists one related entry per occurrence, so a statement raising the
			// same alert twice appears twice. AverageQueryRowCount sums each statement's row
			// counts before averaging: [2, 3] and [5] give 5. AverageStatementsPerSession leaves
			// transaction statements out.
			return new OverallUsageSnapshot
			{
				AggregatedAlerts = statements.SelectMany(x => x.Alerts, (statement, alert) => new { statement, alert })
					.GroupBy(x => x.alert)
					.Select(g => (IAggregatedAlertSnapshot)new AggregatedAlertSnapshot
					{
						Alert = g.Key,
						Count = g.Count(),
						RelatedSessions = g.Select(x => new RelatedSessionSpecification(x.statement.SessionId, x.statement.Id)).ToList(),
					})
					.ToList(),
				AggregatedEntities = entities.ToDictionary(x => x.Key, x => new TotalAndAverage { Total = x.Value, Average = (double)x.Value / count }),
				AverageEntitiesLoadedPerSession = count == 0 ? 0 : (double)entities.Values.Sum() / count,
				AverageQueryRowCount = withRows.Count == 0 ? (double?)null : withRows.Average(x => (double)x.CountOfRows.Sum()),
				AverageStatementsPerSession = count == 0 ? 0 : (double)statements.Count(x => x.IsTransaction == false) / count,
				CountOfSessions = count,
				NumberOfAlerts = statements.Sum(x => x.Alerts.Count),
				NumberOfEntitiesTypes = entities.Count,
				NumberOfTransactions = transactions.Count(x => x.StartsWith("BEGIN", StringComparison.OrdinalIgnoreCase)),
				NumberOfTransactionCommits = transactions.Count(x => x.StartsWith("COMMIT", StringComparison.OrdinalIgnoreCase)),
				NumberOfTransactionRollbacks = transactions.Count(x => x.StartsWith("ROLLBACK", StringComparison.OrdinalIgnoreCase)),
			};
		}

		/// <summary>
		/// Returns the first frame whose namespace is neither an infrastructure namespace nor
		/// nested under one. Returns null when the trace or its frames are missing, or when every
		/// frame is infrastructure.
		/// </summary>
		public static StackTraceFrame FindCallingFrame(StackTraceInfo stackTrace, string[] infrastructureNamespaces)
		{
			if (stackTrace == null || stackTrace.Frames == null)
				return null;
			return stackTrace.Frames.FirstOrDefault(frame =>
			{
				var ns = frame.Namespace ?? "";
				// The added dot keeps infrastructure namespace X matching X.Impl but not XY; a
				// frame with no namespace is compared as an empty string.
				return infrastructureNamespaces.Any(x => ns == x || ns.StartsWith(x + ".", StringComparison.Ordinal)) == false;
			});
		}
	}
}
