/*
 * Keeps the statement's Url line fitting beside the Links panel by estimating how many characters
 * fit and asking the statement model to shorten its Url to that count on every size change and
 * layout pass. It also opens a stack trace frame on double-click and copies parameters from the
 * context menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolsaVels.Profiler.Appender.StackTraces;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Services;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class StatementSummaryView : UserControl
	{
		private const string statementFrom = "Statement from: ";
		private readonly double avgLetterWidth;

		public StatementSummaryView()
		{
			InitializeComponent();
			// Rough average character width, estimated as font size divided by 1.8; a 12-unit font
			// gives about 6.67 per character.
			avgLetterWidth = Url.FontSize/1.8;
		}

		private void HandleClickToOpenStackTrace(object sender, MouseButtonEventArgs e)
		{
			// Only a double-click opens the stack trace explorer; single clicks return at once.
			if (e.ClickCount < 2)
				return;
			var el = (FrameworkElement)sender;
			var frame = (StackTraceFrame)el.DataContext;
			StackTraceExplorer.ShowToUser(frame);
		}

		private void CopyParameters(object sender, RoutedEventArgs e)
		{
			var model = DataContext as StatementModel;
			if (model == null)
				return;
			model.CopyParametersToClipboard();
		}

		private void ControlSizeChanged(object sender, SizeChangedEventArgs e)
		{
			ShortenUrl();
		}

		private void ControlLayoutUpdated(object sender, EventArgs e)
		{
			ShortenUrl();
		}

		private void ShortenUrl()
		{
			var statementModel = DataContext as IStatementModel;
			if (statementModel != null)
			{
				if (!String.IsNullOrEmpty(statementModel.Url))
				{
					double availableSpace = ActualWidth;
					double linksWidth = Links.ActualWidth;

					// Example: width 500 less links 100 leaves 400, which at 6.67 per character is
					// 60 characters; minus the 16 of the prefix gives 44.
					statementModel.ShortenUrl((int)((availableSpace - linksWidth) / avgLetterWidth - statementFrom.Length));
				}
			}
		}
	}
}
