/*
 * Command that fetches a statement's query plan from the database and shows it. It builds a
 * QueryPlanModel for the statement, lets it retrieve the plan, and opens the plan dialog only when
 * retrieval reports success.
 */
using System;
using System.Windows;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.QueryPlan;

namespace SolsaVels.Profiler.Client.Commands
{
	public class ShowQueryPlanForStatement : CommandBase
	{
		private readonly ApplicationModel applicationModel;

		public ShowQueryPlanForStatement(ApplicationModel applicationModel)
		{
			this.applicationModel = applicationModel;
		}

		public override void Execute(object parameter)
		{
			var statement = (StatementModel) parameter;
			var queryPlan = new QueryPlanModel(statement, applicationModel.TrackingService);
			bool success = false;

			try
			{
				success = queryPlan.GetQueryPlan();
			}
			catch (Exception e)
			{
				// Any exception during retrieval is shown in an error dialog with its message, and
				// the method returns without opening a plan window.
				new MessagePresenter
				{
					Title = "Error getting query plan from database",
					Message = e.Message
				}.ShowDialog();
				return;
			}

			if (success)
				queryPlan.ShowDialog();
		}

		public override bool CanExecute(object parameter)
		{
			// Enabled only for a StatementModel that is not a transaction, DDL or cached
			// statement; any other parameter disables the command.
			var statementModel = parameter as StatementModel;
			if(statementModel ==null)
				return false;
			return statementModel.IsTransaction == false &&
			       statementModel.IsDDL == false &&
			       statementModel.IsCached == false;
		}
	}
}
