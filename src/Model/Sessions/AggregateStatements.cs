/*
 * Shows the statements of one or more sessions as a single list, filtered by the application
 * filter service and sortable by column. Each poll feeds statement snapshots to Update, which adds
 * new models or updates existing ones matched by statement id. Statements is rebuilt on every read
 * from the unfiltered collection. Selection and next/previous navigation work over that filtered,
 * sorted view. The constructor calls DonePolling, so polling runs one round of updates and then
 * stops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Model.Sorting;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public class AggregateStatements : PollingBase<IEnumerable<IStatementSnapshot>>, IExposeSelectableStatements, INavigateItems
	{
        private IStatementModel selectedStatement;
		private readonly ApplicationModel applicationModel;

		public AggregateStatements(
			Func<Guid, IEnumerable<IStatementSnapshot>> getSnapshot, 
			ApplicationModel applicationModel, 
			params Guid[] sessionIds)
			: base(getSnapshot, sessionIds)
		{
            // Descending is the default direction. The constructor sets no column; Sort sets one.
            CurrentSort = new SortSpecification<IStatementModel>(applicationModel.TrackingService) 
            {
                Direction = ListSortDirection.Descending
            };

			unfilteredStatements = new BindableCollection<IStatementModel>();
			DisplayName = "Statements";
			this.applicationModel = applicationModel;
			// Only changes to the unfiltered collection raise StatementsChanged, each time with a
			// freshly filtered and sorted copy. Updating an existing model does not raise it.
			unfilteredStatements.CollectionChanged += (sender, args) => statementsChanged(Statements);

			sorter = new Sorter<IStatementModel>();

			// Maps the column names that Sort accepts to a key and value read from each statement
			// model.
			columnResolvers = new ColumnResolversRegistry<IStatementModel>();

			columnResolvers.Register("ShortSql",
									 x => new KeyValuePair<string, object>("ShortSql", x.ShortText));

			columnResolvers.Register("RowCount",
									 x => new KeyValuePair<string, object>("RowCount", x.CountOfRows));

			columnResolvers.Register("Duration",
									 x => new KeyValuePair<string, object>("Duration", x.Duration));

			columnResolvers.Register("Alerts",
									 x => new KeyValuePair<string, object>("Alerts", x.Alerts));

			DonePolling();
		}

		public BindableCollection<IStatementModel> Statements
		{
			get
			{
                // Each read builds a new collection, so a caller holding an earlier one does not
                // see later filtering, sorting or polling changes.
                var filtered = unfilteredStatements.Where(x => applicationModel.FilterService.FilterStatement(x));

                if (CurrentSort.IsUndefined)
                {
                    return new BindableCollection<IStatementModel>(filtered);
                }
 
                return new BindableCollection<IStatementModel>(sorter.Sort(filtered.ToList(), CurrentSort));
 
			}
		}

		public IStatementModel SelectedStatement
		{
			get
			{
				// When nothing is selected yet, the first visible statement is selected on read,
				// which also runs the setter and its notification.
				if (selectedStatement == null && Statements.Count > 0)
					SelectedStatement = Statements[0];
				return selectedStatement;
			}
			set
			{
				if (ReferenceEquals(selectedStatement, value))
					return;

				// Only statements that pass the current filter are cleared. Assigning the same
				// instance again returns earlier without any change.
				foreach (var statementModel in Statements)
				{
					statementModel.IsSelected = false;
				}

				selectedStatement = value;

				if (selectedStatement != null)
					selectedStatement.IsSelected = true;

				NotifyOfPropertyChange("SelectedStatement");
			}
		}

        SortSpecification<IStatementModel> currentSort;
        public SortSpecification<IStatementModel> CurrentSort
        {
            get { return currentSort; }
            set
            {
                currentSort = value;
            }
        }

		/// <summary>
		/// Starts with an empty handler, so it can be invoked without a null check.
		/// </summary>
		private Action<BindableCollection<IStatementModel>> statementsChanged =
			(statements) => { };

		public event Action<BindableCollection<IStatementModel>> StatementsChanged
		{
			add { statementsChanged += value; }
			remove { statementsChanged -= value; }
		}

		#region INavigateItems Members

		public void NextItem()
		{
			SelectedStatement = NavigationManager.GetNext<IStatementModel>(Statements, SelectedStatement);
		}

		public void PreviousItem()
		{
			SelectedStatement = NavigationManager.GetPrevious<IStatementModel>(Statements, SelectedStatement);
		}

		#endregion

		protected override void Update(IEnumerable<IStatementSnapshot> snapshots)
		{
			// Set for any snapshot, new or updated, so Statements is re-announced whenever the
			// poll returned anything.
			var anyNew = false;
			IStatementModel statementModel;
			foreach (var statementSnapshot in snapshots)
			{
				anyNew = true;
				statementModel = unfilteredStatements.Where(model => model.Id == statementSnapshot.StatementId).FirstOrDefault();
				if (statementModel == null)
				{
					// New statements cannot jump to their session from this aggregate view.
					unfilteredStatements.Add(
						new StatementModel(applicationModel, statementSnapshot) 
						{ 
							CanJumpToSession = false 
						});
				}
				else
				{
					statementModel.UpdateWith(statementSnapshot);
				}
			}

            if (anyNew) NotifyOfPropertyChange("Statements");
		}

		protected override void OnActivate()
		{
			applicationModel.TrackingService.Track("Sessions", "Aggregate Sessions");
		}

		public void Sort(string columnName)
		{
            // The resolver comes from the registry built in the constructor, and the direction
            // stays as it is.
            CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
            CurrentSort.ColumnName = columnName;

			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("Statements");
			statementsChanged(Statements);
		}

		private readonly BindableCollection<IStatementModel> unfilteredStatements;
		private readonly Sorter<IStatementModel> sorter;
		private readonly ColumnResolversRegistry<IStatementModel> columnResolvers;
	}
}
