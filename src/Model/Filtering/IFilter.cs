/*
 * Contract for a filter: whether it is valid and active, with separate pass checks for a
 * statement, an open session and a closed session.
 */
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	public interface IFilter
	{
		bool IsValid { get; }
		bool IsActive { get; }
		bool IsValidStatement(IFilterableStatementSnapshot snapshot);
		bool IsValidOpenSession(IFilterableSessionSnapshot snapshot);
		bool IsValidClosedSession(IFilterableSessionSnapshot snapshot);
	}
}
