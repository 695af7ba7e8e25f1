/*
 * Startup command that does nothing and returns exit code 0.
 */
namespace SolsaVels.Profiler.Client.Startup
{
	public class ExitCommand : IStartupCommand
	{
		public int Execute()
		{
			return 0;
		}
	}
}
