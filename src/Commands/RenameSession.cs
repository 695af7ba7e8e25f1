/*
 * Opens a rename dialog for the session selected in the session presenter, after recording a
 * tracking event. CanExecute allows this only when the recent-statements view is not selected and
 * the selection is a SessionModel, and Execute relies on that, since it casts the selection
 * without testing it.
 */
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.Views;

namespace SolsaVels.Profiler.Client.Commands
{
    public class RenameSession
    {
        private readonly ApplicationModel _applicationModel;

        public RenameSession(ApplicationModel applicationModel)
        {
            _applicationModel = applicationModel;
        }

        public void Execute()
        {
            var selectedSession = (SessionModel) _applicationModel.SessionPresenter.SelectedSession;
        	_applicationModel.TrackingService.Track("Sessions", "Rename");
            new RenameSessionPresenter(new RenameSessionView(), selectedSession).ShowDialog();
        }

        public bool CanExecute()
        {
            return _applicationModel.RecentStatements.IsSelected == false && (_applicationModel.SessionPresenter.SelectedSession is SessionModel);
        }
    }
}
