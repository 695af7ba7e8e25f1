using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Filtering;
using SolsaVels.Profiler.BackEnd.Model;

namespace SolsaVels.Profiler.BackEnd
{
	/// <summary>
	/// The base of the analysers that raise alerts on a statement when it arrives, from the
	/// thresholds in the configuration.
	/// </summary>
	public abstract class AbstractStatementProcessor
	{
		private static readonly AbstractStatementProcessor[] processors =
		{
			new SelectNPlusOneProcessor(),
			new StatementBatchingProcessor(),
			new ExcessiveRowCountProcessor(),
			new StatementsPerSessionProcessor(),
			new TooManyJoinsProcessor(),
		};

		/// <summary>The title of every alert the back end can raise, in a fixed order.</summary>
		public static IEnumerable<string> AllAlerts
		{
			get { return processors.Select(x => x.Title).ToArray(); }
		}

		protected abstract string Title { get; }

		protected abstract void Process(Session session, Statement statement, BackendConfiguration configuration);

		/// <summary>Runs every processor on a statement just added to its session.</summary>
		public static void ProcessAll(Session session, Statement statement, BackendConfiguration configuration)
		{
			foreach (var processor in processors)
				processor.Process(session, statement, configuration);
		}

		protected void Raise(Statement statement, Severity severity, string helpTopic, BackendConfiguration configuration)
		{
			var alert = new AlertInformation(Title, severity, helpTopic);
			if (AlertFilter.Allows(alert, statement, configuration))
				statement.Alerts.Add(alert);
		}

		protected static int CountSameSql(Session session, Statement statement)
		{
			return session.Statements.Count(x => x.RawSql == statement.RawSql);
		}
	}
}
