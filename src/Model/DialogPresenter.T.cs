/*
 * Typed dialog presenter: View returns the base view cast to T, which throws when the view is
 * another type.
 */
using SolsaVels.Profiler.Client.Views;

namespace SolsaVels.Profiler.Client.Model
{
	public abstract class DialogPresenter<T> : DialogPresenter where T : IDialogWindow
	{
		protected DialogPresenter(IDialogWindow view) : base(view)
		{
		}

		public new T View
		{
			get { return (T) base.View; }
		}
	}
}
