using System.Collections.Generic;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.SessionExplorer
{
	/// <summary>
	/// One entry of the session list: a session, the recent statements or several sessions at once.
	/// </summary>
	public interface ISessionPresenterItem
	{
		string Name { get; }

		IExposeSelectableStatements StatementsModel { get; }

		void Activate();

		void Deactivate();

		/// <summary>
		/// Removes this entry from the list and returns the entry to select instead, or null.
		/// </summary>
		ISessionPresenterItem RemoveFrom(IList<ISessionPresenterItem> items);
	}
}
