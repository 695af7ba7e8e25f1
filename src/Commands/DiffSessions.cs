/*
 * Lets the user compare two sessions. CanExecute accepts only a selected session that implements
 * IDiffableSelection and reports CanDiff, and refuses while recent statements are selected.
 * Execute then builds a diff from First and Second and shows it in a modal dialog.
 */
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Services;

namespace SolsaVels.Profiler.Client.Commands
{
	public class DiffSessions
	{
		private readonly ApplicationModel _applicationModel;

		public DiffSessions(ApplicationModel applicationModel)
		{
			_applicationModel = applicationModel;
		}

		public void Execute()
		{
			// The direct cast relies on CanExecute having passed.
			var diffable = (Model.Sessions.IDiffableSelection)_applicationModel.SessionPresenter.SelectedSession;
			var diffGen = new SessionDiffGenerator(diffable.First, diffable.Second);
			var diff = diffGen.Generate();
			_applicationModel.TrackingService.Track("Sessions", "Diff");
			var diffView = new DiffPresenter(new Views.DiffView(), diff);
			diffView.ShowDialog();
		}

		public bool CanExecute()
		{
			if (_applicationModel.RecentStatements.IsSelected)
				return false;

			var diffable = _applicationModel.SessionPresenter.SelectedSession as Model.Sessions.IDiffableSelection;
			return diffable != null && diffable.CanDiff;
		}
	}
}
