using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.Appender.StackTraces;

namespace SolsaVels.Profiler.BackEnd.Model
{
	/// <summary>One statement a session ran, with the alerts the statement processors raised on it.</summary>
	public class Statement
	{
		private const int ShortSqlLength = 300;

		public Statement(Guid sessionId, MessageWrapper message, DateTime timestamp, string url)
		{
			Id = Guid.NewGuid();
			SessionId = sessionId;
			Timestamp = timestamp;
			RawSql = message.Sql ?? "";
			Parameters = message.Parameters.ToArray();
			Duration = new QueryDuration { InDatabase = message.DurationInDatabase, InNHibernate = message.DurationTotal };
			CountOfRows = message.CountOfRows.ToArray();
			IsCached = message.IsCached;
			IsDDL = message.IsDDL;
			IsTransaction = message.IsTransaction;
			IsSelectStatement = message.IsSelect;
			IsolationLevel = message.IsolationLevel;
			Url = url;
			StackTrace = message.StackTrace;
			Alerts = new List<AlertInformation>();
			FormattedSql = FormatSql(RawSql, Parameters);
			ShortSql = Regex.Replace(FormattedSql, @"\s+", " ").Trim();
			if (ShortSql.Length > ShortSqlLength)
				ShortSql = ShortSql.Substring(0, ShortSqlLength) + "...";
		}

		public Guid Id { get; private set; }
		public Guid SessionId { get; private set; }
		public DateTime Timestamp { get; private set; }
		/// <summary>The SQL as the application sent it, parameters unresolved; statements are aggregated by it.</summary>
		public string RawSql { get; private set; }
		/// <summary>The SQL with the parameter values in place of the parameters, ready to run.</summary>
		public string FormattedSql { get; private set; }
		public string ShortSql { get; private set; }
		public Parameter[] Parameters { get; private set; }
		public QueryDuration Duration { get; private set; }
		public int[] CountOfRows { get; private set; }
		public bool IsCached { get; private set; }
		public bool IsDDL { get; private set; }
		public bool IsTransaction { get; private set; }
		public bool IsSelectStatement { get; private set; }
		public string IsolationLevel { get; private set; }
		public string Url { get; private set; }
		public StackTraceInfo StackTrace { get; private set; }
		public List<AlertInformation> Alerts { get; private set; }

		/// <summary>The Method of each stack frame, as IgnoredAlertInfo.StackTraceFrames holds them.</summary>
		public string[] StackTraceMethods
		{
			get
			{
				if (StackTrace == null || StackTrace.Frames == null)
					return new string[0];
				return StackTrace.Frames.Select(x => x.Method).ToArray();
			}
		}

		private static string FormatSql(string sql, IEnumerable<Parameter> parameters)
		{
			// Longest names first, and never inside a longer name, so @p1 does not touch @p10.
			foreach (var parameter in parameters.Where(x => x != null && string.IsNullOrEmpty(x.Name) == false)
				.OrderByDescending(x => x.Name.Length))
			{
				var value = parameter.Value ?? "NULL";
				sql = Regex.Replace(sql, Regex.Escape(parameter.Name) + @"(?!\w)", _ => value);
			}
			return sql;
		}
	}
}
