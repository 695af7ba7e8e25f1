/*
 * Represents one saved host:port endpoint and its live backend connection. The connected state
 * rests only on disconnectId being non-empty. Connect stores the id that the bridge returns, and
 * DisconnectCore disposes it through the backend and resets it to Guid.Empty. Connect runs the
 * network work on a thread-pool thread while a modal wait box is shown, and routes callbacks and
 * list changes to the UI thread. A successful connect adds this object to the application's
 * RemoteConnections, and DisconnectCore removes it.
 */
using System;
using System.Net;
using System.Threading;
using Caliburn.Core;
using Caliburn.Core.Invocation;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.RemoteConnections
{
    public class RemoteConnection:PropertyChangedBase
    {
        private Guid disconnectId;
        private readonly IBackendBridge backendBridge;
        private readonly ApplicationModel applicationModel;
        private readonly PersistentRemoteConnection details;

        public RemoteConnection(IBackendBridge backendBridge, ApplicationModel applicationModel, PersistentRemoteConnection details)
        {
            this.backendBridge = backendBridge;
            this.applicationModel = applicationModel;
            this.details = details;
        }

        public string Name
        {
            get { return details.Host + ":" + details.Port; }
        }

        public bool IsConnected
        {
            get { return disconnectId != Guid.Empty; }
        }

        public bool IsDisconnected
        {
            get { return IsConnected == false; }
        }

        public PersistentRemoteConnection Details
        {
            get { return details; }
        }

        /// <summary>
        /// Calls onComplete(false, null) if already connected, (true, null) on success, and (false,
        /// e) on failure. Host must be a literal IP address, because IPAddress.Parse does not
        /// resolve names. Parse errors in Host or Port are handled like connection failures. The
        /// wait box lambda reports the captured complete flag, which the finally block sets once
        /// the attempt ends.
        /// </summary>
        public void Connect(Action<bool, Exception> onComplete)
        {
            bool complete = false;
            var cancellableWaitBoxPresenter = new CancellableWaitBoxPresenter(() => new TaskStatus(complete, "Connecting...", 0, 0, null), () => { });

            ThreadPool.QueueUserWorkItem(state =>
            {
                if(IsConnected)
                    Execute.OnUIThread(()=> onComplete(false, null));
                else
                {
                    try
                    {
                        disconnectId =
                            backendBridge.Connect(new IPEndPoint(IPAddress.Parse(details.Host),
                                                                 int.Parse(details.Port)));
                        Execute.OnUIThread(() =>
                        {
                            applicationModel.RemoteConnections.Add(this);
                            applicationModel.TrackingService.Track("Production", "Connect");

                            onComplete(true, null);
                        });
                    }
                    catch (Exception e)
                    {
                        // Returns this object to the disconnected state and removes it from the
                        // application's list before reporting the error.
                        DisconnectCore();
                        Execute.OnUIThread(()=> onComplete(false, e));
                    }
                    finally
                    {
                        NotifyOfPropertyChange("IsConnected");
                        NotifyOfPropertyChange("IsDisconnected");
                        complete = true;
                    }
                }
            });
            cancellableWaitBoxPresenter.ShowDialog();
        }

        /// <summary>
        /// Does nothing when not connected. Otherwise it shows a confirmation dialog before raising
        /// the change notifications.
        /// </summary>
        public void Disconnect()
        {
            if(IsConnected == false)
                return;
            DisconnectCore();
            new MessagePresenter
            {
                Title = "Disconnect Successful",
                Message = "You have successfully disconnected from " + Name + ".",
            }.ShowDialog();
            NotifyOfPropertyChange("IsConnected");
            NotifyOfPropertyChange("IsDisconnected");
        }

        private void DisconnectCore()
        {
            applicationModel.Backend.DisposeOf(disconnectId);
            applicationModel.RemoteConnections.Remove(this);
            disconnectId = Guid.Empty;
        }
    }
}
