/*
 * Dialog for editing the list of saved database connections. Each ShowDialog call rebuilds
 * Connections from UserSettings. When the dialog is accepted, it writes the rows back, tracks each
 * connection type, test-opens the selected connections in the background and saves the settings.
 * Connections exists only after ShowDialog has run, so AddConnection, RemoveConnection and
 * HasConnections depend on that order. Errors reach the view through the Exception property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Caliburn.Core.Invocation;
using SolsaVels.Profiler.BackEnd.Extensions;
using SolsaVels.Profiler.BackEnd.Infrastructure.Connections;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Tracking;
using SolsaVels.Profiler.Client.Views;
using Microsoft.Win32;
using log4net;

namespace SolsaVels.Profiler.Client.Model.Connections
{
	public class EditConnectionPresenter : DialogPresenter
	{
		private readonly ITrackingService trackingService;
		private ObservableCollection<ConnectionViewModel> connections;
		private Exception exception;
		private IConnectionDefinition currentDefinition;
		private IList<IConnectionDefinition> availableConnectionTypes;
	    private readonly ILog log = LogManager.GetLogger(typeof (EditConnectionPresenter));

		public EditConnectionPresenter(ITrackingService trackingService)
			: this(new EditConnectionView(), trackingService)
		{ }

		public EditConnectionPresenter(IDialogWindow view, ITrackingService trackingService)
            : base(view)
		{
			this.trackingService = trackingService;
			AvailableConnectionTypes = Profile.Current.GetAvailableConnectionTypes();
			// Defaults to the first SqlServerConnectionDefinition the profile offers, or null if
			// it offers none.
			CurrentDefinition = AvailableConnectionTypes.OfType<SqlServerConnectionDefinition>().FirstOrDefault();
		}

		public IList<IConnectionDefinition> AvailableConnectionTypes
		{
			get { return availableConnectionTypes; }
			private set { availableConnectionTypes = value; }
		}

		public IConnectionDefinition CurrentDefinition
		{
			get { return currentDefinition; }
			set
			{
				currentDefinition = value;
				NotifyOfPropertyChange("CurrentDefinition");
			}
		}
		
		public ObservableCollection<ConnectionViewModel> Connections
		{
			get { return connections; }
		}

		public bool HasNoConnections
		{
			get { return HasConnections == false; }
		}

		public bool HasConnections
		{
			get { return Connections.Count > 0; }
		}

        public Exception Exception 
        {
            get { return exception;}
            set
            {
                exception = value;
                NotifyOfPropertyChange("Exception");
            }
        }

		public void AddConnection()
		{
			var newConnection = new ConnectionViewModel
			{
				Definition = CurrentDefinition,
				IsSelected = true
			};
			// Clearing the other rows first leaves the new row as the only selected one.
			Connections.Apply(connection => connection.IsSelected = false);
			Connections.Insert(0, newConnection);
		}

		/// <summary>
		/// The model must be in Connections: otherwise IndexOf gives -1 and RemoveAt throws. After
		/// removal, the row that slid into the freed slot is selected. For example, removing index
		/// 2 of 4 rows selects the old index 3. Removing index 3 of 4 selects nothing, because 3 is
		/// not less than the new count of 3. Other rows keep their flags.
		/// </summary>
		public void RemoveConnection(ConnectionViewModel model)
		{
			int index = Connections.IndexOf(model);
			Connections.RemoveAt(index);

			var next = Connections.Count > index ? Connections[index] : null;
			if(next != null)
				next.IsSelected = true;
		}

		public void Browse(ConnectionViewModel model)
		{
			// The cast requires an external definition, so this is meant only for rows where
			// IsExternalConnection is true.
			var definition = (IExternalConnectionDefinition)model.Definition;
			// The first filter matches only the expected file. AssemblyName Y with DisplayName X
			// gives "X (Y.dll)|Y.dll".
			var connectionFilter = string.Format("{0} ({1})|{1}", definition.DisplayName, definition.AssemblyName + ".dll");
			var dialog = new OpenFileDialog
			{
				Filter = connectionFilter + "|Assemblies (*.dll)|*.dll|All files (*.*)|*.*",
				Title = "Load Assembly",
				RestoreDirectory = true
			};

			// Cancelling the file dialog leaves both the path and any earlier error unchanged.
			if (dialog.ShowDialog() != true) return;
            Exception = null;
			model.FullPathToAssembly = dialog.FileName;

			VerifyThatAssemblyCanBeLoaded(model);
		}

		private void VerifyThatAssemblyCanBeLoaded(ConnectionViewModel model)
		{
		    try
		    {
		        // The assembly is loaded into the running process only to test it. On failure the
		        // path stays set and the error is shown.
		        Assembly.LoadFrom(model.FullPathToAssembly);
		    }
		    catch (Exception ex)
		    {
                DisplayError("Could not load assembly", ex);
		    }
		}

	    public void DisplayError(string error, Exception exception)
	    {
	        Exception = new Exception(error, exception);
	    }

	    public override bool? ShowDialog()
		{
			connections = new ObservableCollection<ConnectionViewModel>();
            // HasConnections and HasNoConnections are derived from the count, so every collection
            // change must re-announce them.
            connections.CollectionChanged += (s,e) =>
                                                {
                                                    NotifyOfPropertyChange("HasConnections");
                                                    NotifyOfPropertyChange("HasNoConnections");
                                                };
			UserSettings.Default.ConnectionInfo.Apply(x => connections.Add(CreateViewModel(x)));
			// The view read Connections and AvailableConnectionTypes before they were set.
			NotifyOfPropertyChange(string.Empty);

			var successfulDialogResult = base.ShowDialog();
			// A null result counts as not accepted, so the settings are left untouched.
			if (successfulDialogResult.GetValueOrDefault())
			{
				UserSettings.Default.ConnectionInfo.Clear();
				// Settings are cleared and refilled from the rows. Rows without a Definition are
				// dropped, including those whose saved type name matched no available type in
				// CreateViewModel.
				connections.Where(x=>x != null && x.Definition != null).Apply(x => UserSettings.Default.ConnectionInfo.Add(CreatePersistentModel(x)));
				foreach (var conn in UserSettings.Default.ConnectionInfo)
				{
					trackingService.Track("Connections", "Usage", conn.ConnectionTypeName);

					// Every selected entry is validated, not just the first.
					if(conn.IsSelected)
					{
                        ValidateConnection(conn);
					}
				}
				UserSettings.Default.Save();
			}

			return successfulDialogResult;
		}

	    /// <summary>
	    /// The connection object is built synchronously, and a build failure is shown through
	    /// Exception. The open attempt runs on the thread pool so the dialog's return is not
	    /// blocked by it. The connection is disposed right after opening, so this only checks
	    /// reachability.
	    /// </summary>
	    private void ValidateConnection(ConnectionInfo conn)
	    {
            var result = ConnectionBuilder.BuildConnectionFromInfo(conn);
	        if(result.WasSuccessful == false)
	        {
                DisplayError(result.Error, result.Exception);
	            return;
	        }
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    using(IDbConnection con = result.Connection)
                    {
                        con.ConnectionString = conn.ConnectionString;
                        if (con.State != ConnectionState.Open) 
                            con.Open();
                    }
                }
                catch (Exception ex)
                {
                    var message = string.Format("Could not establish a connection using the following provided connection string: '{0}'.{1}{1}Reason: {2}",
                        conn.ConnectionString,
                        Environment.NewLine,
                        ex.Message);
                    log.Error(string.Format("Could not establish a connection. Reason: {0}", ex.Message), ex);
                    // The catch runs on a pool thread, so the message box is marshalled to the UI
                    // thread. The error is logged as well.
                    Execute.OnUIThread(() => 
                        MessageBox.Show(message, "Could not establish a connection", MessageBoxButton.OK, MessageBoxImage.Hand));
                }
            });
	    }

	    private ConnectionViewModel CreateViewModel(ConnectionInfo info)
	    {
	        return new ConnectionViewModel
	        {
	            IsSelected = info.IsSelected,
	            ConnectionString = info.ConnectionString,
	            FullPathToAssembly = info.FullPathToAssembly,
	            Definition = AvailableConnectionTypes.Where(type => type.ClassName == info.ConnectionTypeName).FirstOrDefault()
	        };
	    }

		/// <summary>
		/// Needs a non-null Definition, which the filter in ShowDialog ensures.
		/// </summary>
		private static ConnectionInfo CreatePersistentModel(ConnectionViewModel model)
		{
			return new ConnectionInfo
			{
				ConnectionString = model.ConnectionString,
				ConnectionTypeName = model.Definition.ClassName,
				FullPathToAssembly = model.FullPathToAssembly,
				IsSelected = model.IsSelected
			};
		}
	}
}
