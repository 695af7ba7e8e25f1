/*
 * A start-up command, run through Execute, which returns an integer.
 */
namespace SolsaVels.Profiler.Client.Startup
{
	public interface IStartupCommand
	{
		int Execute();
	}
}
