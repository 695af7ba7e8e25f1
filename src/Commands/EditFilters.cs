/*
 * Records a tracking event, then opens the filter editor as a modal dialog. The editor receives
 * the shared tracking and filter services and the service locator given at construction.
 */
using SolsaVels.Profiler.Client.Model;
using Microsoft.Practices.ServiceLocation;

namespace SolsaVels.Profiler.Client.Commands
{
	public class EditFilters : CommandBase
	{
		private readonly ApplicationModel model;
		private readonly IServiceLocator serviceLocator;

		public EditFilters(ApplicationModel model, IServiceLocator serviceLocator)
		{
			this.model = model;
			this.serviceLocator = serviceLocator;
		}

		public override void Execute(object parameter)
		{
			model.TrackingService.Track("Filtering", "Edit");
			var results=new Model.Filtering.EditFiltersPresenter(new Views.Filtering.EditFiltersView(), model.TrackingService, model.FilterService, serviceLocator);
			results.ShowDialog();
		}
	}
}
