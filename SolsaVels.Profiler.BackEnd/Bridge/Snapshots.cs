using System;
using System.Collections.Generic;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.Appender.StackTraces;

namespace SolsaVels.Profiler.BackEnd.Bridge
{
	/// <summary>What a statement model in the client filters on; client classes implement it.</summary>
	public interface IFilterableStatementSnapshot
	{
		string RawSql { get; }
		QueryDuration Duration { get; }
		bool IsCached { get; }
		bool IsDDL { get; }
		bool IsTransaction { get; }
		int SessionStatementCount { get; }
	}

	/// <summary>What a session model in the client filters on; client classes implement it.</summary>
	public interface IFilterableSessionSnapshot
	{
		string Url { get; }
		int StatementCount { get; }
	}

	public interface IStatementSnapshot
	{
		Guid StatementId { get; }
		Guid SessionId { get; }
		DateTime Timestamp { get; }
		string RawSql { get; }
		string FormattedSql { get; }
		string ShortSql { get; }
		/// <summary>The SQL to run against the database.</summary>
		string FormattedSqlWithoutPrefix { get; }
		string Url { get; }
		IEnumerable<AlertInformation> Alerts { get; }
		QueryDuration Duration { get; }
		/// <summary>One entry per result set.</summary>
		int[] CountOfRows { get; }
		IEnumerable<Parameter> Parameters { get; }
		bool CanExecuteQuery { get; }
		bool IsSelectStatement { get; }
		bool IsCached { get; }
		bool IsDDL { get; }
		bool IsTransaction { get; }
		/// <summary>Statements in the owning session, or -1 when it does not apply.</summary>
		int SessionStatementCount { get; }
		StackTraceInfo StackTrace { get; }
	}

	public interface ISessionIdentity
	{
		Guid SessionId { get; }
		string Name { get; }
		string Url { get; }
		/// <summary>When the session opened.</summary>
		DateTime Timestamp { get; }
	}

	public interface ISessionStatistics
	{
		Guid SessionId { get; }
		string Name { get; }
		int NumberOfStatements { get; }
		int NumberOfCachedStatements { get; }
		int NumberOfTransactionsStatements { get; }
		/// <summary>Some alert has Severity.Error.</summary>
		bool HasWarnings { get; }
		/// <summary>Some alert has Severity.Warning.</summary>
		bool HasSuggestions { get; }
	}

	public interface ISessionSummary
	{
		Guid SessionId { get; }
		string Name { get; }
		TimeSpan? Duration { get; }
		/// <summary>Transaction entries are not counted.</summary>
		int StatementCount { get; }
		ISessionStatistics Statistics { get; }
	}

	public interface IProfiledApplicationIdentity
	{
		/// <summary>One running instance.</summary>
		Guid Id { get; }
		/// <summary>The application's name; instances are grouped by it.</summary>
		string Name { get; }
	}

	public interface IEntitySnapshot
	{
		string Name { get; }
		IEnumerable<string> Identifiers { get; }
	}

	public interface ISessionUsageSnapshot
	{
		TimeSpan Duration { get; }
		int EntitiesLoaded { get; }
		/// <summary>Alert to the number of its occurrences in the session.</summary>
		IDictionary<AlertInformation, int> AggregatedAlerts { get; }
	}
}
