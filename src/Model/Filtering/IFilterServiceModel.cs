/*
 * Contract for the filter set: an observable filter list, a FiltersChanged event, pass checks for
 * statements and for open or closed sessions, and a call to persist the filters.
 */
using System;
using System.Collections.ObjectModel;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	public interface IFilterServiceModel
	{
		event EventHandler FiltersChanged;
		ObservableCollection<IFilter> Filters { get; set; }
		bool FilterStatement(IFilterableStatementSnapshot statement);
		bool FilterOpenSession(IFilterableSessionSnapshot session);
		bool FilterClosedSession(IFilterableSessionSnapshot session);
		void PersistFilters();
	}
}
