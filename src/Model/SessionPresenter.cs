/*
 * Maintains the list of sessions shown to the user: a recent-statements item always sits first,
 * followed by the sessions from the shared collection that pass the filter service. The list is
 * rebuilt whole when filters change and patched in place when sessions are added, removed or
 * closed. Those patches run asynchronously on the UI thread, and their dispatcher operations are
 * recorded in a locked list. Selection leaves only the chosen item active. The JSON and XML
 * exports cover every session in the source collection and refresh each one's tick-driven views
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Caliburn.Core;
using Caliburn.Core.Invocation;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.Reports;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.SessionExplorer;
using Newtonsoft.Json.Linq;

namespace SolsaVels.Profiler.Client.Model
{
	public class SessionPresenter : Presenter, ISupportFiltering, INavigateItems
    {
        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while event handlers
        /// keep adding operations.
        /// </summary>
        public IEnumerable<IDispatcherOperation> PendingOperations
        {
            get
            {
                lock (pendingOperations)
                    return pendingOperations.ToArray();
            }
        }

        private readonly List<IDispatcherOperation> pendingOperations = new List<IDispatcherOperation>();
        private readonly RecentStatements recentStatements;
        private readonly IFilterServiceModel filterService;
        private ISessionPresenterItem selectedSession;
        private int selectedTabIndex;
        private readonly OpenSessionStatisticsManager statManager;
        private readonly ObservableCollection<SessionModel> sessions;

        public SessionPresenter(OpenSessionStatisticsManager statManager, ObservableCollection<SessionModel> sessions, RecentStatements recentStatements, IFilterServiceModel filterService)
        {
            // Fields are assigned first because RebuildItemsCollection reads them, and Items must
            // exist before the SelectedSession setter deactivates its entries.
            this.recentStatements = recentStatements;
            this.filterService = filterService;
            this.statManager = statManager;
            this.sessions = sessions;
            statManager.Activate();
            RebuildItemsCollection();
            SelectedSession = this.recentStatements;

            filterService.FiltersChanged += (sender, args) => RebuildItemsCollection();
            sessions.CollectionChanged += SessionsCollectionChanged;

        }

        public void NextItem()
        {
            SelectedSession = NavigationManager.GetNext(Items, SelectedSession);
        }

        public void PreviousItem()
        {
            SelectedSession = NavigationManager.GetPrevious(Items, SelectedSession);
        }

        private void RebuildItemsCollection()
        {
            // A session is shown when it passes the open-session filter and is either still open
            // or also passes the closed-session filter.
            var whereSessionCanBeShown = sessions
                                        .Where(x => filterService.FilterOpenSession(x))
                                        .Where(x => !x.WasClosed || filterService.FilterClosedSession(x));

            Items = new ObservableCollection<ISessionPresenterItem>(whereSessionCanBeShown.Cast<ISessionPresenterItem>());
            // Runs before recentStatements is inserted, so the cast to SessionModel only meets
            // sessions from the source collection.
            foreach (SessionModel session in Items)
            {
                if (!session.WasClosed) // inverse so we won't need to bother with unsubscribing from event
                {
                    session.Closed -= SessionClosed; // a rebuild must not subscribe an open session twice
                    session.Closed += SessionClosed;
                }
            }

            // Items is replaced rather than edited, so the property notification is what points
            // bindings at the new collection. The current selection is kept as it is.
            Items.Insert(0, recentStatements);
            NotifyOfPropertyChange("Items");
        }

        private void SessionClosed(SessionModel session)
        {
            // A closed session that the closed-session filter still admits stays in the list;
            // otherwise it is removed.
            if (filterService.FilterClosedSession(session))
                return;

            // Removal is queued onto the UI thread rather than done inline, and the returned
            // operation is recorded so PendingOperations can report it.
            var operation = Execute.OnUIThreadAsync(() => Items.Remove(session));
            AddOperation(operation);
        }

        public override string Name
        {
            get { return "[[sessions]]"; }
        }

        public ObservableCollection<ISessionPresenterItem> Items { get; private set; }

        public ISessionPresenterItem SelectedSession
        {
            get { return selectedSession; }
            set
            {
                // Null is ignored, so the selection can never be cleared through this setter.
                if (value == null)
                    return;

                // Every item is deactivated, not just the previous one, so only the new selection
                // is left active among the items.
                Items.Apply(x => x.Deactivate());

                selectedSession = value;
                selectedSession.Activate();

                NotifyOfPropertyChange("SelectedSession");
            }
        }

        private void SessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The handler captures the event args and applies them later on the UI thread. New
            // sessions are checked against the open-session filter only and get a Closed
            // subscription. Removed sessions are dropped, and other actions such as Reset are not
            // handled.
            var operation = Execute.OnUIThreadAsync(() =>
                                                        {
                                                            if (e.Action == NotifyCollectionChangedAction.Add)
                                                            {
                                                                foreach (var session in e.NewItems.OfType<SessionModel>())
                                                                {
                                                                    if (filterService.FilterOpenSession(session))
                                                                    {
                                                                        Items.Add(session);
                                                                        session.Closed += SessionClosed;
                                                                    }
                                                                }
                                                            }
                                                            if (e.Action == NotifyCollectionChangedAction.Remove)
                                                            {
                                                                foreach (var session in e.OldItems.OfType<SessionModel>())
                                                                {
                                                                    Items.Remove(session);
                                                                }
                                                            }
                                                        });
            AddOperation(operation);
        }

        private void AddOperation(IDispatcherOperation operation)
        {
            lock (pendingOperations)
                pendingOperations.Add(operation);
        }

        public void RemoveSelection()
        {
            if (!CanRemoveSelection())
                return;

        	// RemoveFrom decides what to select next; when it returns null, the selection falls
        	// back to recentStatements.
        	SelectedSession = SelectedSession.RemoveFrom(Items) ?? recentStatements;
        }

        public bool CanRemoveSelection()
        {
            // The recent-statements item can never be removed.
            return SelectedSession != null && SelectedSession != recentStatements;
        }

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
                NotifyOfPropertyChange("SelectedTabIndex");
            }
        }

        public void SelectActions(IStatementModel statementModel)
		{
			// SelectedSession is set in the constructor and its setter rejects null, so it is
			// always available here.
			SelectedTabIndex = 1;
            SelectedSession.StatementsModel.SelectedStatement = statementModel;
		}

        public override void Clear()
        {
            // Only the displayed list is emptied. The source sessions collection is untouched, so
            // the next rebuild on a filter change brings its sessions back.
            Items.Clear();
            recentStatements.Clear();
            Items.Add(recentStatements);
            SelectedSession = recentStatements;
        }

        #region ISupportFiltering Members

        public bool FilteringSupported
        {
            get { return true; }
        }

        /// <summary>
        /// FilteringSupported is always true, so there is no change to report and the callback is
        /// not kept.
        /// </summary>
        public void CallWhenFilteringSupportedChanged(Action action)
        {
        }

        #endregion

        public string ExportToJsonString()
		{
			// First() requires each session to have a SessionUsage view; without one the export
			// throws.
			foreach (var session in sessions)
			{
                // refresh columns, to make sure durations are reflected
                session.Views.OfType<SessionUsage>().First().TimerTicked(this, EventArgs.Empty);
                session.SessionStatements.TimerTicked(this, EventArgs.Empty);
			}

			// Exports every session in the source collection, not only those passing the filters,
			// and names each one through the current profile's translation.
			var result = new JArray(sessions
				.Select(x => new JObject(
					new JProperty("session", Profile.Current.Translate(x.Name)), 
					new JProperty("statementCount", x.StatementCount),
                    new JProperty("queries", new JArray( x.StatementsModel.Statements.Select(y => new JObject(
						new JProperty("isCached", y.IsCached),
						new JProperty("isDdl", y.IsDDL),
						new JProperty("averageDuration", y.Duration.Value),
						new JProperty("formattedSql", y.Text),
						new JProperty("shortSql", y.ShortText),
                        new JProperty("count", FormatAsCommaSeparatedList(y.CountOfRows))
						)))))
					));

			StringWriter stringWriter = new StringWriter();
			result.WriteJson(stringWriter);
			return stringWriter.GetStringBuilder().ToString();
		}

    	/// <summary>
    	/// Joins row counts with a comma and a space, so 3, 10 and 0 become "3, 10, 0".
    	/// </summary>
    	private static string FormatAsCommaSeparatedList(IEnumerable<int> nums)
    	{
    		return string.Join(", ", nums.Select(i => i.ToString()).ToArray());
    	}

    	public XElement Export()
    	{
			// Same refresh as the JSON export, so durations are current before each statement is
			// serialized by ToXml.
			foreach (var session in sessions)
    		{
                // refresh columns, to make sure durations are reflected
                session.Views.OfType<SessionUsage>().First().TimerTicked(this, EventArgs.Empty);
                session.SessionStatements.TimerTicked(this, EventArgs.Empty);
    		}

			return new XElement(Report.Namespace + "sessions",
				sessions
					.Select(x => new XElement(Report.Namespace + "session",
												new XAttribute("name", Profile.Current.Translate(x.Name)),
												new XAttribute("statementCount", x.StatementCount),
												new XElement(Report.Namespace + "queries",
													x.StatementsModel.Statements.Select(y => y.ToXml())))));
    	}
    }
}
