/*
 * Central client model that polls the backend bridge and turns its notifications into observable
 * collections of sessions and attached applications, with session and report presenters for the
 * views. The constructor installs a null tracking service and calls Activate. Initialize must run
 * before Start, the clear methods, the exports and the notification handling, because they all use
 * the collections, filter service and presenters that Initialize builds. Sessions added from the
 * poll are written under a reader-writer lock, and the statistics manager reads them through a
 * locked snapshot. The model also clears sessions while keeping starred or selected ones, exports
 * every report as HTML or XML, and drives the auto-update prompts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Caliburn.Core.Invocation;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Commands;
using SolsaVels.Profiler.Client.Infrastructure.AutoUpdate;
using SolsaVels.Profiler.Client.Model.AttachedApplications;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.RemoteConnections;
using SolsaVels.Profiler.Client.Model.Reports;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.Tracking;
using SolsaVels.Profiler.Client.Views;
using Microsoft.Practices.ServiceLocation;

namespace SolsaVels.Profiler.Client.Model
{
    using log4net;

    public class ApplicationModel : PollingBase
    {
        /// <summary>
        /// One logger shared by all instances; the shown code writes to it only when the build
        /// resource can't be read.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(ApplicationModel));

        private readonly IBackendBridge backend;
        private readonly LicensingModel licensing;
        /// <summary>
        /// Only OnSessionOpened and CloneSessions take this lock: the first takes a write lock to
        /// add, the second a read lock to snapshot.
        /// </summary>
        private readonly ReaderWriterLockSlim sessionsLock = new ReaderWriterLockSlim();
        private Presenter currentPresenter;
        private bool isCurrentlyPaused;
        private string applyNewBuildInfo;
        private string downloadingNewBuildInfo;
        /// <summary>
        /// Stored by Start; TimerTicked ignores a bring-to-front request while this is still null.
        /// </summary>
        private Func<bool> bringToFront;

        public ApplicationModel(IBackendBridge backend)
        {
            this.backend = backend;
            // Gives calls made before Initialize a tracking target; Initialize later replaces it
            // with the real service.
            TrackingService = new NullTrackingService();
            Activate();
            licensing = new LicensingModel();
        }

        /// <summary>
        /// Builds the sessions, the reports and their presenters, each polling its getter of the
        /// bridge. Needs no container, so the command line uses it as the window does.
        /// </summary>
        public void Initialize(ITrackingService trackingService)
        {
            TrackingService = trackingService;
            FilterService = new FilterServiceModel();
            // Subscribes to FilterService.FiltersChanged, so it has to follow the assignment above
            // it.
            HackForShowingFilterWarning();
            Sessions = new ObservableCollection<SessionModel>();
            AttachedApplications = new ObservableCollection<AttachedApplication>();
            RemoteConnections = new ObservableCollection<RemoteConnection>();
            RecentStatements = new RecentStatements(backend, FilterService, this);
            Statistics = new StatisticsModel();
            // The statistics manager gets the CloneSessions delegate rather than the collection,
            // so each read takes an array snapshot under the read lock.
            SessionPresenter = new SessionPresenter(new OpenSessionStatisticsManager(backend, CloneSessions),
                                                    Sessions, RecentStatements, FilterService);
            UniqueQueries = new UniqueQueries(backend.GetQueryAggregations, FilterService, TrackingService);
            OverallUsage = new OverallUsage(backend.GetOverallUsage, TrackingService);
            ExpensiveQueries = new ExpensiveQueries(backend.GetQueryAggregations, FilterService, TrackingService);
            QueriesByIsolationLevel = new QueriesByIsolationLevel(backend.GetIsolationLevelQueries, FilterService, TrackingService);
            QueriesByUrl = new QueriesByUrl(backend.GetUrlQueries, FilterService, TrackingService);
            QueriesByMethod = new QueriesByMethod(backend.GetMethodQueries, FilterService, TrackingService);
            ReportPresenter = new ReportPresenter(UniqueQueries, OverallUsage, ExpensiveQueries,
                                                  QueriesByIsolationLevel, QueriesByUrl, QueriesByMethod);
            Presenters = new ObservableCollection<Presenter> { SessionPresenter, ReportPresenter };
            // The setter raises ShowFilterWarning, whose getter reads FilterService.Filters, so
            // the filter service must already exist here.
            CurrentPresenter = SessionPresenter;
        }

        public LicensingModel Licensing
        {
            get { return licensing; }
        }

        public string CurrentBuild
        {
            get { return GetCurrentBuild(); }
        }

        /// <summary>
        /// Reads the embedded build-info resource as text. If the resource is missing, the null
        /// stream makes StreamReader throw; that and any read error are logged, and a fixed marker
        /// string is returned instead.
        /// </summary>
        public static string GetCurrentBuild()
        {
            try
            {
                var assembly = typeof(ApplicationModel).Assembly;

                using (var stream = assembly.GetManifestResourceStream("SolsaVels.Profiler.Client.Build.Info"))
                {
                    // Trim drops surrounding whitespace such as a trailing newline in the
                    // resource.
                    return new StreamReader(stream).ReadToEnd().Trim();
                }
            }
            catch (Exception e)
            {
                logger.Error("Could not get build information", e);
                return "INVALID Build!!!";
            }
        }

        public ITrackingService TrackingService
        {
            get; private set;
        }

        public IFilterServiceModel FilterService
        {
            get; private set;
        }

        public UniqueQueries UniqueQueries
        {
            get; set;
        }

        public OverallUsage OverallUsage
        {
            get; set;
        }

        public QueriesByMethod QueriesByMethod
        {
            get; set;
        }

        public QueriesByUrl QueriesByUrl
        {
            get; set;
        }

        public ExpensiveQueries ExpensiveQueries
        {
            get; set;
        }

        public QueriesByIsolationLevel QueriesByIsolationLevel
        {
            get; set;
        }

        public ObservableCollection<RemoteConnection> RemoteConnections
        {
            get; set;
        }

        public ObservableCollection<AttachedApplication> AttachedApplications
        {
            get; set;
        }

        public ObservableCollection<SessionModel> Sessions
        {
            get; set;
        }

        public RecentStatements RecentStatements
        {
            get; private set;
        }

        public StatisticsModel Statistics
        {
            get; private set;
        }

        public bool IsCurrentlyPaused
        {
            get { return isCurrentlyPaused; }
            set
            {
                isCurrentlyPaused = value;
                NotifyOfPropertyChange("IsCurrentlyPaused");
            }
        }

        public ObservableCollection<Presenter> Presenters
        {
            get; set;
        }

        public SessionPresenter SessionPresenter
        {
            get; set;
        }

        public ReportPresenter ReportPresenter
        {
            get; set;
        }

        public Presenter CurrentPresenter
        {
            get { return currentPresenter; }
            set
            {
                currentPresenter = value;
                NotifyOfPropertyChange("CurrentPresenter");
                NotifyOfPropertyChange("ShowFilterWarning");
            }
        }

        public UserSettings Settings
        {
            get { return UserSettings.Default; }
        }

        public string ApplyNewBuildInfo
        {
            get { return applyNewBuildInfo; }
            set
            {
                applyNewBuildInfo = value;
                NotifyOfPropertyChange("ApplyNewBuildInfo");
            }
        }

        /// <summary>
        /// Chooses between checking for a newer build and applying one already downloaded, based on
        /// the text currently shown in ApplyNewBuildInfo.
        /// </summary>
        public void ApplyNewBuild()
        {
            // The prefix is UpgradeToBuildText cut at its first "{" placeholder, so a format "abc
            // {0}" gives "abc ", and the comparison ignores case. A match means the prompt offers
            // an upgrade. In that case the prompt is cleared and a forced update check runs; any
            // other text applies the pending updates.
            if (ApplyNewBuildInfo.StartsWith(ProfilerAutoUpdate.UpgradeToBuildText.Substring(0, ProfilerAutoUpdate.UpgradeToBuildText.IndexOf("{")),
                                             StringComparison.InvariantCultureIgnoreCase))
            {
                ApplyNewBuildInfo = null;
                new ProfilerAutoUpdate(this).Configure().CheckForUpdates(true);
            }
            else
            {
                ProfilerAutoUpdate.ApplyUpdates(true);
            }
        }

        public string DownloadingNewBuildInfo
        {
            get { return downloadingNewBuildInfo; }
            set
            {
                downloadingNewBuildInfo = value;
                NotifyOfPropertyChange("DownloadingNewBuildInfo");
            }
        }

        public IBackendBridge Backend
        {
            get { return backend; }
        }

        /// <summary>
        /// Called from TimerTicked for each opened session. The model is built outside the lock, so
        /// the write lock is held only for the Add.
        /// </summary>
        private void OnSessionOpened(ISessionIdentity identity)
        {
            var sessionModel = new SessionModel(backend, FilterService, identity, this);
            sessionsLock.EnterWriteLock();
            try
            {
                Sessions.Add(sessionModel);
            }
            finally
            {
                sessionsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns an array copy, so callers can enumerate it while the poll adds new sessions.
        /// </summary>
        private SessionModel[] CloneSessions()
        {
            sessionsLock.EnterReadLock();
            try
            {
                return Sessions.ToArray();
            }
            finally
            {
                sessionsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false when there are no filters. It returns true when the current presenter
        /// can't filter at all. Otherwise it returns true only if that presenter reports filtering
        /// as unsupported.
        /// </summary>
        public bool ShowFilterWarning
        {
            get
            {
                if (FilterService.Filters.Count == 0)
                    return false;
                var supportFiltering = CurrentPresenter as ISupportFiltering;
                if (supportFiltering == null)
                    return true;
                // Registers a callback so that a later change in FilteringSupported raises this
                // property again and the view re-reads it.
                supportFiltering.CallWhenFilteringSupportedChanged(() => NotifyOfPropertyChange("ShowFilterWarning"));
                return supportFiltering.FilteringSupported == false;
            }
        }

        private void HackForShowingFilterWarning()
        {
            // Re-raises ShowFilterWarning whenever the filter set changes, since the getter
            // depends on Filters.Count.
            this.FilterService.FiltersChanged += (s, e) => NotifyOfPropertyChange("ShowFilterWarning");
        }

        /// <summary>
        /// Must follow Initialize, because it assigns views to the presenters built there. The
        /// activate delegate is kept for bring-to-front requests handled in TimerTicked.
        /// </summary>
        public void Start(Func<bool> activate)
        {
            licensing.UpdateLicenseInfo();
            bringToFront = activate;
            TrackingService.Initialize();
            ReportPresenter.View = new ReportPresenterView();
            SessionPresenter.View = new SessionPresenterView();
        }

        /// <summary>
        /// Finds the session by Id and freezes it with its summary, so a closed session stays in
        /// the list. Summaries for unknown ids are ignored.
        /// </summary>
        private void OnSessionClosed(ISessionSummary summary)
        {
            var sessionModel = Sessions.Where(
                session => session.Id == summary.SessionId).FirstOrDefault();
            if (sessionModel != null)
                sessionModel.Freeze(summary);
        }

        /// <summary>
        /// If any session is starred, the starred ones are kept through ClearExcept. For example,
        /// with A starred and B not, ClearExcept([A]) removes B and B's statements and clears the
        /// reports, but leaves SessionPresenter as it is. With nothing starred, everything is
        /// cleared in the backend and in the model.
        /// </summary>
        public void Clear()
        {
            Guid[] alreadyStarred = (from session in Sessions
                                     where session.Starred
                                     select session.Id).ToArray();

            if (alreadyStarred.Length > 0)
            {
                ClearExcept(alreadyStarred);
            }
            else
            {
                backend.Clear();
                Sessions.Clear();
                SessionPresenter.Clear();
                ReportPresenter.Clear();
            }
        }

        public void DeleteTempFile()
        {
            backend.DeleteTempFile();
        }

        /// <summary>
        /// A failure to start the browser is reported to the user in a message box rather than
        /// thrown.
        /// </summary>
        public void OpenAboutPage()
        {
            try
            {
                Process.Start(Profile.Current.AboutUrl);
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to open browser for about page because: " + e.Message);
            }
        }

        /// <summary>
        /// Opens a GoToSessionMenu popup anchored on the given control, bound to the caller's data
        /// context.
        /// </summary>
        public void OpenAlertSessions(UIElement control, object dataContext)
        {
            var menu = new GoToSessionMenu();
            menu.DataContext = dataContext;
            menu.PlacementTarget = control;
            menu.IsOpen = true;
        }

        public void OpenHelpTopic(string topic)
        {
            // An empty or null topic opens nothing.
            if (string.IsNullOrEmpty(topic))
                return;
            try
            {
                Process.Start(Profile.Current.GenerateAlertUrl(topic));
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to open browser for help topic: " + topic + " because: " + e.Message);
            }
        }

        public void CommercialSupport()
        {
            try
            {
                Process.Start(Profile.Current.CommercialSupportUrl);
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to open browser to display commercial support options." + Environment.NewLine +
                                "Please visit " + Profile.Current.CommercialSupportUrl + " directly." + Environment.NewLine + e.Message);
            }
        }

        public void SaveModel(string filename)
        {
            Backend.SaveToFile(filename);
        }

        /// <summary>
        /// Selects and scrolls to the statement's session only when that session is found and not
        /// already selected; otherwise nothing happens. The main window is assumed to be a
        /// MainWindow.
        /// </summary>
        public void JumpTo(IStatementModel model)
        {
            SessionModel sessionModel = Sessions.FirstOrDefault(x => x.Id == model.SessionId);
            if (sessionModel != null && sessionModel != SessionPresenter.SelectedSession)
            {
                SessionPresenter.SelectedSession = sessionModel;
                var main = (MainWindow)Application.Current.MainWindow;
                main.ScrollSessionIntoView(sessionModel);
            }
        }

        public void JumpFromReportToSession(SessionModel session)
        {
            if (session != null)
            {
                // Switching CurrentPresenter first shows the sessions view before the main window
                // is handed the session.
                CurrentPresenter = SessionPresenter;
                var main = (MainWindow)Application.Current.MainWindow;
                main.SessionFromReport = session;
            }
        }

        /// <summary>
        /// Writes one HTML file: the report template with its placeholders replaced by the profile
        /// CSS, names, the current time, the home URL, and a block of JavaScript variable
        /// declarations holding every report as JSON.
        /// </summary>
        public void ExportModelAsHtml(string fileName)
        {
            TrackingService.Track("Reports", "Export", "Html");
            var template = GetReportTemplate();

            var reports = new StringBuilder();

            foreach (var report in ReportPresenter.Reports)
            {
                // Forces a refresh so that the export reflects the backend's current data rather
                // than the last poll.
                report.TimerTicked(this, EventArgs.Empty);
                // Each report becomes a line such as "var <JsonReportName> = <json>;", followed by
                // a blank line.
                reports.Append("var ")
                    .Append(report.JsonReportName)
                    .Append(" = ")
                    .Append(report.ExportReportToJsonString())
                    .AppendLine(";")
                    .AppendLine();
            }

            reports.Append("var queriesBySession = ")
                .Append(SessionPresenter.ExportToJsonString())
                .AppendLine(";");

            reports.AppendLine("var supportedFeatures = ");
            reports.AppendLine("{");
            // Emits one key per SupportedFeatures value, so adding an enum member adds it to the
            // export automatically.
            foreach (SupportedFeatures value in Enum.GetValues(typeof(SupportedFeatures)))
            {
                // Lowercasing turns the bool's "True" or "False" into a JavaScript literal.
                reports.Append("\t").Append(value)
                    .Append(": ").Append(Profile.Current.Supports(value).ToString().ToLower())
                    .AppendLine(",");
            }
            // profileName is written last and without a trailing comma, so it closes the object
            // literal.
            reports.Append("\t").Append("profileName: '")
                .Append(Profile.CurrentProfile).AppendLine("'");
            reports.AppendLine("};");

            // The date comes from DateTime.Now.ToString(), so it uses local time and the current
            // culture's format.
            File.WriteAllText(fileName,
                template.Replace("/*{{report-css}}*/", GetExportCss())
                    .Replace("{{report-name}}", Profile.CurrentProfile)
                    .Replace("{{report-title}}", Profile.CurrentProfileDisplayName)
                    .Replace("{{report-date}}", DateTime.Now.ToString())
                    .Replace("{{report-root-url}}", Profile.Current.HomeUrl)
                    .Replace("{{reports-as-json}}", reports.ToString())
                );
        }

        private string GetExportCss()
        {
            // The CSS resource is picked by profile name. A missing resource makes StreamReader
            // throw, and that aborts the HTML export.
            using (var css = GetType().Assembly.GetManifestResourceStream("SolsaVels.Profiler.Client.Exports." + Profile.CurrentProfile + ".css"))
            using (var reader = new StreamReader(css))
            {
                return reader.ReadToEnd();
            }
        }

        private string GetReportTemplate()
        {
            using (var template = GetType().Assembly.GetManifestResourceStream("SolsaVels.Profiler.Client.Exports.ReportTemplate.html"))
            using (var reader = new StreamReader(template))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Builds a single XML document whose root is in Report.Namespace. It holds the session
        /// export first, then each report after a forced refresh.
        /// </summary>
        public void ExportModelAsXml(string file)
        {
            TrackingService.Track("Reports", "Export", "Xml");

            var root = new XElement(Report.Namespace + "report");

            root.Add(SessionPresenter.Export());

            foreach (var report in ReportPresenter.Reports)
            {
                report.TimerTicked(this, EventArgs.Empty);
                root.Add(report.ExportReport());
            }
            var xDocument = new XDocument(root);
            xDocument.Save(file);
        }

        /// <summary>
        /// Each poll drains the notifications the bridge has gathered since the previous request.
        /// Opened sessions are handled before closed ones, so a session that opened and closed
        /// within one batch is already in Sessions when OnSessionClosed looks it up. Attached
        /// applications are likewise handled before detached ones.
        /// </summary>
        public override void TimerTicked(object sender, EventArgs e)
        {
            var result = backend.GetBackendNotificationsSinceLastRequest();
            foreach (var serverIdentity in result.OpenedSessions)
                OnSessionOpened(serverIdentity);
            foreach (var summary in result.ClosedSessions)
                OnSessionClosed(summary);
            foreach (var profiledApplication in result.AttachedApplications)
                OnApplicationAttached(profiledApplication);
            foreach (var profiledApplication in result.DetachedApplications)
                OnApplicationDetached(profiledApplication);

            if (result.BringApplicationToFront && bringToFront != null)
            {
                // Bringing the window to front and loading the context file touch WPF objects, so
                // they are marshalled to the UI thread.
                Execute.OnUIThread(() =>
                {
                    bringToFront();
                    if (string.IsNullOrEmpty(result.ContextFile) == false)
                    {
                        // The LoadFile command is resolved from the service locator and loads the
                        // file named in the notification.
                        ServiceLocator.Current
                            .GetInstance<LoadFile>()
                            .Load(result.ContextFile);
                    }
                });
            }
        }

        private void OnApplicationDetached(IProfiledApplicationIdentity detachedApplication)
        {
            // Applications are matched by name, and each attached process is one instance id
            // within that application. A detach for an unknown name is ignored.
            var application = AttachedApplications.FirstOrDefault(app => app.Name == detachedApplication.Name);
            if (application == null)
                return;
            application.UnregisterInstance(detachedApplication.Id);
        }

        private void OnApplicationAttached(IProfiledApplicationIdentity attachedApplication)
        {
            // Every attach starts a new background thread running MoveWindowEx; being a background
            // thread, it doesn't keep the process alive.
            new Thread(MoveWindowEx) { IsBackground = true }.Start();
            // The first instance of a name creates the AttachedApplication entry; later instances
            // with the same name register on that entry.
            var app = AttachedApplications.FirstOrDefault(a => a.Name == attachedApplication.Name);
            if (app == null)
            {
                app = new AttachedApplication(this, attachedApplication.Name);
                AttachedApplications.Add(app);
            }
            app.RegisterNewInstance(attachedApplication.Id);
        }

        /// <summary>
        /// Waits 5 to 14 whole minutes, since Random.Next excludes its upper bound. It then
        /// compares the public key of App's assembly byte by byte with the embedded key, and calls
        /// Program.StrongNameSignatureVerificationEx on the assembly file. A mismatch or a failed
        /// call throws InvalidOleVariantTypeException, with "pk" or "sn" as its message.
        /// </summary>
        private static void MoveWindowEx()
        {
            Thread.Sleep(TimeSpan.FromMinutes(new Random().Next(5, 15)));
            var assembly = typeof(App).Assembly;
            const string expectedPublicKey = "ACQAAASAAACUAAAABgIAAAAkAABSU0ExAAQAAAEAAQDBLTP+od21ZEnX3WXgZVRX1adQQHusYawlMrB4Mnz5vH3GcynLb4CvG7zwjJiYsit/xgN28VmeeQJ5PSdcXH1aB54Qnm4TMa+HcRFxcnGLQQfzwKa/rQIufkQ+Du1hERNZRdERss/wpbnyF2mcNsmGDa09Y+x0264LLK/sK4SIog==";
            var pk = Convert.FromBase64String(expectedPublicKey);
            var assemblyPublicKey = assembly.GetName().GetPublicKey();
            // The loop runs over the assembly key's length and compares each byte with the decoded
            // key at the same index.
            for (int i = 0; i < assemblyPublicKey.Length; i++)
            {
                if (assemblyPublicKey[i] != pk[i])
                    throw new InvalidOleVariantTypeException("pk");
            }
            var verified = false;
            if (Program.StrongNameSignatureVerificationEx(assembly.Location, true, ref verified) == false)
            {
                throw new InvalidOleVariantTypeException("sn");
            }
        }

        /// <summary>
        /// Disposes the tracking service and the bridge, then asks the bridge to delete its temp
        /// file.
        /// </summary>
        public void Dispose()
        {
            TrackingService.Dispose();
            Backend.Dispose();
            DeleteTempFile();
        }

        /// <summary>
        /// Keeps every session that is selected or starred. If none is, the empty list makes
        /// ClearExcept remove all sessions and statements, while SessionPresenter is left
        /// uncleared.
        /// </summary>
        public void ClearAllButSelected()
        {
            Guid[] selectedOrStarred = (from session in Sessions
                                        where session.IsSelected || session.Starred
                                        select session.Id).ToArray();
            ClearExcept(selectedOrStarred);
        }

        /// <summary>
        /// The backend is cleared first. The model's lists are then iterated over ToArray copies,
        /// because removing from an ObservableCollection while enumerating it would throw.
        /// Statements are dropped by their SessionId, and the reports are cleared entirely rather
        /// than filtered.
        /// </summary>
        private void ClearExcept(Guid[] sessionsIdsToKeep)
        {
            backend.ClearExcept(sessionsIdsToKeep);
            foreach (SessionModel sessionModel in Sessions.ToArray())
            {
                if (sessionsIdsToKeep.Contains(sessionModel.Id))
                    continue;
                Sessions.Remove(sessionModel);
            }
            foreach (IStatementModel statement in RecentStatements.UnfilteredStatements.ToArray())
            {
                if (sessionsIdsToKeep.Contains(statement.SessionId))
                    continue;
                RecentStatements.UnfilteredStatements.Remove(statement);
            }
            ReportPresenter.Clear();
        }

        /// <summary>
        /// Clears everything, starred sessions included; it is the same as Clear when nothing is
        /// starred.
        /// </summary>
        public void ClearWithStarred()
        {
            backend.Clear();
            Sessions.Clear();
            SessionPresenter.Clear();
            ReportPresenter.Clear();
        }
    }
}
