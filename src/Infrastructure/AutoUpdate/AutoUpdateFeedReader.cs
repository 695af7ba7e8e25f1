/*
 * Decides for the update framework whether the server feed names a newer build. The feed text is
 * searched for the current profile's build marker, and its number is compared with the running
 * build. A single update task is returned only when the running build is older. The parsed number
 * is kept in LatestVersionNumber for callers that read it after a check.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SolsaVels.Profiler.BackEnd.Profiles;
using NAppUpdate.Framework.FeedReaders;
using NAppUpdate.Framework.Tasks;

namespace SolsaVels.Profiler.Client.Infrastructure.AutoUpdate
{
    public class AutoUpdateFeedReader : IUpdateFeedReader
    {
        private int _latestVersionNumber;
        public int LatestVersionNumber
        {
            get { return _latestVersionNumber; }
            set { _latestVersionNumber = value; }
        }

        public IList<IUpdateTask> Read(string feed)
        {
            if (NeedToUpdate(feed))
                return new List<IUpdateTask>
                {
                    new AutoUpdateTask()
                };
            return new List<IUpdateTask>();
        }

        protected bool NeedToUpdate(string serverVersion)
        {
            // The profile name is placed before an escaped dot, so for a profile Foo, text
            // containing Foo.Profiler-Build-1234 yields 1234; no match or an unparsable number
            // means no update.
            var buildNumberMatch = Regex.Match(serverVersion, Profile.CurrentProfile + @"\.Profiler-Build-(\d+)");
			if(buildNumberMatch.Success==false)
				return false;
			int latestBuild;
			if(int.TryParse(buildNumberMatch.Groups[1].Value, out latestBuild) == false)
				return false;

			int currentVersion;
            if (OldVersion.TryGetCurrentBuildNumber(latestBuild, out currentVersion) == false)
                return false;

            // Stored whenever both numbers are known, even when the running build is already
            // current and false is returned.
            LatestVersionNumber = latestBuild;
            return (currentVersion < latestBuild);
        }
    }
}
