/*
 * Removes the selected sessions through the application model's session presenter, which also
 * decides whether removal is allowed. It implements no ICommand, so MainWindow's command scan does
 * not register it.
 */
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Commands
{
    public class RemoveSession
    {
        private readonly ApplicationModel _applicationModel;

        public RemoveSession(ApplicationModel applicationModel)
        {
            _applicationModel = applicationModel;
        }

        public void Execute()
        {
            _applicationModel.SessionPresenter.RemoveSelection();
        }

        public bool CanExecute()
        {
            return _applicationModel.SessionPresenter.CanRemoveSelection();
        }
    }
}
