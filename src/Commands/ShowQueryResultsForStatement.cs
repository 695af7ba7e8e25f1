/*
 * Command that runs a captured SELECT against the selected database connection and shows its rows.
 * It builds a QueryResultsPresenter over a QueryExecuter for the statement's snapshot, starts the
 * query, and opens the results dialog when the query was started or failed with an error to show.
 */
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Services;

namespace SolsaVels.Profiler.Client.Commands
{
	public class ShowQueryResultsForStatement : CommandBase
	{
		private readonly ApplicationModel applicationModel;

		public ShowQueryResultsForStatement(ApplicationModel applicationModel)
		{
			this.applicationModel = applicationModel;
		}

		public override void Execute(object parameter)
		{
			var statement = (StatementModel) parameter;
			var queryResults = new QueryResultsPresenter(new QueryExecuter(statement.Snapshot), applicationModel.TrackingService);
			if (queryResults.ExecuteQuery() || queryResults.Exception != null)
				queryResults.ShowDialog();
		}

		public override bool CanExecute(object parameter)
		{
			// Enabled only for a statement the back end marked as runnable (a SELECT).
			var statementModel = parameter as StatementModel;
			return statementModel != null && statementModel.CanExecuteQuery;
		}
	}
}
