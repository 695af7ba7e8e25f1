/*
 * Copies a session's name when the parameter is a SessionModel with a non-empty Name; Execute
 * casts without checking, so it relies on CanExecute.
 */
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Commands
{
	public class CopySessionName : CommandBase
	{
		public override bool CanExecute(object parameter)
		{
			return parameter is SessionModel && string.IsNullOrEmpty(((SessionModel) parameter).Name) == false;
		}

		public override void Execute(object parameter)
		{
			var sessionModel = (SessionModel) parameter;
			sessionModel.CopySessionName();
		}
	}
}
