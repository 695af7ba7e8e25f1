/*
 * The session list beside the selected session's views and the selected statement's details. A
 * change of selection in the session list or in a statement list goes through the SelectSessions
 * and SelectSessionStatements commands, so that several sessions or statements can be chosen at
 * once; a list cleared by a refresh leaves the selection as it is. The session commands that are
 * not ICommands (rename, separator, remove, compare) are resolved by their key and run when they
 * can.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using SolsaVels.Profiler.Client.Commands;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class SessionPresenterView : UserControl
	{
		public SessionPresenterView()
		{
			InitializeComponent();
		}

		private void SessionsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (SessionsList.SelectedItems.Count == 0)
				return;
			ServiceLocator.Current.GetInstance<SelectSessions>("SelectSessions")
				.Execute((SessionPresenter)DataContext, SessionsList.SelectedItems);
		}

		private void StatementsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var list = (ListView)sender;
			if (list.SelectedItems.Count == 0)
				return;
			ServiceLocator.Current.GetInstance<SelectSessionStatements>("SelectSessionStatements")
				.Execute((IExposeSelectableStatements)list.DataContext, list.SelectedItems);
		}

		private void StarColorClick(object sender, RoutedEventArgs e)
		{
			var colorItem = (MenuItem)e.OriginalSource;
			ServiceLocator.Current.GetInstance<SessionStarColor>("SessionStarColor")
				.Execute(((MenuItem)sender).DataContext, colorItem.DataContext);
		}

		private void SessionCommandClick(object sender, RoutedEventArgs e)
		{
			var command = ServiceLocator.Current.GetInstance<object>((string)((MenuItem)sender).Tag);
			var type = command.GetType();
			if ((bool)type.GetMethod("CanExecute", Type.EmptyTypes).Invoke(command, null))
				type.GetMethod("Execute", Type.EmptyTypes).Invoke(command, null);
		}

		private void AlertHelpClick(object sender, RoutedEventArgs e)
		{
			var alert = (StatementAlert)((FrameworkElement)sender).DataContext;
			ServiceLocator.Current.GetInstance<ApplicationModel>().OpenHelpTopic(alert.HelpTopic);
		}

		private void IgnoreAlertClick(object sender, RoutedEventArgs e)
		{
			var alert = (StatementAlert)((FrameworkElement)sender).DataContext;
			((StatementModel)((FrameworkElement)sender).Tag).IgnoreAlert(alert);
		}
	}
}
