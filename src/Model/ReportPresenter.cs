/*
 * Presents the reports given at construction as one navigable view and keeps one of them active.
 * Selecting a report deactivates the previous one, activates the new one and raises change
 * notifications. Whether filtering is supported depends on the selected report, and one registered
 * callback runs on every selection change so listeners can ask again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolsaVels.Profiler.Client.Model.Reports;
using SolsaVels.Profiler.Client.Services;

namespace SolsaVels.Profiler.Client.Model
{
    public class ReportPresenter : Presenter, ISupportFiltering, INavigateItems
    {
        private readonly ObservableCollection<Report> reports;
        private Report selectedReport;
        private Action whenFilteringSupportedChanged;

        /// <summary>
        /// The params array is copied into the observable collection. The SelectedReport getter
        /// indexes it at 0, so at least one report must be given or reading the selection throws.
        /// </summary>
        public ReportPresenter(params Report[] reports)
        {
            this.reports = new ObservableCollection<Report>(reports);
        }

        public void NextItem()
        {
            SelectedReport = NavigationManager.GetNext(reports, SelectedReport);
        }

        public void PreviousItem()
        {
            SelectedReport = NavigationManager.GetPrevious(reports, SelectedReport);
        }
        
        public override string Name
        {
            get { return "Analysis"; }
        }

        public ICollection<Report> Reports
        {
            get { return reports; }
        }

        public Report SelectedReport
        {
            get
            {
                // Lazily selects and activates the first report. After the setter is given null,
                // the next read picks the first report again.
                if(selectedReport == null)
                {
                    selectedReport = reports[0];
                    selectedReport.Activate();
                }

                return selectedReport;
            }
            set
            {
                // Assigning the same report returns early, so it is not deactivated, reactivated
                // or notified again.
                if (selectedReport == value) return;
                if(selectedReport != null)    
                    selectedReport.Deactivate();
                selectedReport = value;
                if (selectedReport != null)
                    selectedReport.Activate();
                NotifyOfPropertyChange("SelectedReport");
                // Fires after the change because FilteringSupported reads the new selection.
                if (whenFilteringSupportedChanged != null)
                    whenFilteringSupportedChanged();
            }
        }

        public override void Clear()
        {
            foreach (var report in reports)
            {
                report.Clear();
                // Ticks each report directly right after clearing, so tick-driven work runs now
                // instead of waiting for the next timer tick.
                report.TimerTicked(this, EventArgs.Empty);
            }
        }

        #region ISupportFiltering Members

        public bool FilteringSupported
        {
            get
            {
                if (SelectedReport == null)
                    return false;
                return SelectedReport.FilteringSupported;
            }
        }

        public void CallWhenFilteringSupportedChanged(Action action)
        {
            // Only one callback is kept; a later registration replaces the earlier one.
            whenFilteringSupportedChanged = action;
        }

        #endregion
    }
}
