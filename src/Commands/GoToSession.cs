/*
 * Navigates from a report entry to the session and statement it points at. The parameter's session
 * id is matched against the application's sessions. That session is then selected and its
 * statements refreshed, and the view jumps to it. Last, the statement with the matching id is
 * selected when one exists. A parameter of another type or an unknown session id does nothing
 * after the tracking call.
 */
using System.Linq;
using SolsaVels.Profiler.BackEnd.Reports;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Commands
{
	public class GoToSession : CommandBase
	{
		private readonly ApplicationModel applicationModel;
		public GoToSession(ApplicationModel applicationModel)
		{
			this.applicationModel = applicationModel;
		}

		public override void Execute(object parameter)
		{
			applicationModel.TrackingService.Track("Reports", "GoToSession");
			var relatedSession = parameter as RelatedSessionSpecification;
			if (relatedSession != null)
			{
				var sessionModel = applicationModel.Sessions.FirstOrDefault(session => session.Id == relatedSession.SessionId);
				if (sessionModel != null)
				{
					applicationModel.SessionPresenter.SelectedSession = sessionModel;
					// The forced update runs before the statement lookup below, which searches
					// this session's Statements list.
					sessionModel.SessionStatements.ForceUpdate();
					applicationModel.JumpFromReportToSession(sessionModel);

					var statementModel = sessionModel.SessionStatements.Statements.FirstOrDefault(statement => statement.Id == relatedSession.StatementId);
					if (statementModel != null)
						sessionModel.SessionStatements.SelectedStatement = statementModel;
				}
			}
		}
	}
}
