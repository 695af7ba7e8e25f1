/*
 * On each tick, fetches open-session statistics from the backend and applies each one to the
 * session model with the same id. The session list is read again from sessionsGenerator on every
 * tick, so sessions added since the last tick are included.
 */
using System;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public class OpenSessionStatisticsManager : PollingBase
	{
		private readonly IBackendBridge bridge;
		private readonly Func<SessionModel[]> sessionsGenerator;

		public OpenSessionStatisticsManager(IBackendBridge bridge, Func<SessionModel[]> sessionsGenerator)
		{
			this.bridge = bridge;
			this.sessionsGenerator = sessionsGenerator;
		}

		public override void TimerTicked(object sender, EventArgs e)
		{
			var sessions = sessionsGenerator();
			var newStats = bridge.GetOpenSessionStatistics().ToList();

			// Pairs every statistic with every session and keeps only the pairs whose ids match,
			// skipping nulls on either side. A statistic with no matching session is dropped, and
			// a session with no statistic is left untouched.
			var matches = newStats
				.SelectMany(newStat => sessions, (newStat, session) =>
					new {newStat, session})
				.Where(d => d.newStat != null && d.session != null)
				.Where(d => d.newStat.SessionId == d.session.Id)
				.Select(d => new {d.session, Update = d.newStat});

			foreach (var match in matches)
			{
				match.session.Statistics.UpdateFrom(match.Update, match.session);
			}
		}
	}

	public class StatementsChangedEventArgs : EventArgs
	{
		public bool HasPolledForStatements { get; set; }
	}
}
