/*
 * A bindable statement list with one settable selected statement.
 */
using Caliburn.PresentationFramework;

namespace SolsaVels.Profiler.Client.Model
{
	public interface IExposeSelectableStatements
	{
		BindableCollection<IStatementModel> Statements { get; }

		IStatementModel SelectedStatement { get; set; }
	}
}
