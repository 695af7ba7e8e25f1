/*
 * Base for presenters that own a dialog window. The window is bound to the presenter as its data
 * context, and showing, closing and disposing are forwarded to that window.
 */
using System;
using Caliburn.Core;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.Client.Views;

namespace SolsaVels.Profiler.Client.Model
{
	public abstract class DialogPresenter : PropertyChangedBase, IDisposable
	{
		private readonly IDialogWindow _view;
		private string _title;

		protected DialogPresenter(IDialogWindow view)
		{
			_view = view;
			// Binding expressions in the window resolve against the presenter because of this
			// assignment.
			_view.DataContext = this;
		}

		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				_view.Title = _title;
				NotifyOfPropertyChange(()=>Title);
			}
		}

		public IDialogWindow View
		{
			get 
			{
				return _view;
			}
		}

		public virtual bool? ShowDialog()
		{
			return _view.ShowDialog();
		}

		public void Close(bool result)
		{
			_view.Close(result);
		}

		public virtual void Dispose()
		{
			_view.Dispose();
		}
	}
}
