/*
 * Edits user settings in a dialog. The constructor copies every value and list from the given
 * UserSettings into local properties and observable collections, and nothing reaches UserSettings
 * until ShowDialog returns true. The dialog's actions add or remove namespaces, disable or enable
 * alerts and drop ignored alerts, and all of them work only on these local copies. After each
 * change to the disabled list, AlertsToDisable is rebuilt as every known alert that is not
 * disabled. On confirmation WriteProperties copies everything back, saves, and offers a restart if
 * the listening port or the temp folder changed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Views;
using SolsaVels.Profiler.BackEnd;
using Caliburn.PresentationFramework.Filters;
using SolsaVels.Profiler.BackEnd.Profiles;
using log4net;

namespace SolsaVels.Profiler.Client.Model
{
	public class SettingsPresenter : DialogPresenter
	{
		private readonly ILog logger = LogManager.GetLogger(typeof(SettingsPresenter));
		/// <summary>
		/// Owned by the caller and changed in place when the dialog is confirmed. ReadProperties is
		/// the only code here that reads it, and WriteProperties the only code that writes it.
		/// </summary>
		private readonly UserSettings _currentSettings;

		private readonly ObservableCollection<string> _namespaces =
			new ObservableCollection<string>();

		private readonly ObservableCollection<string>
			_disabledAlerts = new ObservableCollection<string>();

		/// <summary>
		/// Holds the alerts in AbstractStatementProcessor.AllAlerts that are not in
		/// _disabledAlerts. SynchronizeDisabledAlerts rebuilds it; nothing edits it directly.
		/// </summary>
		private readonly ObservableCollection<string>
			_alertsToDisable = new ObservableCollection<string>();

		private readonly ObservableCollection<IgnoredAlertInfo>
			_ignoredAlerts = new ObservableCollection<IgnoredAlertInfo>();

		private bool _autoUpdate;
		private int _maxRepeatedStatementsForSelectNPlusOne;
		private int _maxRowCountForExcessiveRowCountSuggestion;
		private int _maxRowCountForExcessiveRowCountWarning;
		private int _maxRepeatedStatementsForUsingStatementBatching;
		private int _maxNumberOfStatementsPerSession;
		private int _maxNumberOfJoinsPerStatement;
		private int _listenPort;
		private string _tempFolderPath;
		private bool _avoidTrackingFeaturesUsage;

		public SettingsPresenter(IDialogWindow view, UserSettings currentSettings)
			: base(view)
		{
			_currentSettings = currentSettings;
			Title = "Settings";
			ReadProperties();

			// This must run after ReadProperties, so that the saved disabled alerts are already
			// excluded. Run earlier, AlertsToDisable would list every alert.
			SynchronizeDisabledAlerts();
		}

		public SettingsPresenter(UserSettings currentSettings)
			: this(new SettingsView(), currentSettings)
		{
		}

		/// <summary>
		/// Each setter raises change notification on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		public int ListenPort
		{
			get { return _listenPort; }
			set
			{
				_listenPort = value;
				NotifyOfPropertyChange(() => ListenPort);
			}
		}

		public bool AutoUpdate
		{
			get { return _autoUpdate; }
			set
			{
				_autoUpdate = value;
				NotifyOfPropertyChange(() => AutoUpdate);
			}
		}

		public int MaxRepeatedStatementsForSelectNPlusOne
		{
			get { return _maxRepeatedStatementsForSelectNPlusOne; }
			set
			{
				_maxRepeatedStatementsForSelectNPlusOne = value;
				NotifyOfPropertyChange(() => MaxRepeatedStatementsForSelectNPlusOne);
			}
		}
		public int MaxRowCountForExcessiveRowCountSuggestion
		{
			get { return _maxRowCountForExcessiveRowCountSuggestion; }
			set
			{
				_maxRowCountForExcessiveRowCountSuggestion = value;
				NotifyOfPropertyChange(() => MaxRowCountForExcessiveRowCountSuggestion);
			}
		}
		public int MaxRowCountForExcessiveRowCountWarning
		{
			get { return _maxRowCountForExcessiveRowCountWarning; }
			set
			{
				_maxRowCountForExcessiveRowCountWarning = value;
				NotifyOfPropertyChange(() => MaxRowCountForExcessiveRowCountWarning);
			}
		}
		public int MaxRepeatedStatementsForUsingStatementBatching
		{
			get { return _maxRepeatedStatementsForUsingStatementBatching; }
			set
			{
				_maxRepeatedStatementsForUsingStatementBatching = value;
				NotifyOfPropertyChange(() => MaxRepeatedStatementsForUsingStatementBatching);
			}
		}
		public int MaxNumberOfStatementsPerSession
		{
			get { return _maxNumberOfStatementsPerSession; }
			set
			{
				_maxNumberOfStatementsPerSession = value;
				NotifyOfPropertyChange(() => MaxNumberOfStatementsPerSession);
			}
		}

		public string TempFolderPath
		{
			get { return _tempFolderPath; }
			set
			{
				_tempFolderPath = value;
				NotifyOfPropertyChange(() => TempFolderPath);
			}
		}

		public int MaxNumberOfJoinsPerStatement
		{
			get { return _maxNumberOfJoinsPerStatement; }
			set
			{
				_maxNumberOfJoinsPerStatement = value;
				NotifyOfPropertyChange(() => MaxNumberOfJoinsPerStatement);
			}
		}

		public ObservableCollection<string> Namespaces
		{
			get { return _namespaces; }
		}

		public ObservableCollection<string> DisabledAlerts
		{
			get { return _disabledAlerts; }
		}

		public ObservableCollection<string> AlertsToDisable
		{
			get { return _alertsToDisable; }
		}

		public ObservableCollection<IgnoredAlertInfo> IgnoredAlerts
		{
			get { return _ignoredAlerts; }
		}

		public override Nullable<bool> ShowDialog()
		{
			// A false or null result leaves UserSettings untouched, because every edit was made
			// only to local copies.
			Nullable<bool> result = base.ShowDialog();
			if (result ?? false)
				WriteProperties();
			return result;
		}

		/// <summary>
		/// The Preview filter consults CanAddNamespace, which rejects null, empty and already
		/// listed names. The method always returns an empty string.
		/// </summary>
		[Preview("CanAddNamespace")]
		public string AddNamespace(string namespaceToAdd)
		{
			_namespaces.Add(namespaceToAdd);
			return string.Empty;
		}

		public bool CanAddNamespace(string namespaceToAdd)
		{
			return !String.IsNullOrEmpty(namespaceToAdd) && !_namespaces.Contains(namespaceToAdd);
		}

		public void RemoveNamespace(string namespaceToRemove)
		{
			_namespaces.Remove(namespaceToRemove);
		}

		/// <summary>
		/// CanDisableAlert rejects only null or empty names. The re-sync then removes the alert
		/// from AlertsToDisable.
		/// </summary>
		[Preview("CanDisableAlert")]
		public void DisableAlert(string alert)
		{
			_disabledAlerts.Add(alert);
			SynchronizeDisabledAlerts();
		}
		public bool CanDisableAlert(string alert)
		{
			return !String.IsNullOrEmpty(alert);
		}

		/// <summary>
		/// Remove drops the first matching entry. The re-sync then puts the alert back into
		/// AlertsToDisable at its position in AllAlerts.
		/// </summary>
		public void EnableAlert(string alert)
		{
			_disabledAlerts.Remove(alert);
			SynchronizeDisabledAlerts();
		}

		/// <summary>
		/// Only the local list changes here; the stored ignored alerts are replaced only when the
		/// dialog is confirmed.
		/// </summary>
		public void RemoveIgnoredAlert(IgnoredAlertInfo info)
		{
			_ignoredAlerts.Remove(info);
		}

		/// <summary>
		/// The list is rebuilt from scratch, so its order always follows AllAlerts, and Except
		/// yields each alert at most once. For example, AllAlerts {A, B, C} with disabled {B} gives
		/// {A, C}.
		/// </summary>
		private void SynchronizeDisabledAlerts()
		{
			_alertsToDisable.Clear();
			foreach (string alert in AbstractStatementProcessor.AllAlerts.Except(_disabledAlerts))
			{
				_alertsToDisable.Add(alert);
			}
		}

		/// <summary>
		/// Values are assigned through the public setters, so each one raises change notification.
		/// The collections are appended to, which relies on them being empty; they are filled only
		/// here, once, from the constructor.
		/// </summary>
		private void ReadProperties()
		{
			ListenPort = _currentSettings.ListenPort;
			AutoUpdate = _currentSettings.AutoUpdate;
			AvoidTrackingFeaturesUsage = _currentSettings.AvoidTrackingFeaturesUsage;
			MaxRepeatedStatementsForSelectNPlusOne = _currentSettings.Configuration.MaxRepeatedStatementsForSelectNPlusOne;
			MaxRowCountForExcessiveRowCountSuggestion = _currentSettings.Configuration.MaxRowCountForExcessiveRowCountSuggestion;
			MaxRowCountForExcessiveRowCountWarning = _currentSettings.Configuration.MaxRowCountForExcessiveRowCountWarning;
			MaxRepeatedStatementsForUsingStatementBatching = _currentSettings.Configuration.MaxRepeatedStatementsForUsingStatementBatching;
			MaxNumberOfStatementsPerSession = _currentSettings.Configuration.MaxNumberOfStatementsPerSession;
			MaxNumberOfJoinsPerStatement = _currentSettings.Configuration.MaxNumberOfJoinsPerStatement;
			TempFolderPath = _currentSettings.Configuration.TempFolderPath;

			foreach (string ns in _currentSettings.Configuration.InfrastructureNamespaces)
			{
				_namespaces.Add(ns);
			}

			foreach (string alert in _currentSettings.Configuration.DisabledAlerts)
			{
				_disabledAlerts.Add(alert);
			}

			foreach (IgnoredAlertInfo info in _currentSettings.Configuration.IgnoredAlertsOnStatements)
			{
				_ignoredAlerts.Add(info);
			}
		}

		public bool AvoidTrackingFeaturesUsage
		{
			get { return _avoidTrackingFeaturesUsage; }
			set
			{
				_avoidTrackingFeaturesUsage = value;
				NotifyOfPropertyChange(() => AvoidTrackingFeaturesUsage);
			}
		}

		/// <summary>
		/// The old port and temp path are captured before being overwritten. They are used both to
		/// detect a change and to show the previous value in the restart message.
		/// </summary>
		private void WriteProperties()
		{
			_currentSettings.AutoUpdate = AutoUpdate;
			_currentSettings.AvoidTrackingFeaturesUsage = AvoidTrackingFeaturesUsage;

			bool listenPortChanged = (_currentSettings.ListenPort != ListenPort);
			var currentListenPort = _currentSettings.ListenPort;
			_currentSettings.ListenPort = ListenPort;


			_currentSettings.Configuration.MaxRepeatedStatementsForSelectNPlusOne = MaxRepeatedStatementsForSelectNPlusOne;
			_currentSettings.Configuration.MaxRowCountForExcessiveRowCountSuggestion = MaxRowCountForExcessiveRowCountSuggestion;
			_currentSettings.Configuration.MaxRowCountForExcessiveRowCountWarning = MaxRowCountForExcessiveRowCountWarning;
			_currentSettings.Configuration.MaxRepeatedStatementsForUsingStatementBatching = MaxRepeatedStatementsForUsingStatementBatching;
			_currentSettings.Configuration.MaxNumberOfStatementsPerSession = MaxNumberOfStatementsPerSession;
			_currentSettings.Configuration.MaxNumberOfJoinsPerStatement = MaxNumberOfJoinsPerStatement;

			bool tempPathChanged = (_currentSettings.Configuration.TempFolderPath != TempFolderPath);
			string currentTempFolderPath = _currentSettings.Configuration.TempFolderPath;
			_currentSettings.Configuration.TempFolderPath = TempFolderPath;

			// Each stored collection is cleared and then refilled, so removals made in the dialog
			// take effect as well as additions.
			_currentSettings.Configuration.InfrastructureNamespaces.Clear();
			foreach (string ns in _namespaces)
			{
				_currentSettings.Configuration.InfrastructureNamespaces.Add(ns);
			}

			_currentSettings.Configuration.DisabledAlerts.Clear();
			foreach (string alert in _disabledAlerts)
			{
				_currentSettings.Configuration.DisabledAlerts.Add(alert);
			}

			_currentSettings.Configuration.IgnoredAlertsOnStatements.Clear();
			foreach (IgnoredAlertInfo info in _ignoredAlerts)
			{
				_currentSettings.Configuration.IgnoredAlertsOnStatements.Add(info);
			}

			// Saving happens before any restart prompt, so the new values persist even if the
			// restart is declined.
			_currentSettings.Save();

			string message;
			// Example: changing the port from 8080 to 9090 produces a message reading "from 8080
			// to 9090". When both the port and the temp path changed, the port prompt comes first.
			if (listenPortChanged)
			{
				message = String.Format("You chose to change the profiler's listening port from {0} to {1}. Restarting the profiler is required in order to continue.",
					currentListenPort, _currentSettings.ListenPort);
				PromptToRestart(message);

			}
			if (tempPathChanged)
			{
				message = String.Format("You chose to change the profiler's temp folder path from '{0}' to '{1}'. Restarting the profiler is required in order to continue.",
					currentTempFolderPath, _currentSettings.Configuration.TempFolderPath);
				PromptToRestart(message);
			}
		}

		/// <summary>
		/// Only an OK result logs the message and restarts. The application's main window must be a
		/// MainWindow, because the cast throws otherwise.
		/// </summary>
		private void PromptToRestart(string message)
		{
			var result = MessageBox.Show(message, "Restart the profiler");
			if (result != MessageBoxResult.OK)
				return;

			logger.Info(message);
			var profilerForm = (MainWindow)Application.Current.MainWindow;
			profilerForm.Restart();
		}
	}
}
