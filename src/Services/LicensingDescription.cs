/*
 * Locates licence material: the public key text embedded in this assembly, and the license.xml
 * path to use.
 */
using System;
using System.IO;
using System.Reflection;
using SolsaVels.Profiler.BackEnd.Profiles;

namespace SolsaVels.Profiler.Client.Services
{
	public class LicensingDescription
	{
		public static string PublicKey
		{
			get
			{
				Assembly profilerAssembly = typeof(LicensingDescription).Assembly;
				using (Stream resourceStream = profilerAssembly.GetManifestResourceStream("SolsaVels.Profiler.Client.Key.public"))
				{
					// The publisher's key is not part of the source: without it no licence validates.
					if (resourceStream == null)
						return null;
					using (StreamReader reader = new StreamReader(resourceStream))
					{
						// Returns the whole resource as one string.
						return reader.ReadToEnd();
					}
				}
			}
		}

		public static string DefaultLicenseFile
		{
			get { return Path.Combine(Profile.SettingsDirectory, "license.xml"); }
		}

		public static string LocalLicenseFile
		{
			get
			{
				string localLicenseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.xml");
				// A license.xml beside the executable wins; otherwise the settings-directory path
				// is returned even if no file exists there.
				return File.Exists(localLicenseFile) ? localLicenseFile : DefaultLicenseFile;
			}
		}


	}
}
