/*
 * Toggles a session's star when the parameter is a SessionModel; any other parameter, including
 * null, is ignored.
 */
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Commands
{
	public class SessionStarring : CommandBase
	{
		public override void Execute(object parameter)
		{
			var sessionModel = parameter as SessionModel;
			if (sessionModel != null)
			{
				sessionModel.ToggleStarring();
			}
		}
	}
}
