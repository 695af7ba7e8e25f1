using Caliburn.PresentationFramework;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Services
{
	/// <summary>
	/// The result of comparing two sessions: each statement is Matched, Added or Removed.
	/// </summary>
	public interface ISessionDiff
	{
		string FirstSessionName { get; }

		string SecondSessionName { get; }

		BindableCollection<IStatementModel> Statements { get; }

		DiffStatus GetStatementStatus(IStatementModel statement);
	}
}
