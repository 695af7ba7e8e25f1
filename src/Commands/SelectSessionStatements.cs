/*
 * Turns a list of selected grid items into the one selected statement of a model that exposes
 * selectable statements. Execute keeps only statement models, orders them by their position in the
 * model's Statements list, and hands them to SetSelectedStatements. That method unroots the
 * previous selection and records the selection size with the tracking service. It then clears the
 * selection, sets the single statement, or builds one combined statement for a multi-selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Commands
{
	public class SelectSessionStatements
	{
		private readonly ApplicationModel applicationModel;

		public SelectSessionStatements(ApplicationModel applicationModel)
		{
			this.applicationModel = applicationModel;
		}

		public void Execute(IExposeSelectableStatements model, IList selectedItems)
		{
			// OfType drops items that are not statement models. Items missing from
			// model.Statements get IndexOf's -1, so they sort ahead of the rest.
			var selectedStatements = selectedItems.OfType<IStatementModel>()
									.OrderBy(x => GetStatementIndex(model, x));
			SetSelectedStatements(model, selectedStatements.ToArray());
		}

		public int GetStatementIndex(IExposeSelectableStatements model, IStatementModel statementModel)
		{
			return model.Statements.IndexOf(statementModel);
		}

		public void SetSelectedStatements(IExposeSelectableStatements model, IStatementModel[] selection)
		{
			// The old selection is unrooted before any replacement, even when the new selection is
			// empty.
			if (model.SelectedStatement != null)
				model.SelectedStatement.UnrootStatement();
			applicationModel.TrackingService.Track("Main", "Selection", "Statements",selection.Length);
			switch (selection.Length)
			{
				case 0:
					model.SelectedStatement = null;
					break;
				case 1:
					model.SelectedStatement = selection[0];
					break;
				default:
					if (selection.Length > 1)
					{
						// Two or more statements are merged into a synthetic statement through the
						// StatementsExtensions Aggregate overloads. Text fields are joined under
						// numbered headers, durations are summed and row counts are summed by
						// position. The merged statement cannot be executed or jump to a session,
						// and it keeps the originals as Children.
						model.SelectedStatement = new StatementModel(applicationModel, new StatementSnapshot{
                    FormattedSql = selection.Aggregate(x => x.Text),
                    ShortSql = selection.Aggregate(x => x.ShortText),
					RawSql = selection.Aggregate(x => x.RawSql),
	                CanExecuteQuery = false,
                    IsSelectStatement = false,
                    Url = selection[0].Url,
                    Alerts = new AlertInformation[0],
					Duration =  selection.Aggregate(x => x.Duration),
					CountOfRows = selection.Aggregate(x=> x.CountOfRows),
					})
						{
							CanJumpToSession = false,
							Children = selection,
							MultiSelection = true
						};
						// This runs after the assignment because a setter such as
						// SessionStatements' clears IsSelected on its statements. Each original
						// therefore stays highlighted while SelectedStatement holds the merged
						// one.
						foreach (var statement in selection)
						{
							statement.IsSelected = true;
						}
					}
					break;
			}
		}
	}
}
