/*
 * Turns a list selection into the presenter's selected session. Items are sorted by their position
 * in the presenter's Items. Then nothing, the single item, or a multi-session wrapper is stored.
 */
using System;
using System.Collections;
using System.Linq;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.SessionExplorer;

namespace SolsaVels.Profiler.Client.Commands
{
    public class SelectSessions
    {
    	private IBackendBridge backendBridge;
    	private readonly ApplicationModel applicationModel;

    	public SelectSessions(IBackendBridge backendBridge,ApplicationModel applicationModel)
    	{
    		this.backendBridge = backendBridge;
    		this.applicationModel = applicationModel;
    	}

    	public void Execute(SessionPresenter model,IList selectedItems)
    	{
    		// Example: items picked at positions 5 then 2 come out as 2, 5, so click order never
    		// matters.
    		var orderedItems = from item in selectedItems.OfType<ISessionPresenterItem>()
    		                   orderby GetStatementIndex(model, item)
    		                   select item;
    		SetSelectedSessions(model,
								orderedItems.ToArray());
    	}

    	/// <summary>
    	/// Items not found in Items give -1 and sort before all others.
    	/// </summary>
    	public int GetStatementIndex( SessionPresenter model,ISessionPresenterItem statementModel)
    	{
    		return model.Items.IndexOf(statementModel);
    	}

    	public void SetSelectedSessions(SessionPresenter model,ISessionPresenterItem[] selection)
    	{
			applicationModel.TrackingService.Track("Main", "Selection", "Sessions", selection.Length);
    		switch (selection.Length)
    		{
    			case 0:
    				model.SelectedSession = null;
    				break;
				case 1:
					model.SelectedSession = selection[0];
    				break;
    			// Only items that are SessionModel go into the MultiSessionSelection, but every
    			// selected item is activated.
    			default:
    				if (selection.Length > 1)
    				{
						var sessions = selection.OfType<SessionModel>().ToArray();
    					model.SelectedSession = new MultiSessionSelection(backendBridge, sessions,applicationModel);
    					foreach (var item in selection)
    					{
    						item.Activate();
    					}
    				}
    				break;
    		}
    	}
    }
}
