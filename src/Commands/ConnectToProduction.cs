/*
 * Command that builds a new ConnectToProductionPresenter over the injected
 * RemoteConnectionRepository on every execution and shows it through ShowDialog; the command
 * parameter is ignored.
 */
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.RemoteConnections;

namespace SolsaVels.Profiler.Client.Commands
{
	public class ConnectToProduction : CommandBase
	{
		private readonly RemoteConnectionRepository repository;

		public ConnectToProduction(RemoteConnectionRepository repository)
		{
			this.repository = repository;
		}

		public override void Execute(object parameter)
		{
			new ConnectToProductionPresenter(repository).ShowDialog();
		}
	}
}
