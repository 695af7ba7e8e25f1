/*
 * Each class checks a statement as it is added to its session and raises at most one alert under
 * its own Title through Raise. The configured disabled and ignored alerts can suppress that alert.
 * The thresholds come from BackendConfiguration. The repeat checks count statements with the same
 * RawSql in the session, the new one included.
 */
using System.Linq;
using System.Text.RegularExpressions;
using SolsaVels.Profiler.BackEnd.Model;

namespace SolsaVels.Profiler.BackEnd
{
	/// <summary>The same SELECT run again and again in one session, typically once per loaded row.</summary>
	public class SelectNPlusOneProcessor : AbstractStatementProcessor
	{
		protected override string Title
		{
			// AlertFilter matches titles against the disabled and ignored alert settings, so
			// renaming a title stops saved settings from applying to it.
			get { return "SELECT N+1"; }
		}

		protected override void Process(Session session, Statement statement, BackendConfiguration configuration)
		{
			// With a maximum of 3, the fourth uncached run of the same SELECT in a session raises
			// the error, and so does every later run.
			if (statement.IsSelectStatement && statement.IsCached == false &&
			    CountSameSql(session, statement) > configuration.MaxRepeatedStatementsForSelectNPlusOne)
				Raise(statement, Severity.Error, "SelectNPlusOne", configuration);
		}
	}

	/// <summary>The same write statement repeated in one session, which batching would send at once.</summary>
	public class StatementBatchingProcessor : AbstractStatementProcessor
	{
		protected override string Title
		{
			get { return "Use statement batching"; }
		}

		protected override void Process(Session session, Statement statement, BackendConfiguration configuration)
		{
			if (statement.IsSelectStatement == false && statement.IsTransaction == false && statement.IsDDL == false &&
			    CountSameSql(session, statement) > configuration.MaxRepeatedStatementsForUsingStatementBatching)
				Raise(statement, Severity.Warning, "UseStatementBatching", configuration);
		}
	}

	public class ExcessiveRowCountProcessor : AbstractStatementProcessor
	{
		protected override string Title
		{
			get { return "Excessive number of rows returned"; }
		}

		protected override void Process(Session session, Statement statement, BackendConfiguration configuration)
		{
			var rows = statement.CountOfRows.Sum();
			// Rows are summed over all result sets: counts of 600 and 500 give 1100. The error
			// threshold is checked first, so the error wins when both thresholds are reached.
			if (rows >= configuration.MaxRowCountForExcessiveRowCountWarning)
				Raise(statement, Severity.Error, "ExcessiveNumberOfRows", configuration);
			else if (rows >= configuration.MaxRowCountForExcessiveRowCountSuggestion)
				Raise(statement, Severity.Warning, "ExcessiveNumberOfRows", configuration);
		}
	}

	public class StatementsPerSessionProcessor : AbstractStatementProcessor
	{
		protected override string Title
		{
			get { return "Too many database calls per [[session]]"; }
		}

		protected override void Process(Session session, Statement statement, BackendConfiguration configuration)
		{
			// StatementCount also leaves out transaction entries.
			if (statement.IsTransaction == false && session.StatementCount > configuration.MaxNumberOfStatementsPerSession)
				Raise(statement, Severity.Error, "TooManyDatabaseCalls", configuration);
		}
	}

	public class TooManyJoinsProcessor : AbstractStatementProcessor
	{
		private static readonly Regex Join = new Regex(@"\bjoin\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		protected override string Title
		{
			get { return "Too many joins"; }
		}

		protected override void Process(Session session, Statement statement, BackendConfiguration configuration)
		{
			// Only whole words count: "a LEFT JOIN b JOIN c" gives 2, while "joined" does not
			// match.
			if (Join.Matches(statement.RawSql).Count > configuration.MaxNumberOfJoinsPerStatement)
				Raise(statement, Severity.Warning, "TooManyJoins", configuration);
		}
	}
}
