using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Commands
{
	/// <summary>
	/// An implementation of CommandBase :
	/// We wish to clear all the items except the selected one.
	/// </summary>
	public class ClearAllButSelected : CommandBase
    {
        private readonly ApplicationModel model;

        public ClearAllButSelected(ApplicationModel model)
        {
            this.model = model;
        }

        /// <inherited />
        public override void Execute(object parameter)
        {
            model.ClearAllButSelected();
        }
    }
}
