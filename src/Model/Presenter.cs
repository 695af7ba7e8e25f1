/*
 * Base view-model with change notification and an attached view. Assigning a non-null View makes
 * this presenter the view's DataContext, so its bindings resolve against the presenter.
 */
using Caliburn.Core;
using System.Windows;

namespace SolsaVels.Profiler.Client.Model
{
	public abstract class Presenter : PropertyChangedBase
	{
		private FrameworkElement _view;

		public abstract string Name { get; }

		public abstract void Clear();

		public FrameworkElement View
		{
			get { return _view; }
			set
			{
				_view = value;
				if(_view!=null)
					_view.DataContext = this;
				NotifyOfPropertyChange(() => View);
			}
		}
	}
}
