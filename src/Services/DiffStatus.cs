/*
 * The status that ISessionDiff.GetStatementStatus reports for one compared statement.
 */
namespace SolsaVels.Profiler.Client.Services
{
	public enum DiffStatus
	{
		Matched,
		Added,
		Removed
	}
}
