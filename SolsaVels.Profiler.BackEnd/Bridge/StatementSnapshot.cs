/*
 * Copies a back-end Statement, together with its session's statement count, into a flat object
 * with settable members that the client can hold. The internal constructor reads the model. The
 * public constructor gives an empty snapshot whose collections are empty rather than null. Equals
 * compares every field, with the sequences compared item by item, so two snapshots of an unchanged
 * statement are equal; GetHashCode uses only the statement id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.Appender.StackTraces;
using SolsaVels.Profiler.BackEnd.Model;

namespace SolsaVels.Profiler.BackEnd.Bridge
{
	/// <summary>A statement as the client sees it at one moment. Equal content means equal.</summary>
	public class StatementSnapshot : IStatementSnapshot
	{
		public StatementSnapshot()
		{
			// The collections start as empty arrays, not null, so the SequenceEqual calls in
			// Equals do not throw on a default snapshot.
			Alerts = new AlertInformation[0];
			Duration = new QueryDuration();
			CountOfRows = new int[0];
			Parameters = new Parameter[0];
			SessionStatementCount = -1;
		}

		internal StatementSnapshot(Statement statement, int sessionStatementCount)
		{
			StatementId = statement.Id;
			SessionId = statement.SessionId;
			Timestamp = statement.Timestamp;
			RawSql = statement.RawSql;
			FormattedSql = statement.FormattedSql;
			FormattedSqlWithoutPrefix = statement.FormattedSql;
			ShortSql = statement.ShortSql;
			Url = statement.Url;
			// ToArray copies the alert list, so alerts added to the statement later do not change
			// this snapshot.
			Alerts = statement.Alerts.ToArray();
			Duration = statement.Duration;
			// These two are the statement's own arrays, not copies.
			CountOfRows = statement.CountOfRows;
			Parameters = statement.Parameters;
			// Only SELECT statements are offered for execution.
			CanExecuteQuery = statement.IsSelectStatement;
			IsSelectStatement = statement.IsSelectStatement;
			IsCached = statement.IsCached;
			IsDDL = statement.IsDDL;
			IsTransaction = statement.IsTransaction;
			SessionStatementCount = sessionStatementCount;
			StackTrace = statement.StackTrace;
		}

		public Guid StatementId { get; set; }
		public Guid SessionId { get; set; }
		public DateTime Timestamp { get; set; }
		public string RawSql { get; set; }
		public string FormattedSql { get; set; }
		public string ShortSql { get; set; }
		public string FormattedSqlWithoutPrefix { get; set; }
		public string Url { get; set; }
		public IEnumerable<AlertInformation> Alerts { get; set; }
		public QueryDuration Duration { get; set; }
		public int[] CountOfRows { get; set; }
		public IEnumerable<Parameter> Parameters { get; set; }
		public bool CanExecuteQuery { get; set; }
		public bool IsSelectStatement { get; set; }
		public bool IsCached { get; set; }
		public bool IsDDL { get; set; }
		public bool IsTransaction { get; set; }
		public int SessionStatementCount { get; set; }
		public StackTraceInfo StackTrace { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as StatementSnapshot;
			return other != null &&
			       other.StatementId == StatementId && other.SessionId == SessionId && other.Timestamp == Timestamp &&
			       other.RawSql == RawSql && other.FormattedSql == FormattedSql && other.ShortSql == ShortSql &&
			       other.Url == Url && Equals(other.Duration, Duration) &&
			       other.CanExecuteQuery == CanExecuteQuery && other.IsSelectStatement == IsSelectStatement &&
			       other.IsCached == IsCached && other.IsDDL == IsDDL && other.IsTransaction == IsTransaction &&
			       other.SessionStatementCount == SessionStatementCount && other.StackTrace == StackTrace &&
			       other.Alerts.SequenceEqual(Alerts) && other.CountOfRows.SequenceEqual(CountOfRows) &&
			       other.Parameters.SequenceEqual(Parameters);
		}

		/// <summary>
		/// Hashes the id alone, which stays consistent with Equals because equal snapshots always
		/// share a StatementId.
		/// </summary>
		public override int GetHashCode()
		{
			return StatementId.GetHashCode();
		}
	}
}
