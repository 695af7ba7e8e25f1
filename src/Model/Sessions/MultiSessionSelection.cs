/*
 * Several sessions selected at once. Their statements are shown together through one
 * AggregateStatements, and the first two can be compared when exactly two are selected.
 */
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.SessionExplorer;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public class MultiSessionSelection : ISessionPresenterItem, IDiffableSelection
	{
		private readonly SessionModel[] sessions;
		private readonly AggregateStatements statements;

		public MultiSessionSelection(IBackendBridge backend, SessionModel[] sessions, ApplicationModel applicationModel)
		{
			this.sessions = sessions;
			// One AggregateStatements over all the selected session ids, fed by the backend's
			// statement snapshot lookup.
			statements = new AggregateStatements(backend.GetStatementSnapshots, applicationModel,
				sessions.Select(x => x.Id).ToArray());
		}

		public string Name
		{
			// Session names joined with a comma and a space: sessions a and b give "a, b".
			get { return string.Join(", ", sessions.Select(x => x.Name).ToArray()); }
		}

		public IExposeSelectableStatements StatementsModel
		{
			get { return statements; }
		}

		public bool CanDiff
		{
			get { return sessions.Length == 2; }
		}

		/// <summary>
		/// First and Second index the array directly and throw IndexOutOfRangeException when too
		/// few sessions are selected, so check CanDiff first.
		/// </summary>
		public ISessionPresenterItem First
		{
			get { return sessions[0]; }
		}

		public ISessionPresenterItem Second
		{
			get { return sessions[1]; }
		}

		public void Activate()
		{
			statements.Activate();
		}

		public void Deactivate()
		{
			statements.Deactivate();
		}

		/// <summary>
		/// Removes each session from the list in order and returns the entry chosen by the last
		/// removal; an empty selection returns null.
		/// </summary>
		public ISessionPresenterItem RemoveFrom(IList<ISessionPresenterItem> items)
		{
			ISessionPresenterItem next = null;
			foreach (var session in sessions)
			{
				next = session.RemoveFrom(items);
			}
			return next;
		}
	}
}
