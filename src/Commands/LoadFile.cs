/*
 * Loads a file written by SaveToFile into the running profiler: the given file, or one the user
 * picks. A wait box shows the progress until the load completes or is cancelled.
 */
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;
using Microsoft.Win32;

namespace SolsaVels.Profiler.Client.Commands
{
	public class LoadFile : CommandBase
	{
		private readonly IBackendBridge backend;

		public LoadFile(IBackendBridge backend)
		{
			this.backend = backend;
		}

		public override void Execute(object parameter)
		{
			var fileName = parameter as string;
			if (fileName == null)
			{
				var dialog = new OpenFileDialog
				             	{
				             		Filter = "Profiler Output (.prof)|*.prof|All files (*.*)|*.*",
				             		Title = Profile.CurrentProfileDisplayName
				             	};
				// A cancelled or closed dialog returns false or null, so nothing is loaded.
				if (dialog.ShowDialog() != true)
					return;
				fileName = dialog.FileName;
			}
			Load(fileName);
		}

		public void Load(string fileName)
		{
			var loadId = backend.StartLoadFromFile(fileName);
			new CancellableWaitBoxPresenter(() =>
			{
				var status = backend.GetLoadFileStatus(loadId);
				return new TaskStatus(status.Complete, "Loading " + fileName, status.NumberOfLoadedMessages,
				                      status.NumberOfWaitingMessages, status.ExceptionMessage);
			}, () => backend.DisposeOf(loadId)).ShowDialog();
		}
	}
}
