/*
 * Sets a session's star color from two loosely typed parameters. Nothing happens unless the first
 * is a SessionModel and the second a SolidColorBrush.
 */
using System.Windows.Media;
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Commands
{
    public class SessionStarColor
    {
        public void Execute(object parameterOne, object parameterTwo)
        {
			var sessionModel = parameterOne as SessionModel;
			var brush = parameterTwo as SolidColorBrush;
			if (sessionModel != null && brush != null)
			{
				sessionModel.SetColorOfStar(brush);
			}
        }
    }
}
