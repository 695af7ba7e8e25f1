/*
 * Polls the entity snapshots of one session and keeps one EntityModel per entity name, updating
 * identifier lists in place. It also tracks a single selected entity for next/previous navigation.
 * The empty-state flag stays false until the first snapshot has been applied, so the view does not
 * report an empty session before any poll has returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public class SessionEntities : PollingBase<IEnumerable<IEntitySnapshot>>, INavigateItems
	{
		private readonly ITrackingService trackingService;
		private EntityModel selectedItem;
		private bool updated;

		public SessionEntities(Guid sessionId, ITrackingService trackingService, Func<Guid, IEnumerable<IEntitySnapshot>> getSnapshot)
			: base(getSnapshot, sessionId)
		{
			this.trackingService = trackingService;
			EntityModels = new ObservableCollection<EntityModel>();
		}

		public ObservableCollection<EntityModel> EntityModels { get; set; }

		public bool DoesNotHaveEntities
		{
			get { return updated && EntityModels.Count < 1; }
		}

		public EntityModel SelectedItem
		{
			get { return selectedItem; }
			set
			{
				// Clears the flag on the previous item before setting it on the new one, so at
				// most one model is marked selected through this property.
				if (selectedItem != null)
					selectedItem.IsSelected = false;
				selectedItem = value;
				if (selectedItem != null)
					selectedItem.IsSelected = true;
			}
		}

		public void NextItem()
		{
			SelectedItem = NavigationManager.GetNext(EntityModels, SelectedItem);
		}

		public void PreviousItem()
		{
			SelectedItem = NavigationManager.GetPrevious(EntityModels, SelectedItem);
		}

		protected override void OnActivate()
		{
			trackingService.Track("Sessions", "Entities");
		}

		protected override void Update(IEnumerable<IEntitySnapshot> snapshots)
		{
			foreach (var entitySnapshot in snapshots)
			{
				// Entities are matched by name: a new name adds a model, and a known name gets a
				// copy of the new identifiers. Models whose names are missing from later snapshots
				// are kept.
				var model = EntityModels.Where(x => x.Name == entitySnapshot.Name)
				    .FirstOrDefault();
				if (model == null)
				{
				    EntityModels.Add(new EntityModel(entitySnapshot));
				}
				else
				{
					model.Identifiers = new List<string>(entitySnapshot.Identifiers);
				}
			}
			updated = true;
            NotifyOfPropertyChange("DoesNotHaveEntities");
		}
	}
}
