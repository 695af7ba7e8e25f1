/*
 * Base of the menu and toolbar commands. CanExecute is true unless a command overrides it, and
 * WPF asks again whenever it suggests a requery, since the answers depend on the parameter and
 * on the selection.
 */
using System;
using System.Windows.Input;

namespace SolsaVels.Profiler.Client.Commands
{
	public abstract class CommandBase : ICommand
	{
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public virtual bool CanExecute(object parameter)
		{
			return true;
		}

		public abstract void Execute(object parameter);
	}
}
