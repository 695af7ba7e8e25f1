/*
 * Dialog presenter that runs a statement through a QueryExecuter on a background thread and shows
 * each result table, or the error raised along the way. ExecuteQuery reads the current connection
 * from user settings. With no connection set, it first opens the connection editor through Retry.
 * If the connection names an assembly, that assembly is loaded before the query runs. Errors from
 * the executer and from assembly loading are wrapped into Exception, and QueryCompleted fills
 * Tables and selects the first table.
 */
namespace SolsaVels.Profiler.Client.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Reflection;
    using Caliburn.Core.Invocation;
    using Caliburn.Core.Metadata;
    using Caliburn.Core.Threading;
    using Caliburn.PresentationFramework.ApplicationModel;
    using SolsaVels.Profiler.BackEnd.Bridge;
    using SolsaVels.Profiler.Client.Model.Connections;
    using SolsaVels.Profiler.Client.Services;
    using SolsaVels.Profiler.Client.Tracking;
    using SolsaVels.Profiler.Client.Views;
    public class QueryResultsPresenter : DialogPresenter
    {
        private readonly QueryExecuter queryExecuter;
        private readonly ITrackingService trackingService;
        private Exception exception;
        private DataTableModel selectedTable;

        public QueryResultsPresenter(IDialogWindow view)
            : base(view)
        {
        }

        public QueryResultsPresenter(QueryExecuter queryExecuter, ITrackingService trackingService)
            : this(new QueryResultsView(), queryExecuter, trackingService)
        {
        }

        public QueryResultsPresenter(IDialogWindow view, QueryExecuter queryExecuter, ITrackingService trackingService)
            : this(view)
        {
            this.queryExecuter = queryExecuter;
            this.trackingService = trackingService;
            // Executer errors are routed through DisplayError, so they appear in Exception.
            this.queryExecuter.Error += DisplayError;
            Tables = new ObservableCollection<DataTableModel>();
            // The view took this presenter as its DataContext before Tables and Statement were set.
            NotifyOfPropertyChange(string.Empty);
        }

        public ObservableCollection<DataTableModel> Tables { private set; get; }

        public DataTableModel SelectedTable
        {
            get { return selectedTable; }
            set
            {
                // Moves the IsSelected flag from the old table to the new one so that only one
                // table is marked; setting null clears the selection.
                if (selectedTable != null)
                    selectedTable.IsSelected = false;

                selectedTable = value;

                if (selectedTable != null)
                    selectedTable.IsSelected = true;

                NotifyOfPropertyChange("SelectedTable");
            }
        }

        public IStatementSnapshot Statement
        {
            get { return queryExecuter.Statement; }
        }

        public Exception Exception
        {
            get { return exception; }
            set
            {
                exception = value;
                NotifyOfPropertyChange("Exception");
            }
        }

        /// <summary>
        /// Returns false if the user cancels the connection editor; otherwise it runs the query
        /// with whichever connection is current afterwards.
        /// </summary>
        public bool Retry()
        {
            var presenter = new EditConnectionPresenter(new EditConnectionView(), trackingService);
            if(presenter.ShowDialog() != true)
                return false;
            return ExecuteQuery();
        }

        public bool ExecuteQuery()
        {
            var con = UserSettings.Default.CurrentConnection;
          
            // With no connection, Retry opens the editor and calls back into ExecuteQuery, which
            // repeats until a connection exists or the editor is cancelled.
            if (con == null)
                return Retry();
            if(string.IsNullOrEmpty(con.FullPathToAssembly) == false)
                if (VerifyThatAssemblyCanBeLoaded(con.FullPathToAssembly) == false)
                    return false;

            // The old error and tables are cleared before the background run so that results from
            // an earlier query do not mix in.
            Exception = null;
            Tables.Clear();

            // Returns true once the run has started, not when it succeeds; QueryCompleted reads
            // queryExecuter.Data, so Tables fills only after Execute finishes.
            Execute.OnBackgroundThread(() => queryExecuter.Execute(con), QueryCompleted);
            return true;
        }

        private bool VerifyThatAssemblyCanBeLoaded(string pathToAssembly)
        {
            try
            {
                // Loading from the path up front turns an assembly that cannot load into an error
                // shown in the dialog before any query is tried.
                Assembly.LoadFrom(pathToAssembly);
                return true;
            }
            catch (Exception e)
            {
                DisplayError("Could not load assembly", e);
            }
            return false;
        }

        public void DisplayError(string error, Exception exception)
        {
            // The message becomes the outer exception and the cause is kept as its inner
            // exception.
            Exception = new Exception(error, exception);
        }

        public void QueryCompleted(BackgroundTaskCompletedEventArgs args)
        {
            foreach (DataTable table in queryExecuter.Data.Tables)
            {
                Tables.Add(new DataTableModel(table));
            }
            if (Tables.Count > 0)
                SelectedTable = Tables[0];
        }
    }
}
