/*
 * Read-only views over a back-end Session, each filled once in its constructor, so later changes
 * to the Session do not reach a view that is already built. SessionSummary builds a
 * SessionStatistics from the same session. SessionUsageSnapshot counts alerts across all
 * statements. EntitySnapshot and ProfiledApplicationIdentity take plain values instead of a
 * Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Model;

namespace SolsaVels.Profiler.BackEnd.ProfilingInformation
{
	public class SessionIdentity : ISessionIdentity
	{
		public SessionIdentity(Session session)
		{
			SessionId = session.Id;
			Name = session.Name;
			Url = session.Url;
			Timestamp = session.Timestamp;
		}

		public Guid SessionId { get; private set; }
		public string Name { get; private set; }
		public string Url { get; private set; }
		public DateTime Timestamp { get; private set; }
	}

	public class SessionStatistics : ISessionStatistics
	{
		public SessionStatistics(Session session)
		{
			SessionId = session.Id;
			Name = session.Name;
			NumberOfStatements = session.StatementCount;
			// A cached statement counts here only when it is not a transaction statement, so a
			// cached transaction entry is left out here but still counted in
			// NumberOfTransactionsStatements.
			NumberOfCachedStatements = session.Statements.Count(x => x.IsCached && x.IsTransaction == false);
			NumberOfTransactionsStatements = session.Statements.Count(x => x.IsTransaction);
			// Alerts from every statement are flattened once into a list, so the two severity
			// checks below do not enumerate the statements twice.
			var alerts = session.Statements.SelectMany(x => x.Alerts).ToList();
			// HasWarnings reflects Error-severity alerts and HasSuggestions reflects
			// Warning-severity ones; a session with no alerts gets false for both.
			HasWarnings = alerts.Any(x => x.Severity == Severity.Error);
			HasSuggestions = alerts.Any(x => x.Severity == Severity.Warning);
		}

		public Guid SessionId { get; private set; }
		public string Name { get; private set; }
		public int NumberOfStatements { get; private set; }
		public int NumberOfCachedStatements { get; private set; }
		public int NumberOfTransactionsStatements { get; private set; }
		public bool HasWarnings { get; private set; }
		public bool HasSuggestions { get; private set; }
	}

	public class SessionSummary : ISessionSummary
	{
		public SessionSummary(Session session)
		{
			SessionId = session.Id;
			Name = session.Name;
			// Duration runs from the session's Timestamp to its ClosedAt.
			Duration = session.ClosedAt - session.Timestamp;
			StatementCount = session.StatementCount;
			Statistics = new SessionStatistics(session);
		}

		public Guid SessionId { get; private set; }
		public string Name { get; private set; }
		public TimeSpan? Duration { get; private set; }
		public int StatementCount { get; private set; }
		public ISessionStatistics Statistics { get; private set; }
	}

	public class ProfiledApplicationIdentity : IProfiledApplicationIdentity
	{
		public ProfiledApplicationIdentity(Guid id, string name)
		{
			Id = id;
			Name = name;
		}

		public Guid Id { get; private set; }
		public string Name { get; private set; }
	}

	public class EntitySnapshot : IEntitySnapshot
	{
		public EntitySnapshot(string name, IEnumerable<string> identifiers)
		{
			Name = name;
			// ToArray copies the identifiers, so later changes to the source sequence don't show
			// here; a null sequence throws ArgumentNullException.
			Identifiers = identifiers.ToArray();
		}

		public string Name { get; private set; }
		public IEnumerable<string> Identifiers { get; private set; }
	}

	public class SessionUsageSnapshot : ISessionUsageSnapshot
	{
		public SessionUsageSnapshot(Session session)
		{
			Duration = session.Duration;
			EntitiesLoaded = session.EntitiesLoaded;
			// Alerts are grouped by AlertInformation equality and counted: alerts A, A and B
			// across the statements give {A: 2, B: 1}.
			AggregatedAlerts = session.Statements.SelectMany(x => x.Alerts)
				.GroupBy(x => x)
				.ToDictionary(x => x.Key, x => x.Count());
		}

		public TimeSpan Duration { get; private set; }
		public int EntitiesLoaded { get; private set; }
		public IDictionary<AlertInformation, int> AggregatedAlerts { get; private set; }
	}
}
