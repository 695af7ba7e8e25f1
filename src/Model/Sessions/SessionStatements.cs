/*
 * Keeps the statements of one session, polled as snapshots, and exposes a filtered and optionally
 * sorted view of them for display, navigation and selection. Update adds a model for each unseen
 * statement id and refreshes existing ones. Any change, or a FiltersChanged event from the filter
 * service, rebuilds the view, updates StatementCount and raises StatementsChanged and a Statements
 * property change. unfilteredStatements holds statements in arrival order, unsortedfilteredView
 * holds the filtered subset in that order, and filteredView holds what is shown. Sort and
 * CancelSorting swap between the last two without refiltering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.Sorting;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public class SessionStatements : PollingBase<IEnumerable<IStatementSnapshot>>, IExposeSelectableStatements, INavigateItems
	{
		/// <summary>
		/// Maps a statement id to its model so a repeated snapshot updates that model instead of
		/// adding a duplicate. Update adds to this and to unfilteredStatements together.
		/// </summary>
		private readonly IDictionary<Guid, IStatementModel> statementsById = new Dictionary<Guid, IStatementModel>();
		private readonly IFilterServiceModel filter;
		private readonly ApplicationModel applicationModel;
		private readonly IList<IStatementModel> unfilteredStatements;
		private readonly Sorter<IStatementModel> sorter;
		private readonly ColumnResolversRegistry<IStatementModel> columnResolvers;
		private IStatementModel selectedStatement;
		private int statementCount;
		/// <summary>
		/// Null until first built. The Statements getter and Sort build it on demand.
		/// </summary>
		private List<IStatementModel> filteredView;
		private List<IStatementModel> unsortedfilteredView;

		public SessionStatements(Guid sessionId,
			IFilterServiceModel filter,
			ApplicationModel applicationModel,
			Func<Guid, IEnumerable<IStatementSnapshot>> getSnapshot)
			: base(getSnapshot, sessionId)
		{
			this.filter = filter;
			this.applicationModel = applicationModel;
			unfilteredStatements = new List<IStatementModel>();
			// Any filter change refilters from the full arrival-ordered list.
			filter.FiltersChanged += delegate { HandleStatementsOrFiltersChanging(); };

			sorter = new Sorter<IStatementModel>();
			columnResolvers = new ColumnResolversRegistry<IStatementModel>();
			// Each resolver yields, for one statement, the named column's value. Sort looks the
			// resolver up by the column name it receives.
			columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortText));
			columnResolvers.Register("RowCount", x => new KeyValuePair<string, object>("RowCount", x.CountOfRows));
			columnResolvers.Register("Duration", x => new KeyValuePair<string, object>("Duration", x.Duration));
			columnResolvers.Register("Alerts", x => new KeyValuePair<string, object>("Alerts", x.Alerts));
			
			CurrentSort = new SortSpecification<IStatementModel>(applicationModel.TrackingService) 
			{ Direction = System.ComponentModel.ListSortDirection.Descending };
		}

		public int StatementCount
		{
			get { return statementCount; }
			private set
			{
				statementCount = value;
				NotifyOfPropertyChange("StatementCount");
			}
		}

		/// <summary>
		/// The whole point of this class
		/// This is the list of statements to show
		/// </summary>
		public BindableCollection<IStatementModel> Statements
		{
			get
			{
				if (filteredView == null)
				{
					BuildFilteredView();
				}

				// A new collection is built over filteredView on every read, so two reads never
				// return the same instance.
				return new BindableCollection<IStatementModel>(filteredView);
			}
		}

		public IStatementModel SelectedStatement
		{
			get
			{
				// With nothing selected, the getter falls back to the first statement in arrival
				// order, not the first one shown. It goes through the setter, so the fallback only
				// applies while IsSelected is true.
				if (selectedStatement == null && unfilteredStatements.Count > 0)
					SelectedStatement = unfilteredStatements[0];

				return selectedStatement;
			}
			set
			{
				// Assignments are ignored while IsSelected is false, so an inactive screen keeps
				// its current selection.
				if (IsSelected == false)
					return;
				if (selectedStatement == value)
					return;
				// IsSelected is cleared on every statement, including filtered-out ones, so only
				// the new selection stays flagged.
				foreach (var statement in unfilteredStatements)
				{
					statement.IsSelected = false;
				}
				selectedStatement = value;
				if (selectedStatement != null)
					selectedStatement.IsSelected = true;
				NotifyOfPropertyChange("SelectedStatement");
			}
		}

		private SortSpecification<IStatementModel> sortSpecification;
		public SortSpecification<IStatementModel> CurrentSort 
		{ 
			get { return sortSpecification; }
			set { sortSpecification = value; }
		}

		private Action<BindableCollection<IStatementModel>> statementsChanged = d => { };

		/// <summary>
		/// Raised when the statements changed
		/// </summary>
		public event Action<BindableCollection<IStatementModel>> StatementsChanged
		{
			add { statementsChanged += value; }
			remove { statementsChanged -= value; }
		}

		protected override void OnActivate()
		{
			applicationModel.TrackingService.Track("Sessions", "Statements");
		}

		public void NextItem()
		{
			SelectedStatement = NavigationManager.GetNext(Statements, SelectedStatement);
		}

		public void PreviousItem()
		{
			SelectedStatement = NavigationManager.GetPrevious(Statements, SelectedStatement);
		}

		/// <summary>
		/// A filter changed or some of the statements changed, set 
		/// the filtered view and handle the change
		/// </summary>
		private void HandleStatementsOrFiltersChanging()
		{
			// The view is rebuilt first so that handlers and bindings reading Statements see the
			// new list.
			BuildFilteredView();

			statementsChanged(Statements);
			NotifyOfPropertyChange("Statements");
		}

		/// <summary>
		/// Filters the statements to build the filtered view
		/// all calls using that filtered view should use it.
		/// </summary>
		private void BuildFilteredView()
		{
			// Filtering always starts from arrival order. When a sort is defined, the result is
			// re-sorted so new statements land in sorted position. For example, with Duration
			// descending, a newly polled slowest statement appears first.
			unsortedfilteredView = unfilteredStatements.Where(x => filter.FilterStatement(x)).ToList();
			filteredView = CurrentSort.IsUndefined ? unsortedfilteredView : sorter.Sort(unsortedfilteredView, CurrentSort);
			
			// This counts the statements shown after filtering, not all statements received.
			StatementCount = filteredView.Count;
		}

		protected override void Update(IEnumerable<IStatementSnapshot> snapshots)
		{
			var changed = false;
			foreach (var statement in snapshots)
			{
				IStatementModel stmtFromLookup;
				// When the id is unknown, TryGetValue leaves stmtFromLookup null, which marks a
				// new statement.
				statementsById.TryGetValue(statement.StatementId, out stmtFromLookup);
				if (stmtFromLookup == null)
				{
					changed = true;
					var statementModel = new StatementModel(applicationModel, statement)
					{
						CanJumpToSession = false//we are right in the only session that this is relevant for
					};
					unfilteredStatements.Add(statementModel);
					statementsById.Add(statement.StatementId, statementModel);
				}
				else
				{
					// The |= keeps changed true once any single statement reports an update.
					changed |= stmtFromLookup.UpdateWith(statement);
				}
			}
			// When nothing was added or updated, the rebuild and every notification are skipped.
			if (changed == false)
				return;

			HandleStatementsOrFiltersChanging();
			
		}

		public void Sort(string columnName)
		{
			if (filteredView == null)
				BuildFilteredView();
			// With no sort active, filteredView is still in arrival order, so it is saved for
			// CancelSorting to restore.
			if (CurrentSort.IsUndefined)
			{
				unsortedfilteredView = filteredView;
			}
			
			CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
			CurrentSort.ColumnName = columnName;
			// This sorts the current view rather than refiltering, so the active filter is kept.
			filteredView = sorter.Sort(filteredView, CurrentSort);
			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("Statements");
			statementsChanged(Statements);
		}

		public void CancelSorting()
		{
			CurrentSort.IsUndefined = true;
			CurrentSort.ColumnName = "";
			// The filtered view saved before sorting is restored, and nothing is refiltered.
			filteredView = unsortedfilteredView;
			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("Statements");
			statementsChanged(Statements);
		}
	}
}
