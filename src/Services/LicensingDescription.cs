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
				Assembly profilerAssembly = typeof(Rhino.Licensing.LicenseValidator).Assembly;
				using (Stream resourceStream = profilerAssembly.GetManifestResourceStream("SolsaVels.Profiler.Client.Key.public"))
				using (StreamReader reader = new StreamReader(resourceStream))
				{
					return reader.ReadToEnd();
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
				return File.Exists(localLicenseFile) ? localLicenseFile : DefaultLicenseFile;
			}
		}


	}
}
