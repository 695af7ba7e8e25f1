using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Commands
{
	/// <summary>
	/// An implementation of CommandBase :
	/// We wish to clear all the items including the starred ones.
	/// </summary>
	public class ClearWithStarred : CommandBase
	{
		private readonly ApplicationModel model;

		public ClearWithStarred(ApplicationModel model)
		{
			this.model = model;
		}

		/// <inherited />
		public override void Execute(object parameter)
		{
			model.ClearWithStarred();
		}
	}
}
