/*
 * Reads the running build number and, when it lags the latest build far enough, asks the user
 * whether to open the download page. The running build comes from the application model's build
 * string. A private build is treated as exactly one build behind the latest one, so the feed
 * reader sees it as outdated while the warning never fires for it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Infrastructure.AutoUpdate
{
    public static class OldVersion
    {
        /// <summary>
        /// Marker compared against the trimmed build string to detect a development build.
        /// </summary>
        public const string PrivateBuild = "PRIVATE-BUILD";

        public static void ShowOldVersionWarning(int latestBuild)
        {
            int currentBuild;
            if (TryGetCurrentBuildNumber(latestBuild, out currentBuild) == false)
                return;

            const int buildsBehindForForceUpdate = 25;
            const int buildsBehindForWarnUpdate = 10;
            // Example with latest 120: current 112 is 8 behind and nothing is shown, 105 is 15
            // behind and gets the short message, and 90 is 30 behind and gets the longer
            // no-support message. Exactly 25 behind still gets the short one because the test is
            // strictly greater.
            var buildsBehind = latestBuild - currentBuild;
            if (buildsBehind < buildsBehindForWarnUpdate)
                return;

            var upgradeMessage = "Your [[profile]] Profiler version is too old, you need to download the new version to continue with [[profile]] Profiler.";
            upgradeMessage += Environment.NewLine;
            upgradeMessage += "Do you want to go to the [[profile]] Profiler download page?";
            if (buildsBehind > buildsBehindForForceUpdate)
            {
                upgradeMessage = "Your [[profile]] Profiler version is too old, you need to download the new version to continue with [[profile]] Profiler.";
                upgradeMessage += Environment.NewLine;
                upgradeMessage += "You can continue using this version of the [[profile]] Profiler, but there is no support provided for old versions.";
                upgradeMessage += Environment.NewLine;
                upgradeMessage += "Do you want to go to the [[profile]] Profiler download page?";
            }


            // Placeholders written as [[profile]] are filled in for the current profile before the
            // text is shown.
            AskIfUserWantsToUpgrade(Profile.Current.Translate(upgradeMessage));
        }

        public static bool IsDevelopmentBuild
        {
            get
            {
                return ApplicationModel.GetCurrentBuild().Trim() == PrivateBuild;
            }
        }

        /// <summary>
        /// The latestBuild argument only matters for a private build: with latest 500 a private
        /// build reports 499. Returns false when the string is neither the marker nor an integer.
        /// </summary>
        public static bool TryGetCurrentBuildNumber(int latestBuild, out int currentBuild)
        {
            var currentBuildStr = ApplicationModel.GetCurrentBuild().Trim();
            if(currentBuildStr == PrivateBuild)
            {
                currentBuildStr = (latestBuild - 1).ToString();
            }

            if (int.TryParse(currentBuildStr, out currentBuild) == false)
                return false;
            return true;
        }

        private static void AskIfUserWantsToUpgrade(string message)
        {
            // Yes is the default button; any other answer returns without opening anything.
            var messageBoxResult = MessageBox.Show(
                message,
                Profile.Current.Translate("[[profile]] Profiler is too old, please update the profiler..."),
                MessageBoxButton.YesNo,
                MessageBoxImage.Hand,
                MessageBoxResult.Yes);
            if (messageBoxResult != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                Process.Start(Profile.Current.DownloadUrl);
            }
            catch (Exception ex)
            {
                // Failure to start the download URL is reported in a second message box instead of
                // being thrown.
                MessageBox.Show("Unable to open browser for application update because: " + ex.Message);
            }
        }
    }
}
