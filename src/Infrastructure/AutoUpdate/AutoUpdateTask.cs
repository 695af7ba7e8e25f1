/*
 * Downloads and unpacks an update package for the update framework. Prepare empties and recreates
 * the framework's temp folder, fetches the package from the profile's download URL and extracts it
 * there. Each extracted file name is recorded so that GetColdUpdates can later pair it with its
 * extracted copy for replacement. Prepare must run first, because GetColdUpdates yields nothing
 * while the list is null. Execute and Rollback do no work and report success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SolsaVels.Profiler.BackEnd.Profiles;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using NAppUpdate.Framework;
using NAppUpdate.Framework.Conditions;
using NAppUpdate.Framework.Sources;
using NAppUpdate.Framework.Tasks;
using Path = System.IO.Path;

namespace SolsaVels.Profiler.Client.Infrastructure.AutoUpdate
{
    public class AutoUpdateTask : IUpdateTask
    {
        /// <summary>
        /// Entry names relative to the update directory, filled by Extract; null until a Prepare
        /// call reaches extraction.
        /// </summary>
        private IList<string> filesList;
        private readonly string updateDirectory;

        public AutoUpdateTask()
        {
            Attributes = new Dictionary<string, string>();
            UpdateConditions = new BooleanCondition();
            // The temp folder is read once at construction, so the manager's TempFolder must
            // already be set when this task is created.
            updateDirectory = UpdateManager.Instance.TempFolder;
        }

        #region IUpdateTask Members

        public IDictionary<string, string> Attributes { get; private set; }
        public string Description { get; set; }
        public BooleanCondition UpdateConditions { get; set; }

        public bool Prepare(IUpdateSource source)
        {
            // A leftover folder from an earlier run is removed; if deletion fails the error is
            // ignored and extraction proceeds into whatever remains.
            if (Directory.Exists(updateDirectory))
            {
                try
                {
                    Directory.Delete(updateDirectory, true);
                }
                catch
                {
                }
            }
            Directory.CreateDirectory(updateDirectory);
            string zipLocation = null;
            try
            {
                // GetData reports the local path of the downloaded file through zipLocation. A
                // false result or an empty path returns false, while an exception is logged and
                // rethrown wrapped in UpdateProcessFailedException.
                if (source.GetData(Profile.Current.LatestVersionDownloadUrl, String.Empty, ref zipLocation) == false)
                    return false;
            }
            catch (Exception e)
            {
                log.Error("Cannot get update package from source", e);
                throw new UpdateProcessFailedException("Couldn't get Data from source", e);
            }
            if (string.IsNullOrEmpty(zipLocation))
                return false;

            return Extract(zipLocation);
        }

        private bool Extract(string zipLocation)
        {
            var totalSizeOfFiles = 0;
            using (var zf = new ZipFile(zipLocation))
            {
                // The whole archive is tested before anything is written, so a corrupt package
                // throws without leaving partial files.
                if (zf.TestArchive(true) == false)
                {
					log.ErrorFormat("Update package zip file was corrupt");
                    throw new InvalidOperationException("Zip file was corrupt");
                }

                var fs = new FileStream(zipLocation, FileMode.Open, FileAccess.Read);
                using (var s = new ZipInputStream(fs))
                {
                    filesList = new List<string>();
                    ZipEntry e;
                    while ((e = s.GetNextEntry()) != null)
                    {
                        if (e.IsDirectory)
                            continue;
                        // Configuration files in the package are never extracted, so they are
                        // never registered for replacement.
                        if (".config".Equals(Path.GetExtension(e.Name), StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }
                        // Entry names may contain relative segments; an entry like ..\x.dll
                        // resolves outside the folder, and it aborts the whole extraction with an
                        // exception rather than being skipped.
                        var fileToCreate = Path.Combine(updateDirectory, e.Name);
                        if (IsInsideUpdateDirectory(fileToCreate) == false)
                        {
                            log.ErrorFormat("Update package entry {0} points outside of the update directory", e.Name);
                            throw new InvalidOperationException("Zip file contains an entry outside of the update directory");
                        }
                        // An existing file is replaced, and any subfolders named in the entry path
                        // are created before writing.
                        if (File.Exists(fileToCreate))
                            File.Delete(fileToCreate);
                        Directory.CreateDirectory(Path.GetDirectoryName(fileToCreate));
                        using (FileStream fw = File.Create(fileToCreate))
                        {
                            s.CopyTo(fw);
                            totalSizeOfFiles += (int)fw.Length;
                        }
                        // The relative entry name is stored, not the full path; GetColdUpdates
                        // combines it with the folder again.
                        filesList.Add(e.Name);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares full paths without regard to case. The added trailing separator matters: with
        /// base C:\app\AutoUpdate\, the path C:\app\AutoUpdateX\a.dll fails while
        /// C:\app\AutoUpdate\lib\a.dll passes. An empty folder setting falls back to the working
        /// directory.
        /// </summary>
        private bool IsInsideUpdateDirectory(string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(updateDirectory) ? "." : updateDirectory);
            if (basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerator<KeyValuePair<string, object>> GetColdUpdates()
        {
            if (filesList != null)
            {
                var updateDirectoryPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                foreach (string fileName in filesList)
                {
                    // Each pair maps a file name to its extracted copy; because of yield, the
                    // debug line for an item is logged only when the consumer asks for the next
                    // one.
                    yield return new KeyValuePair<string, object>(fileName,
                                                                  Path.Combine(updateDirectory, fileName));
                    log.DebugFormat("Registering file {0} to be updated with {1}",
                                    fileName,
                                    Path.Combine(updateDirectory, fileName));
                }
            }
        }

        public bool Execute()
        {
            return true;
        }

        public bool Rollback()
        {
            return true;
        }

        #endregion

		private static readonly ILog log = LogManager.GetLogger(typeof(AutoUpdateTask));
	}
}
