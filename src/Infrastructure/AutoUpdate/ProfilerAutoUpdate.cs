/*
 * Runs background update checks through the update framework's singleton manager. Configure must
 * be called first to install the feed reader, web source and temp folder. CheckForUpdates then
 * starts a one-shot timer whose callback asks the manager to check. A found update either only
 * produces a notification or, when auto-update is allowed, is downloaded and prepared, with failed
 * downloads retried after growing delays. Progress is shown through the application model's text
 * properties, and ApplyUpdates installs a prepared package.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;
using log4net;
using NAppUpdate.Framework;
using NAppUpdate.Framework.Sources;

namespace SolsaVels.Profiler.Client.Infrastructure.AutoUpdate
{
	public class ProfilerAutoUpdate
	{
		private const int minute = 1000*60;
		public const string UpgradeToBuildText = "Upgrade to Build #{0}";
		private readonly ApplicationModel model;
		private readonly UpdateManager updateManager;
		private Timer timer;

		private int failuresNumber;
		private bool autoUpdateAllowed;

		public ProfilerAutoUpdate(ApplicationModel model)
		{
			updateManager = UpdateManager.Instance;
			this.model = model;
		}

		public ProfilerAutoUpdate Configure()
		{
			updateManager.UpdateProcessName = Profile.CurrentProfile + "UpdateProcess";
			updateManager.UpdateFeedReader = new AutoUpdateFeedReader();
			updateManager.UpdateSource = new SimpleWebSource(Profile.Current.LatestVersionUrl);
			updateManager.TempFolder = GetUpdateDirectory();

			return this;
		}

		public void CheckForUpdates(bool forceAutoUpdate)
		{
			// Forcing overrides both the user's AutoUpdate setting and the skip for development
			// builds.
			autoUpdateAllowed = forceAutoUpdate || UserSettings.Default.AutoUpdate;
			if (!forceAutoUpdate && OldVersion.IsDevelopmentBuild)
				return;

			StartAutoUpdateTimer();
		}

		private void StartAutoUpdateTimer()
		{
			// The delay grows by two minutes per failure: with 0 failures the check fires at once,
			// after 1 failure in 2 minutes, after 3 in 6 minutes.
			var updateTimerLength = 2 * failuresNumber * minute;
			timer = new Timer(state =>
							 {
                                 // The timer fires once, because its period is infinite, and
                                 // disposes itself, so each retry creates a fresh timer.
                                 if (timer != null)
                                 {
                                     timer.Dispose();
                                     timer = null;
                                 }
			                 	log.InfoFormat("Checking for updates...");
			                 	updateManager.CheckForUpdateAsync(StartDownloadingUpdate);
			                 }, null, updateTimerLength, Timeout.Infinite);
		}

		private void StartDownloadingUpdate(int updates)
		{
			// The callback receives the number of updates found; zero means up to date and a
			// negative count means the check itself failed.
			if (updates == 0)
				return;
			if (updates < 0)
			{
				log.ErrorFormat("Error while checking for updates: {0}", updateManager.LatestError);
				return;
			}

			// The build number was stored by the feed reader installed in Configure while it read
			// the feed during this check.
			var autoUpdateFeedReader = updateManager.UpdateFeedReader as AutoUpdateFeedReader;
			var latestBuild = autoUpdateFeedReader.LatestVersionNumber;

			// Without permission to auto-update, the user only gets the old-version prompt, which
			// appears if far enough behind, and the model shows an upgrade label.
			if (autoUpdateAllowed == false)
			{
				log.InfoFormat("Found an update, show notification of build #{0}", latestBuild.ToString());
				OldVersion.ShowOldVersionWarning(latestBuild);
				model.ApplyNewBuildInfo = string.Format(UpgradeToBuildText, latestBuild.ToString());
				return;
			}

			log.InfoFormat("Found an update, starting downloading build #{0}", latestBuild.ToString());
			updateManager.PrepareUpdatesAsync(success =>
											  {
											  	if (success == false)
											  	{
											  		if (updateManager.LatestError != null)
											  		{
											  			log.ErrorFormat("Error downloading updates: {0}", updateManager.LatestError);
											  		}
											  		model.DownloadingNewBuildInfo += " failed.";
											  		// The post-increment compares the old count, so
											  		// failures with counts 0 through 4 retry five times,
											  		// and the sixth failure shows the old-version
											  		// warning instead.
											  		if (failuresNumber++ < 5)
											  			StartAutoUpdateTimer();
											  		else
											  			OldVersion.ShowOldVersionWarning(latestBuild);
											  		return;
											  	}

											  	// A reported success without the Prepared state also
											  	// counts as a failure, but it is not retried.
											  	if (updateManager.State != UpdateManager.UpdateProcessState.Prepared)
											  	{
											  		model.DownloadingNewBuildInfo += " failed.";
											  		return;
											  	}

											  	model.DownloadingNewBuildInfo = null;
											  	model.ApplyNewBuildInfo = string.Format("Apply build #{0}", latestBuild);
											  });
			// Set right after the asynchronous prepare is started; the callback either appends "
			// failed." to this text or clears it.
			model.DownloadingNewBuildInfo = string.Format("Downloading build #{0}...", latestBuild);
		}

		/// <summary>
		/// Does nothing unless a download has reached the Prepared state; relaunchApplication is
		/// passed straight to the manager.
		/// </summary>
		public static void ApplyUpdates(bool relaunchApplication)
		{
			var updateManager = UpdateManager.Instance;
		    if (updateManager.State != UpdateManager.UpdateProcessState.Prepared)
                return;
			updateManager.ApplyUpdates(relaunchApplication);
		}

		private static string GetUpdateDirectory()
		{
			// Update files are staged in an AutoUpdate folder beside the running executable.
			var mainModulePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
			return Path.Combine(mainModulePath ?? string.Empty, "AutoUpdate");
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(ProfilerAutoUpdate));
	}
}
