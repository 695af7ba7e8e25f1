/*
 * Keeps the user's filter list, loaded from and saved back to user settings, and tests closed
 * sessions, open sessions and statements against it. An item passes only if every filter that is
 * both active and valid accepts it. Inactive or invalid filters are skipped, so an empty list
 * passes everything. FiltersChanged is raised when the list is replaced, when items are added or
 * removed, and when a listed filter reports a property change, so consumers can run filtering
 * again.
 */
namespace SolsaVels.Profiler.Client.Model.Filtering
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Caliburn.Core;
    using SolsaVels.Profiler.BackEnd.Bridge;

    public class FilterServiceModel : PropertyChangedBase, IFilterServiceModel
    {
        /// <summary>
        /// Backing field for Filters, written only through the setter so that each new collection
        /// gets its event wiring.
        /// </summary>
        private ObservableCollection<IFilter> filters;

        public FilterServiceModel()
        {
            Filters = new ObservableCollection<IFilter>(UserSettings.Default.Filters);
        }
        /// <summary>
        /// Stops at the first active, valid filter that rejects the session; for example, with A
        /// inactive and B active and rejecting, A is skipped and B yields false.
        /// </summary>
        public bool FilterClosedSession(IFilterableSessionSnapshot session)
        {
            foreach (var filter in Filters)
            {
                if (filter.IsActive == false || filter.IsValid == false)
                    continue;
                if (filter.IsValidClosedSession(session) == false)
                    return false;
            }
            return true;
        }

        public event EventHandler FiltersChanged = (s, e) => { };

        public ObservableCollection<IFilter> Filters
        {
            get { return filters; }
            set
            {
                // The event is raised once for the replacement itself, and the new collection is
                // then wired so that later additions and removals raise it again with the
                // collection-change args.
                filters = value;
                NotifyOfPropertyChange("Filters");
                FiltersChanged(this, EventArgs.Empty);
                filters.CollectionChanged += (sender, args) =>
                {
                    // NewItems is null for removals and resets, and ListenTo ignores null.
                    ListenTo(args.NewItems);
                    FiltersChanged(this, args);
                };
                // Items already in the collection are hooked here because CollectionChanged only
                // reports later additions.
                ListenTo(filters);
            }
        }

        private void ListenTo(IEnumerable added)
        {
            if (added == null)
                return;
            foreach (var filter in added.OfType<INotifyPropertyChanged>())
            {
                // Unsubscribing first keeps a filter that is passed in more than once from raising
                // the handler twice for one change.
                filter.PropertyChanged -= FilterOnPropertyChanged;
                filter.PropertyChanged += FilterOnPropertyChanged;
            }
        }

        /// <summary>
        /// Filters that were removed from the list stay subscribed, so the Contains check keeps
        /// their changes from raising FiltersChanged.
        /// </summary>
        private void FilterOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A filter that was turned on or off, or given another value, filters again.
            if (filters.Contains((IFilter)sender))
                FiltersChanged(this, args);
        }

        public void PersistFilters()
        {
            UserSettings.Default.Filters.Clear();
            // Starred-session filters are left out of the saved list, so they do not come back on
            // the next load.
            UserSettings.Default.Filters.AddRange(Filters.Where(filter => !(filter is FilterByStarredSessions)));
            UserSettings.Default.Save();
        }

        public bool FilterStatement(IFilterableStatementSnapshot statement)
        {
            foreach (var filter in Filters)
            {
                if (filter.IsActive == false || filter.IsValid == false)
                    continue;
                if (filter.IsValidStatement(statement) == false)
                    return false;
            }
            return true;
        }

        public bool FilterOpenSession(IFilterableSessionSnapshot session)
        {
            foreach (var filter in Filters)
            {
                if (filter.IsActive == false || filter.IsValid == false)
                    continue;
                if (filter.IsValidOpenSession(session) == false)
                    return false;
            }
            return true;
        }

        public void ClearFilters()
        {
            // Going through the setter raises FiltersChanged, and persisting the empty list then
            // wipes the stored filters.
            Filters = new ObservableCollection<IFilter>();
            PersistFilters();
        }
    }
}
