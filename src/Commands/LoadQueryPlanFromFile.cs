/*
 * Command that loads a query plan through QueryPlanModel.LoadQueryPlan for the given statement and
 * shows the plan dialog when loading succeeds; any exception is reported in a message dialog
 * instead.
 */
using System;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.QueryPlan;

namespace SolsaVels.Profiler.Client.Commands
{
	public class LoadQueryPlanFromFile : CommandBase
	{
		private readonly ApplicationModel applicationModel;

		public LoadQueryPlanFromFile(ApplicationModel applicationModel)
		{
			this.applicationModel = applicationModel;
		}

		public override void Execute(object parameter)
		{
			// The parameter must be a StatementModel; the cast throws for anything else.
			var statement = (StatementModel)parameter;
			var queryPlan = new QueryPlanModel(statement, applicationModel.TrackingService);
			bool success = false;

			try
			{
				success = queryPlan.LoadQueryPlan();
			}
			catch (Exception e)
			{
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
	}
}
