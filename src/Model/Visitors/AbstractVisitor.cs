/*
 * Walks the application model in a fixed order: the model's own timer tick first, then recent
 * statements, every session, the statistics and each report. Session and recent-statement visits
 * descend into each statement and each of its alerts. The other hooks do nothing until a subclass
 * overrides them.
 */
using SolsaVels.Profiler.Client.Model.Reports;
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Model.Visitors
{
	public abstract class AbstractVisitor
	{
		public virtual void Visit(ApplicationModel model)
		{
			model.TimerTicked(model, System.EventArgs.Empty);
			Visit(model.RecentStatements);
			foreach (var session in model.Sessions)
			{
				Visit(session);
			}
			Visit(model.Statistics);
			Visit(model.UniqueQueries);
			Visit(model.OverallUsage);
			Visit(model.ExpensiveQueries);
            Visit(model.QueriesByIsolationLevel);
            Visit(model.QueriesByUrl);
		    Visit(model.QueriesByMethod);
		}

		/// <summary>
		/// Which overload runs for each model property is fixed at compile time by that property's
		/// declared type.
		/// </summary>
		protected virtual void Visit(Report report)
		{
		}

		protected virtual void Visit(StatisticsModel statistics)
		{
		}

		protected virtual void Visit(SessionModel session)
		{
			foreach (var statement in session.SessionStatements.Statements)
			{
				Visit(statement);
			}
		}

		protected virtual void Visit(RecentStatements recentStatements)
		{
			foreach (var statement in recentStatements.Statements)
			{
				Visit(statement);
			}
		}

		protected virtual void Visit(IStatementModel statement)
		{
			foreach (var alert in statement.Alerts)
			{
				Visit(alert);
			}
		}

		protected virtual void Visit(StatementAlert alert)
		{

		}
	}
}
