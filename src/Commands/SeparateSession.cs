/*
 * Toggles the separator flag on the session selected in the session presenter. CanExecute uses the
 * same guard as renaming: recent statements must not be selected, and the selection must be a
 * SessionModel. Execute casts without checking, so it depends on that guard.
 */
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Commands
{
    public class SeparateSession
    {
        private readonly ApplicationModel _applicationModel;

        public SeparateSession(ApplicationModel applicationModel)
        {
            _applicationModel = applicationModel;
        }

        public void Execute()
        {
            var selectedSession = (SessionModel) _applicationModel.SessionPresenter.SelectedSession;
            selectedSession.HasSeparator = !selectedSession.HasSeparator;
        }

        public bool CanExecute()
        {
            return _applicationModel.RecentStatements.IsSelected == false && (_applicationModel.SessionPresenter.SelectedSession is SessionModel);
        }
    }
}
