/*
 * Polls a usage snapshot for one session and exposes its duration, entities loaded and per-alert
 * occurrence counts for display. Update copies the snapshot's values and re-sorts the alerts when
 * a sort is defined. Sort and CancelSorting switch aggregatedAlerts between a sorted rebuild and
 * the snapshot's own dictionary, which is kept in unsortedAlerts. Url and Timestamp are read from
 * the owning session model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model.Sorting;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public class SessionUsage : PollingBase<ISessionUsageSnapshot>
	{
		private readonly SessionModel session;
		private readonly ITrackingService trackingService;

		public SessionUsage(SessionModel session, ITrackingService trackingService, Func<Guid, ISessionUsageSnapshot> getSnapshot)
			: base(getSnapshot, session.Id)
		{
			this.session = session;
			this.trackingService = trackingService;
			sorter = new Sorter<KeyValuePair<AlertInformation, int>>();
			columnResolvers = new ColumnResolversRegistry<KeyValuePair<AlertInformation, int>>();
			// The Count column sorts by how many times an alert occurred, and the Alerts column
			// sorts by alert title.
			columnResolvers.Register("Count", x => new KeyValuePair<string, object>("Count", x.Value));
			columnResolvers.Register("Alerts", x => new KeyValuePair<string, object>("Alerts", x.Key.Title));

			CurrentSort = new SortSpecification<KeyValuePair<AlertInformation, int>>(trackingService)
			{ Direction = System.ComponentModel.ListSortDirection.Descending };
		}

		public string OpenedAtText
		{
			// Both placeholders format the same Timestamp. The first gives 12-hour time with five
			// fractional-second digits and AM/PM, and the second gives weekday, month name, day
			// and year.
			get { return string.Format(Profile.Current.Translate("This [[session]] was opened at {0:hh:mm:ss.fffff tt} on {0:dddd, MMMM dd, yyyy}."), Timestamp); }
		}

		private TimeSpan duration;
		public TimeSpan Duration
		{
			get { return duration; }
			set
			{
				duration = value;
				NotifyOfPropertyChange("Duration");
			}
		}

		private int entitiesLoaded;
		public int EntitiesLoaded
		{
			get { return entitiesLoaded; }
			set
			{
				entitiesLoaded = value;
				NotifyOfPropertyChange("EntitiesLoaded");
			}
		}

		private IDictionary<AlertInformation, int> aggregatedAlerts;
		private readonly Sorter<KeyValuePair<AlertInformation, int>> sorter;
		private readonly ColumnResolversRegistry<KeyValuePair<AlertInformation, int>> columnResolvers;
		private IDictionary<AlertInformation, int> unsortedAlerts;

		public IEnumerable<AggregatedAlertInformation> AggregatedAlerts
		{
			// New wrappers are built on each enumeration, in the order of aggregatedAlerts.
			get { return aggregatedAlerts.Select(pair => new AggregatedAlertInformation(pair)); }
		}

		public int TotalNumberOfAlerts
		{
			// Sums the per-alert counts. For example, alerts counted 3 and 2 give 5.
			get { return AggregatedAlerts.Sum(x => x.Count); }
		}

		public string Url
		{
			get { return session.Url; }
		}

		public DateTime Timestamp
		{
			get { return session.Timestamp; }
		}

		private SortSpecification<KeyValuePair<AlertInformation, int>> sortSpecification;
		public SortSpecification<KeyValuePair<AlertInformation, int>> CurrentSort
		{
			get { return sortSpecification; }
			set { sortSpecification = value; }
		}

		protected override void Update(ISessionUsageSnapshot snapshot)
		{
			// A null snapshot leaves every previously shown value unchanged.
			if (snapshot == null)
				return;
			Duration = snapshot.Duration;
			EntitiesLoaded = snapshot.EntitiesLoaded;
			aggregatedAlerts = snapshot.AggregatedAlerts;
			// The snapshot's dictionary is kept as is so that CancelSorting can restore the
			// unsorted order.
			unsortedAlerts = snapshot.AggregatedAlerts;
			if (CurrentSort.IsUndefined == false)
				aggregatedAlerts = sorter.Sort(aggregatedAlerts.ToList(), CurrentSort).ToDictionary(x => x.Key, x => x.Value);
			NotifyOfPropertyChange("AggregatedAlerts");
			NotifyOfPropertyChange("TotalNumberOfAlerts");
		}

		protected override void OnActivate()
		{
			trackingService.Track("Sessions", "Usage");
		}

		public void Sort(string columnName)
		{
			
			CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
			CurrentSort.ColumnName = columnName;
			// This sorts whatever aggregatedAlerts currently holds, which may already be sorted by
			// another column.
			var sortedAlerts = sorter.Sort(aggregatedAlerts.ToList(), CurrentSort);
			aggregatedAlerts = sortedAlerts.ToDictionary(x => x.Key, x => x.Value);
			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("AggregatedAlerts");
		}

		public void CancelSorting()
		{
			CurrentSort.IsUndefined = true;
			CurrentSort.ColumnName = "";
			aggregatedAlerts = unsortedAlerts;
			NotifyOfPropertyChange("CurrentSort");
			NotifyOfPropertyChange("AggregatedAlerts");
		}
	}
}
