/*
 * Presenter for the connect-to-production dialog. It holds the host and port the user types,
 * allows adding only when both are non-empty, and adds a connection to the shared repository and
 * connects it. The connect callback reports success or failure in a message dialog and clears both
 * fields, and a failed connection is removed from the repository again.
 */
using System.Windows;
using SolsaVels.Profiler.Client.Views.RemoteConnections;

namespace SolsaVels.Profiler.Client.Model.RemoteConnections
{
	public class ConnectToProductionPresenter : DialogPresenter<ConnectToProductionView>
	{
		private string host;
		private string port;
		private readonly RemoteConnectionRepository repository;

		public ConnectToProductionPresenter(RemoteConnectionRepository repository) : this(new ConnectToProductionView(), repository)
		{
		}

		public ConnectToProductionPresenter(IDialogWindow view, RemoteConnectionRepository repository) : base(view)
		{
			this.repository = repository;
			// The view took this presenter as its DataContext before the repository was set.
			NotifyOfPropertyChange("Repository");
		}

		public string Host
		{
			get { return host; }
			set
			{
				host = value;
				// Each setter also raises CanAddConnection, so the add action re-evaluates whether
				// it is enabled.
				NotifyOfPropertyChange("Host");
				NotifyOfPropertyChange("CanAddConnection");
			}
		}

		public string Port
		{
			get { return port; }
			set
			{
				port = value;
				NotifyOfPropertyChange("Port");
				NotifyOfPropertyChange("CanAddConnection");
			}
		}

		public RemoteConnectionRepository Repository
		{
			get { return repository; }
		}

		public bool CanAddConnection
		{
			get { return !string.IsNullOrEmpty(Host) && !string.IsNullOrEmpty(Port); }
		}

		public void AddConnection()
		{
			var connection = repository.AddConnection(Host, Port);
			connection.Connect((result, e) =>
			{
				if (result)
				{
					new MessagePresenter
					{
						Title = "Connection Successful",
						Message = "You have successfully connected to " + connection.Name + "."
					}.ShowDialog();
				}
				else
				{
					repository.RemoveConnection(connection);
					// A failure without an exception removes the connection with no message and
					// returns early, leaving Host and Port as entered.
					if (e == null)
						return;
					new MessagePresenter
					{
						Title = "Connection Failed",
						Message = e.Message
					}.ShowDialog();
				}
				Host = string.Empty;
				Port = string.Empty;
			});
		}

		public void RemoveConnection(RemoteConnection connection)
		{
			repository.RemoveConnection(connection);
		}

		public void Ok()
		{
			Close(true);
		}
	}
}
