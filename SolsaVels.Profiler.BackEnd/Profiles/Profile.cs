using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Infrastructure.Connections;

namespace SolsaVels.Profiler.BackEnd.Profiles
{
	/// <summary>
	/// The product flavour this build runs as: its names, the words it uses in texts, the features
	/// it shows, the connection kinds it offers and its web addresses. There is one profile, and it
	/// is fixed for the process.
	/// </summary>
	public class Profile
	{
		/// <summary>
		/// When set, every web address is built from this root instead of the default one, so that
		/// a run can be pointed at another server (tests point it at this machine).
		/// </summary>
		public const string RootUrlVariable = "SOLSAVELS_PROFILER_ROOT_URL";

		private static readonly Profile current = new Profile("Sql", "Sql Profiler", "sqlprofiler", "Session", "Sessions",
			SupportedFeatures.Sql, SupportedFeatures.Entities, SupportedFeatures.ClassSize);

		private readonly string name;
		private readonly string displayName;
		private readonly string shortName;
		private readonly string sessionWord;
		private readonly string sessionsWord;
		private readonly SupportedFeatures[] features;

		private Profile(string name, string displayName, string shortName, string sessionWord, string sessionsWord, params SupportedFeatures[] features)
		{
			this.name = name;
			this.displayName = displayName;
			this.shortName = shortName;
			this.sessionWord = sessionWord;
			this.sessionsWord = sessionsWord;
			this.features = features;
		}

		public static Profile Current
		{
			get { return current; }
		}

		public static string CurrentProfile
		{
			get { return current.name; }
		}

		public static string CurrentProfileDisplayName
		{
			get { return current.displayName; }
		}

		/// <summary>
		/// The per-user folder for the licence and the agreement file; created when missing.
		/// </summary>
		public static string SettingsDirectory
		{
			get
			{
				var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), current.displayName);
				Directory.CreateDirectory(directory);
				return directory;
			}
		}

		/// <summary>
		/// Letters and digits only, so it can stand as a host name label.
		/// </summary>
		public string ShortName
		{
			get { return shortName; }
		}

		public bool Supports(SupportedFeatures feature)
		{
			return features.Contains(feature);
		}

		public string Translate(string text)
		{
			if (text == null)
				return null;
			return text
				.Replace("[[profile]]", name)
				.Replace("[[sessions]]", sessionsWord)
				.Replace("[[session]]", sessionWord);
		}

		/// <summary>
		/// True only when the licence's profile names this profile.
		/// </summary>
		public bool IsMatch(string licenseProfile)
		{
			return string.Equals(licenseProfile, name, StringComparison.Ordinal);
		}

		public IList<IConnectionDefinition> GetAvailableConnectionTypes()
		{
			return new List<IConnectionDefinition>
			{
				new SqlServerConnectionDefinition(),
				new MySqlConnectionDefinition(),
				new NpgsqlConnectionDefinition(),
				new OracleConnectionDefinition()
			};
		}

		public string RootUrl
		{
			get
			{
				var rootUrl = Environment.GetEnvironmentVariable(RootUrlVariable);
				return string.IsNullOrEmpty(rootUrl) ? "https://solsavels.example/" + shortName : rootUrl.TrimEnd('/');
			}
		}

		public string HomeUrl
		{
			get { return RootUrl; }
		}

		public string AboutUrl
		{
			get { return RootUrl + "/about"; }
		}

		public string CommercialSupportUrl
		{
			get { return RootUrl + "/support"; }
		}

		public string DownloadUrl
		{
			get { return RootUrl + "/download"; }
		}

		public string TrialRegistrationUrl
		{
			get { return RootUrl + "/trial"; }
		}

		/// <summary>
		/// Text naming the latest build, as "&lt;profile&gt;.Profiler-Build-&lt;number&gt;".
		/// </summary>
		public string LatestVersionUrl
		{
			get { return RootUrl + "/builds/latest"; }
		}

		/// <summary>
		/// The zip file of the latest build.
		/// </summary>
		public string LatestVersionDownloadUrl
		{
			get { return RootUrl + "/builds/latest/download"; }
		}

		/// <summary>
		/// Error reports are posted here; the reply is the report's id.
		/// </summary>
		public string ErrorUrl
		{
			get { return RootUrl + "/errors"; }
		}

		public string GenerateErrorReportUrl(string reportId)
		{
			return ErrorUrl + "/" + Uri.EscapeDataString(reportId);
		}

		public string GenerateAlertUrl(string helpTopic)
		{
			return RootUrl + "/learn/alerts/" + helpTopic;
		}

		public string GetFaqTopic(string topic)
		{
			return RootUrl + "/faq/" + topic;
		}
	}
}
