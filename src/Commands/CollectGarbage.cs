/*
 * Forces a full garbage collection of generations 0 through 2 when run.
 */
namespace SolsaVels.Profiler.Client.Commands
{
	public class CollectGarbage : CommandBase
	{
		public override void Execute(object parameter)
		{
			System.GC.Collect(2);
		}
	}
}
