using SolsaVels.Profiler.Client.SessionExplorer;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	/// <summary>
	/// A selection that can be compared when it holds exactly two sessions.
	/// </summary>
	public interface IDiffableSelection
	{
		bool CanDiff { get; }

		ISessionPresenterItem First { get; }

		ISessionPresenterItem Second { get; }
	}
}
