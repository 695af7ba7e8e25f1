/*
 * Wraps a list of statement models for binding. It holds a title that includes the item count, a
 * selected statement that notifies on change, and an event that re-raises any collection change
 * with the collection itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Caliburn.Core;
using Caliburn.PresentationFramework;

namespace SolsaVels.Profiler.Client.Model
{
	public class StatementsCollection : PropertyChangedBase, IExposeSelectableStatements
	{
		private IStatementModel selectedStatement;

		public BindableCollection<IStatementModel> Statements
		{
			get;
			set;
		}

	    public string DisplayName
	    {
	        get;
	        set;
	    }

		public IStatementModel SelectedStatement
		{
			get { return selectedStatement; }
			set 
			{
				selectedStatement = value;
				NotifyOfPropertyChange("SelectedStatement");
			}
		}

        public event Action<BindableCollection<IStatementModel>> StatementsChanged = delegate { };
        public int StatementsCount
        {
            get { return Statements.Count; }
        }


        public StatementsCollection(string name, IEnumerable<IStatementModel> statementModels)
        {
            Statements = new BindableCollection<IStatementModel>(statementModels);
            // The count is fixed into the title at construction: name "Session" with 3 statements
            // gives "Session ( 3 )", and later changes don't update it.
            DisplayName = name + " ( " + Statements.Count + " )";
            // Starts with the first statement selected, or null when the list is empty.
            SelectedStatement = Statements.FirstOrDefault();
            Statements.CollectionChanged +=
                (sender, args) => StatementsChanged(Statements);
        }
	}
}
