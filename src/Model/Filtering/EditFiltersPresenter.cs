/*
 * Dialog presenter for editing the filter list. ShowDialog copies the service's filters into a
 * fresh Filters collection, and the dialog adds, removes and clears entries there. Apply then
 * hands the collection back to the filter service and persists it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Extensions;
using SolsaVels.Profiler.Client.Tracking;
using SolsaVels.Profiler.Client.Views;
using Microsoft.Practices.ServiceLocation;
using Caliburn.PresentationFramework.Filters;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[CLSCompliant(false)]
	public class EditFiltersPresenter : DialogPresenter
	{
		private readonly IFilterServiceModel filterService;
		private readonly IServiceLocator serviceLocator;
		private readonly ITrackingService trackingService;

		public EditFiltersPresenter(IDialogWindow view, ITrackingService trackingService, IFilterServiceModel filterService, IServiceLocator serviceLocator)
			: base(view)
		{
			this.trackingService = trackingService;
			this.filterService = filterService;
			this.serviceLocator = serviceLocator;
		}

		private Type filterTypeToAdd;
		public Type FilterTypeToAdd
		{
			get { return filterTypeToAdd; }
			set { filterTypeToAdd = value; NotifyOfPropertyChange("FilterTypeToAdd"); }
		}

		/// <summary>
		/// This stays null until ShowDialog runs, so the members that read it need that call first.
		/// </summary>
		public ObservableCollection<IFilter> Filters { get; private set; }

		public bool HasInvalidFilter
		{
			get
			{
				return Filters.Any(x => x.IsValid == false);
			}
		}

		public bool HasNoFilters
		{
			get { return Filters.Count < 1; }
		}

		public override bool? ShowDialog()
		{
			// The collection is new each time the dialog is shown, but it holds the same filter
			// objects that the service returned.
			Filters = new ObservableCollection<IFilter>();
			// Count changes raise HasNoFilters here, while HasInvalidFilter is raised by hand
			// after each add, remove and clear.
			Filters.CollectionChanged += ((s, e) => NotifyOfPropertyChange("HasNoFilters"));
			foreach (var filter in filterService.Filters)
			{
				trackingService.Track("Filtering", "Usage", filter.GetType().Name.MakeStatementFromPascalCase());
				Filters.Add(filter);
			}
			return base.ShowDialog();
		}

		public bool CanAddFilter()
		{
			return FilterTypeToAdd != null;
		}

		/// <summary>
		/// Caliburn enables this action only while CanAddFilter returns true and checks again when
		/// FilterTypeToAdd changes. The new instance comes from the service locator by the chosen
		/// type.
		/// </summary>
		[Preview("CanAddFilter"), Dependencies("FilterTypeToAdd")]
		public void AddFilter()
		{
			var filter = (IFilter)serviceLocator.GetInstance(FilterTypeToAdd);
			Filters.Add(filter);
			NotifyOfPropertyChange("HasInvalidFilter");
		}

		public void Apply()
		{
			filterService.Filters = Filters;
			filterService.PersistFilters();
		}

		public void RemoveFilter(IFilter filter)
		{
			Filters.Remove(filter);
			NotifyOfPropertyChange("HasInvalidFilter");
		}

		public bool CanClearFilters()
		{
			return Filters.Count > 0;
		}

		[Dependencies("Filters.Count"), Preview("CanClearFilters")]
		public void ClearFilters()
		{
			Filters.Clear();
			NotifyOfPropertyChange("HasInvalidFilter");
		}
	}
}
