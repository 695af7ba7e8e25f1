/*
 * Keeps the observable list of remote connections in step with
 * UserSettings.Default.RemoteConnections. The list is loaded once in the constructor. Each add or
 * remove rewrites the whole settings list in memory order and saves it. A CollectionChanged
 * handler raises ConnectionsExist and ConnectionsDoNotExist so bound views update.
 */
using Caliburn.Core;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Model.RemoteConnections
{
    public class RemoteConnectionRepository : PropertyChangedBase
    {
        private IObservableCollection<RemoteConnection> connections;
        private readonly IBackendBridge backendBridge;
        private readonly ApplicationModel applicationModel;

        public RemoteConnectionRepository(IBackendBridge backendBridge, ApplicationModel applicationModel)
        {
            this.backendBridge = backendBridge;
            this.applicationModel = applicationModel;
            LoadConnections();
        }

        public bool ConnectionsExist
        {
            get { return connections.Count > 0; }
        }

        public bool ConnectionsDoNotExist
        {
            get { return ConnectionsExist == false; }
        }

        public IObservableCollection<RemoteConnection> Connections
        {
            get { return connections; }
        }

        /// <summary>
        /// New connections go to the front. Persistence writes in list order, so the newest
        /// connection is listed first after a reload.
        /// </summary>
        public RemoteConnection AddConnection(string host, string port)
        {
            var result = new RemoteConnection(backendBridge, applicationModel, new PersistentRemoteConnection{ Host = host, Port = port });
            connections.Insert(0, result);
            PersistConnections();
            return result;
        }

        public void RemoveConnection(RemoteConnection connection)
        {
            connections.Remove(connection);
            PersistConnections();
        }

        /// <summary>
        /// Clears the list and then re-adds, so the saved list matches the current collection
        /// exactly, in order.
        /// </summary>
        private void PersistConnections()
        {
            UserSettings.Default.RemoteConnections.Clear();
            connections.Apply(x=>UserSettings.Default.RemoteConnections.Add(x.Details));
            UserSettings.Default.Save();
        }

        private void LoadConnections()
        {
            connections = new BindableCollection<RemoteConnection>();
            UserSettings.Default.RemoteConnections.Apply(x=> connections.Add(new RemoteConnection(backendBridge, applicationModel, x)));
            // The handler is attached after the initial fill, so loading raises no notifications.
            connections.CollectionChanged += delegate
            {
                NotifyOfPropertyChange("ConnectionsExist");
                NotifyOfPropertyChange("ConnectionsDoNotExist");
            };
            
        }
    }
}
