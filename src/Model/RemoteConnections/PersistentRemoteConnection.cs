/*
 * Serializable host and port pair saved in user settings. Both are kept as strings and parsed only
 * when a connection is attempted.
 */
using System;

namespace SolsaVels.Profiler.Client.Model.RemoteConnections
{
    [Serializable]
    public class PersistentRemoteConnection
    {
        private string host;
        private string port;

        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        public string Port
        {
            get { return port; }
            set { port = value; }
        }
    }
}
