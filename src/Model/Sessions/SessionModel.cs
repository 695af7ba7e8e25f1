/*
 * Represents one profiled session to the UI. It owns a statements view, an optional entities view
 * and a usage view as polling views, and only the current one is active while the session is
 * selected. Statement changes raised by sessionStatements trigger a recount of the warning and
 * suggestion flags and a statistics fetch from the backend. Name, URL and star colour are kept
 * here for the explorer, and a name given by the user takes precedence over the backend name. When
 * the session ends, Freeze copies the final summary, stops polling in every view and raises
 * Closed.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Extensions;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Model.Filtering;
using ISessionPresenterItem = SolsaVels.Profiler.Client.SessionExplorer.ISessionPresenterItem;

#endregion

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	[Serializable]
	public class SessionModel : SelectionBase, IHaveTimestamp, ISessionPresenterItem, IFilterableSessionSnapshot
	{
		private readonly IBackendBridge backend;
		private readonly IFilterServiceModel filter;
		private readonly ISessionIdentity identity;
		private readonly SessionStatements sessionStatements;
		private readonly SessionStatistics statistics;

		private PollingBase currentView;
		private TimeSpan duration;
		IList<SolidColorBrush> starBrushes = new List<SolidColorBrush>();
		readonly SolidColorBrush defaultBrush;
		private SolidColorBrush starBrush = null;
		private SolidColorBrush lastBrush = null;
		private bool hasSeparator;

		public event Action<SessionModel> Closed = _ => { };

		private int? statementCount;
		private bool starred;
		private string nameFromBackend;
		private string nameForUi;
		private string url;

		public SessionModel(IBackendBridge backend, IFilterServiceModel filter,
		                    ISessionIdentity identity, ApplicationModel applicationModel)
		{
			this.backend = backend;
			this.filter = filter;
			this.identity = identity;
			nameFromBackend = identity.Name;
			Uri uri;
			shortUrl = Uri.TryCreate(identity.Url, UriKind.Absolute, out uri) ? uri.PathAndQuery : identity.Url;
			url = identity.Url;
			// An empty URL becomes null in both fields, which makes ShortDescription fall back to
			// the bare name.
			if (string.IsNullOrEmpty(url))
			{
				url = null;
				shortUrl = null;
			}
			statistics = new SessionStatistics();
			sessionStatements = new SessionStatements(identity.SessionId, 
				filter, applicationModel, backend.GetStatementSnapshots)
			{
				DisplayName = "Statements"
			};
			// Every change to the statement list refreshes the explorer flags and pulls fresh
			// statistics.
			sessionStatements.StatementsChanged += s => RaiseNotificationsForExplorerView();
			// HasActiveFilter is computed on each read, so bindings only learn of a filter change
			// through this notification.
			filter.FiltersChanged += (s,e) => NotifyOfPropertyChange("HasActiveFilter");
			var views = new List<PollingBase>
			{
				sessionStatements,
			};

			// Views ends up with two or three entries, and the statements view is always first,
			// which Activate relies on when no view is current.
			if (Profile.Current.Supports(SupportedFeatures.Entities))
				views.Add(new SessionEntities(identity.SessionId, applicationModel.TrackingService,
					backend.GetEntitySnapshots)
				{
					DisplayName = "Entities"
				});

			views.Add(new SessionUsage(this, applicationModel.TrackingService, backend.GetSessionUsageSnapshot)
			{
				DisplayName = Profile.Current.Translate("[[session]] Usage")
			});
			Views = views;
			// The CurrentView setter returns without assigning while the session is not selected;
			// in that case Activate later falls back to Views[0].
			CurrentView = sessionStatements;
			CanBeStarred = true;
			// Without a running WPF application there is no resource lookup, and defaultBrush
			// stays null.
			if(Application.Current != null)
				defaultBrush = (SolidColorBrush)Application.Current.Resources["SecondaryBackground"];
			StarBrushes = new List<SolidColorBrush>
			{
				new SolidColorBrush {Color = Colors.Yellow},
				new SolidColorBrush {Color = Colors.Orange},
				new SolidColorBrush {Color = Colors.Red},
				new SolidColorBrush {Color = Colors.Green},
				new SolidColorBrush {Color = Colors.Blue},
				new SolidColorBrush {Color = Colors.Gray},
			};

			// Assigning the default brush leaves Starred false. lastBrush starts at the first
			// colour, so the first toggle stars the session in yellow.
			StarBrush = defaultBrush;
			lastBrush = StarBrushes[0];
		}

		public bool HasActiveFilter
		{
			get { return filter.Filters.Count > 0; }
		}

		public SessionStatements SessionStatements
		{
			get { return sessionStatements; }
		}

		public SessionStatistics Statistics
		{
			get { return statistics; }
		}

		string shortUrl;

		public string ShortUrl
		{
			get { return shortUrl; }
			set { shortUrl = value; }
		}

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public int StatementCount
		{
			get
			{
				// Until Freeze stores the summary count, the count is computed live from the
				// statements, skipping entries flagged IsTransaction.
				return statementCount ?? StatementsModel.Statements
					.Count(x =>  x.IsTransaction== false);
			}
			private set { statementCount = value; }
		}

		bool hasSuggestions;

		public bool HasSuggestions
		{
			get { return hasSuggestions; }
			private set { hasSuggestions = value; }
		}

		bool hasWarnings;

		public bool HasWarnings
		{
			get { return hasWarnings; }
			private set { hasWarnings = value; }
		}

		public TimeSpan Duration
		{
			get { return duration; }
			set
			{
				duration = value;
				NotifyOfPropertyChange("Duration");
			}
		}

		public bool Starred
		{
			get { return starred; }
			set
			{
				starred = value;
				NotifyOfPropertyChange("Starred");
			}
		}
		bool canBeStarred;

		public bool CanBeStarred
		{
			get { return canBeStarred; }
			set { canBeStarred = value; }
		}

		public SolidColorBrush StarBrush
		{
			get { return starBrush; }
			set
			{
				starBrush = value;
				// Starred is derived by reference comparison, so any brush other than defaultBrush
				// counts as starred.
				Starred = starBrush != defaultBrush;
				
				NotifyOfPropertyChange("StarBrush");
			}
		}

		public IList<SolidColorBrush> StarBrushes
		{
			get { return starBrushes; }
			set
			{
				starBrushes = value;
				NotifyOfPropertyChange("StarBrushes");
			}
		}

		public bool HasSeparator
		{
			get { return hasSeparator; }
			set
			{
				hasSeparator = value;
				NotifyOfPropertyChange("HasSeparator");
			}
		}

		public Guid Id
		{
			get { return identity.SessionId; }
		}

		public IDictionary<StatementAlert, int> AggregatedAlerts
		{
			get
			{
				// StatementAlert equality uses the Title, so alerts with the same title from
				// different statements share one key: two statements that each carry an alert
				// titled X yield {X: 2}.
				var alerts = new Dictionary<StatementAlert, int>();
				int value;
				foreach (var alert in sessionStatements.Statements.SelectMany(x => x.Alerts))
				{
					if (alerts.TryGetValue(alert, out value) == false)
						value = 0;
					alerts[alert] = value + 1;
				}
				return alerts;
			}
		}

		public DateTime Timestamp
		{
			get { return identity.Timestamp; }
		}

		IList<PollingBase> views;

		public IList<PollingBase> Views
		{
			get { return views; }
			set { views = value; }
		}

		public PollingBase CurrentView
		{
			get { return currentView; }
			set
			{
				// A view change is ignored unless the session is selected. The old view is
				// deactivated before the new one is activated, which keeps one view active at a
				// time.
				if (IsSelected == false) return;
				if (currentView != null)
					currentView.Deactivate();
				currentView = value;
				if (currentView != null)
					currentView.Activate();
				NotifyOfPropertyChange("CurrentView");
			}
		}

		public IExposeSelectableStatements StatementsModel
		{
			get { return sessionStatements; }
		}

		public string Name
		{
			// A name set by RenameByUser hides any later rename from the backend.
			get { return nameForUi ?? nameFromBackend; }
		}

		public string ShortDescription
		{
			get
			{
				if (Url == null) return Name;
				return Name + " [" + ShortUrl + "]";
			}
		}

		public void RenameByUser(string newName)
		{
			nameForUi = newName;
			NotifyOfPropertyChange("Name");
		}

		public void RenameByBackend(string newName)
		{
			nameFromBackend = newName;
			NotifyOfPropertyChange("Name");
			NotifyOfPropertyChange("ShortDescription");
		}

		public void Activate()
		{
			IsSelected = true;
			// On first activation with no current view, the statements view is picked.
			if (currentView == null)
				currentView = Views[0];
			currentView.Activate();
		}

		public void Deactivate()
		{
			IsSelected = false;
			if (currentView != null)
				currentView.Deactivate();
		}

		/// <summary>
		/// Returns the item to select after removal: the previous neighbour if there is one,
		/// otherwise the item that moved into the removed slot, otherwise null. Removing B from [A,
		/// B, C] returns A; removing A returns B.
		/// </summary>
		public ISessionPresenterItem RemoveFrom(IList<ISessionPresenterItem> items)
		{
			var index = items.IndexOf(this);
			items.Remove(this);
			if (index - 1 >= 0)
				return items[index - 1];
			if (index < items.Count)
				return items[index];
			return null;
		}

		private void RaiseNotificationsForExplorerView()
		{
			HasSuggestions = sessionStatements.Statements.Any(x => x.HasSuggestions);
			HasWarnings = sessionStatements.Statements.Any(x => x.HasWarnings);
			NotifyOfPropertyChange("HasSuggestions");
			NotifyOfPropertyChange("HasWarnings");

		    // A null result leaves the current statistics unchanged.
		    var stats = backend.GetSessionStatistics(Id);
            if(stats != null)
    			Statistics.UpdateFrom(stats, this);
		}

		/// <summary>
		/// Once frozen, StatementCount returns the summary count instead of counting live
		/// statements. The empty property name in the final notification tells bindings that all
		/// properties changed.
		/// </summary>
		public void Freeze(ISessionSummary summary)
		{
			WasClosed = true;
			nameFromBackend = summary.Name;
			// A missing duration is shown as zero.
			Duration = summary.Duration ?? TimeSpan.Zero;
			StatementCount = summary.StatementCount;
			Statistics.UpdateFrom(summary.Statistics, this);
			foreach (var pollingBase in Views)
			{
				pollingBase.DonePolling();
			}

			Closed(this);
			NotifyOfPropertyChange("");
		}

		bool wasClosed;

		public bool WasClosed
		{
			get { return wasClosed; }
			private set { wasClosed = value; }
		}

		/// <summary>
		/// Writes the field directly; the value holds until the next statements change recomputes
		/// it.
		/// </summary>
		public void SetWarnings(bool warnings)
		{
			hasWarnings = warnings;
			NotifyOfPropertyChange("HasWarnings");
		}

		public void SetSuggestions(bool suggestions)
		{
			hasSuggestions = suggestions;
			NotifyOfPropertyChange("HasSuggestions");
		}
		public void ToggleStarring()
		{
			// Starred is flipped here, but the brush assignment that follows derives Starred again
			// in its setter, so the brush decides the final state.
			Starred = !Starred;
			if (Starred == false)
			{

				StarBrush = defaultBrush;
			}
			else
			{
				StarBrush = lastBrush;
			}

		}

		public void SetColorOfStar(SolidColorBrush brush)
		{
			StarBrush = brush;
			// The brush is remembered so that turning the star back on restores this colour.
			lastBrush = brush;
		}
		public void CopySessionName()
		{
			SafeClipboard.SetText(Profile.Current.Translate(Name));
		}
		public void CopySessionUrl()
		{
			SafeClipboard.SetText(Url);
		}
	}
}
