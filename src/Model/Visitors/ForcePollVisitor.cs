/*
 * Forces an immediate refresh by ticking the timer of each view of the recent statements and of
 * every session, of the statistics, and of each report visited.
 */
using SolsaVels.Profiler.Client.Model.Reports;
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Model.Visitors
{
	public class ForcePollVisitor : AbstractVisitor
	{
		protected override void Visit(RecentStatements recentStatements)
		{
			// The base walk over statements and alerts runs before the views tick.
			base.Visit(recentStatements);
			foreach (var view in recentStatements.Views)
			{
				view.TimerTicked(this, System.EventArgs.Empty);
			}
		}
		protected override void Visit(SessionModel session)
		{
			base.Visit(session);
			foreach (var view in session.Views)
			{
				view.TimerTicked(this, System.EventArgs.Empty);
			}
		}
		protected override void Visit(StatisticsModel statistics)
		{
			statistics.TimerTicked(this, System.EventArgs.Empty);
		}
		protected override void Visit(Report report)
		{
			report.TimerTicked(this, System.EventArgs.Empty);
		}
	}
}
