/*
 * Keeps a rolling list of the most recent statements read from the backend on each timer tick. It
 * exposes a filtered, optionally sorted view of that list for binding, selection and next/previous
 * navigation. The raw collection is the only stored list. The visible list, the counts and the
 * warning flags are all derived from it on read, so every change to the raw list or to the filters
 * is pushed out through property notifications and the StatementsChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.Sorting;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.SessionExplorer;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public class RecentStatements : PollingBase, ISessionPresenterItem, IExposeSelectableStatements, INavigateItems
	{
		private IStatementModel selectedStatement;
		/// <summary>
		/// Holds every polled statement, oldest first, capped at MaxStatements; everything shown is
		/// derived from it through the filter and the sort.
		/// </summary>
		private readonly ObservableCollection<IStatementModel> unfilteredStatements;
		private readonly IBackendBridge backend;
		private readonly IFilterServiceModel filter;
		private readonly Sorter<IStatementModel> sorter;
		private readonly ColumnResolversRegistry<IStatementModel> columnResolvers;
		private readonly ApplicationModel applicationModel;
		public DateTime? Duration { get; set; }
		public Uri Url { get; set; }
		/// <summary>
		/// Starts as a no-op delegate so RaiseNotifications can invoke it without a null check,
		/// even when no handler has subscribed.
		/// </summary>
		private Action<BindableCollection<IStatementModel>> statementsChanged = d => { };
		private const int MaxStatements = 100;

		public RecentStatements(IBackendBridge backend, IFilterServiceModel filter, ApplicationModel applicationModel)
		{
			DisplayName = "Statements";
			this.backend = backend;
			this.applicationModel = applicationModel;
			this.filter = filter;
			unfilteredStatements = new ObservableCollection<IStatementModel>();

			// Any change to the raw list, and any filter change, re-announces the derived
			// properties, because they are computed on read and bindings would otherwise keep
			// stale values.
			unfilteredStatements.CollectionChanged += (s, e) => RaiseNotifications();
			filter.FiltersChanged += (s, e) => RaiseNotifications();

			sorter = new Sorter<IStatementModel>();
			columnResolvers = new ColumnResolversRegistry<IStatementModel>();
			columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortText));
			columnResolvers.Register("RowCount", x => new KeyValuePair<string, object>("RowCount", x.CountOfRows));
			columnResolvers.Register("Duration", x => new KeyValuePair<string, object>("Duration", x.Duration));
			columnResolvers.Register("Alerts", x => new KeyValuePair<string, object>("Alerts", x.Alerts));

			// Starts descending with no column chosen; Sort and CancelSorting later change this
			// same instance.
			CurrentSort = new SortSpecification<IStatementModel>(applicationModel.TrackingService)
			{
				Direction = ListSortDirection.Descending
			};
			CanBeStarred = false;
		}

		public ObservableCollection<IStatementModel> UnfilteredStatements
		{
			get { return unfilteredStatements; }
		}

		public bool HasSuggestions
		{
			get { return Statements.Any(x => x.HasSuggestions); }
		}

		public bool HasWarnings
		{
			get { return Statements.Any(x => x.HasWarnings); }
		}

		public int StatementCount
		{
			// Transaction entries are listed among the statements but are left out of this count.
			get { return Statements.Where(x => x.IsTransaction == false).Count(); }
		}

		protected override void OnActivate()
		{
			applicationModel.TrackingService.Track("Main", "Recent Statements");
		}

		public BindableCollection<IStatementModel> Statements
		{
			get
			{
			    // Rebuilt on every read: the filter is applied to the raw list, then the result is
			    // sorted only when a sort is defined, so each access returns a new collection
			    // instance.
			    IEnumerable<IStatementModel> filtered = unfilteredStatements.Where(x => filter.FilterStatement(x));

                if (CurrentSort.IsUndefined) {
                    return new BindableCollection<IStatementModel>(filtered);
                }

			    return new BindableCollection<IStatementModel>(sorter.Sort(filtered.ToList(), CurrentSort));
			}
		}

		public SortSpecification<IStatementModel> CurrentSort { get; set; }

		public IStatementModel SelectedStatement
		{
			get
			{
				// With nothing chosen, the first visible statement is selected through the setter;
				// if this view is not itself selected, the setter ignores it and null is returned.
				if (selectedStatement == null && Statements.Count > 0)
					SelectedStatement = Statements[0];
				return selectedStatement;
			}
			set
			{
				if (IsSelected == false)
					return;
				if (selectedStatement == value)
					return;
				// Clears the flag only on statements that pass the current filter; a statement
				// hidden by the filter keeps whatever flag it had.
				foreach (var item in Statements)
				{
					item.IsSelected = false;
				}
				selectedStatement = value;
				if (selectedStatement != null)
					selectedStatement.IsSelected = true;
				NotifyOfPropertyChange("SelectedStatement");
			}
		}

		public event Action<BindableCollection<IStatementModel>> StatementsChanged
		{
			add { statementsChanged += value; }
			remove { statementsChanged -= value; }
		}

		public string Name
		{
			get { return "Recent Statements"; }
		}

		/// <summary>
		/// This presenter item has a single view, itself; setting CurrentView has no effect, and
		/// RemoveFrom leaves the list untouched and returns null.
		/// </summary>
		public IList<PollingBase> Views
		{
			get { return new List<PollingBase> { this }; }
		}

		public PollingBase CurrentView
		{
            get { return this; }
            set { }
		}

		public IExposeSelectableStatements StatementsModel
		{
			get { return this; }
		}

		public DateTime Timestamp
		{
			// Reports the current clock time on each read rather than a stored value.
			get { return DateTime.Now; }
		}

		public ISessionPresenterItem RemoveFrom(IList<ISessionPresenterItem> items)
		{
			return null;
		}

		public bool CanBeStarred { get; set; }

		public void NextItem()
		{
			SelectedStatement = NavigationManager.GetNext(Statements, SelectedStatement);
		}

		public void PreviousItem()
		{
			SelectedStatement = NavigationManager.GetPrevious(Statements, SelectedStatement);
		}

		public void Clear()
		{
			unfilteredStatements.Clear();
			// The field is reset directly, bypassing the setter, so no SelectedStatement
			// notification is raised; the next read of SelectedStatement selects the first visible
			// statement again.
			selectedStatement = null;
		}

		public override void TimerTicked(object sender, EventArgs e)
		{
			bool anyChanged = false;
			foreach (var statementSnapshot in backend.GetRecentStatements())
			{
				// Snapshots are matched to existing models by statement id; a known id is updated
				// in place, and UpdateWith's result says whether anything changed.
				var existing = unfilteredStatements.FirstOrDefault(x => x.Id == statementSnapshot.StatementId);
				if (existing != null)
				{
					anyChanged |= existing.UpdateWith(statementSnapshot);
				}
				else
				{
					anyChanged = true;
					unfilteredStatements.Add(new StatementModel(applicationModel, statementSnapshot) { CanJumpToSession = true });
					// Drops the oldest entry once the cap is passed, so the 101st new statement
					// pushes out index 0. Each Add and RemoveAt also fires CollectionChanged,
					// which raises notifications on its own.
					if (unfilteredStatements.Count > MaxStatements)
					{
						unfilteredStatements.RemoveAt(0);
					}
				}
			}
			// Covers ticks where only existing statements changed, since in-place updates do not
			// fire CollectionChanged.
			if (anyChanged)
			{
				RaiseNotifications();
			}
		}

	    private void RaiseNotifications()
	    {
	        NotifyOfPropertyChange("HasSuggestions");
	        NotifyOfPropertyChange("HasWarnings");
	        NotifyOfPropertyChange("StatementCount");
	        NotifyOfPropertyChange("Statements");
	        // Subscribers receive a freshly filtered and sorted copy, not the raw list.
	        statementsChanged(Statements);
	    }

	    public void Sort(string columnName)
	    {
	        // The name picks one of the resolvers registered in the constructor (ShortSql,
	        // RowCount, Duration, Alerts); the Statements notification makes bindings re-read the
	        // list and so re-sort it.
	        CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
	        CurrentSort.ColumnName = columnName;
	        NotifyOfPropertyChange("CurrentSort");
	        NotifyOfPropertyChange("Statements");
	    }

	    public void CancelSorting()
	    {
	        // Marks the sort as undefined, so Statements falls back to the filtered list in
	        // polling order.
	        CurrentSort.IsUndefined = true;
	        CurrentSort.ColumnName = "";
	        NotifyOfPropertyChange("CurrentSort");
	        NotifyOfPropertyChange("Statements");
	    }

	    public bool HasSeparator
	    {
	        get { return false; }
	    }
	}
}
