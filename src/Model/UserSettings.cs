/*
 * Mutable set of per-user settings that can be serialized to XML or JSON, with one lazily created
 * shared instance in Default. Default is marked ignored by both serializers. Default is read back
 * from the JSON file in the user's settings folder, or, on the first start, created with its
 * defaults and saved there, so that UserId is kept. Save writes it back. Other code reads flags
 * from it, as TrackingService does with AvoidTrackingFeaturesUsage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Events;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.RemoteConnections;
using SolsaVels.Profiler.Client.Services.WebApi;

namespace SolsaVels.Profiler.Client.Model
{
    [Serializable]
    public sealed class UserSettings
    {
        #region Fields

        /// <summary>
        /// Backing field for Default; it is read from the settings file on first read.
        /// </summary>
        private static UserSettings defaultSettings;

        /// <summary>
        /// The port the profiled applications send to when nothing else is set.
        /// </summary>
        private const int DefaultListenPort = 22897;

        /// <summary>
        /// Type names are written for the filters, which are held by their interface.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented
        };

        public UserSettings()
        {
            Configuration = new BackendConfiguration();
            ListenPort = DefaultListenPort;
            UserId = Guid.NewGuid();
            Filters = new List<IFilter>();
            ConnectionInfo = new List<ConnectionInfo>();
            RemoteConnections = new List<PersistentRemoteConnection>();
        }

        public BackendConfiguration Configuration { get; set; }
        public int ListenPort { get; set; }
        public bool AutoUpdate { get; set; }
        public Guid UserId { get; set; }
        public List<IFilter> Filters { get; set; }
        public List<ConnectionInfo> ConnectionInfo { get; set; }
        public List<PersistentRemoteConnection> RemoteConnections { get; set; }

        /// <summary>
        /// The connection chosen in the connections dialog, or null.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ConnectionInfo CurrentConnection
        {
            get { return ConnectionInfo.FirstOrDefault(x => x.IsSelected); }
        }

		public bool AvoidTrackingFeaturesUsage { get; set; }
		/// <summary>
		/// DateTime properties stay at DateTime.MinValue until assigned.
		/// </summary>
		public DateTime NoCrashTime { get; set; }
		public int CrashCount { get; set; }
		public int ExceptionCount { get; set; }
		public DateTime LastQueryClickTime { get; set; }
        public string ApplicationLocation { get; set; }
        public bool PreferSystemProxy { get; set; }
        public string LastSelectedProfile { get; set; }
        public int MinimumSqlForFileToEndInFileExtension { get; set; }
        public bool TopMostWindow { get; set; }
        /// <summary>
        /// Null until assigned, like the other list and object properties, because nothing here
        /// initialises them; readers must allow for that.
        /// </summary>
        public List<int> LastUsedBreakpoints { get; set; }
        public string UseMdiWindow { get; set; }
        public bool GlobalHotKeySet { get; set; }
		public bool IncludeHostNameInport { get; set; }
        public FilteringOperationSettings LastFilteringOperationSettings { get; set; }
        public int LastSessionCount { get; set; }

		public WebApiResult<bool> ApplicationEulaApproved { get; set; }
		public bool TelemetryConsent { get; set; }
		/// <summary>
		/// Wraps a nullable bool, so it can hold a third, unset state besides true and false.
		/// </summary>
		public WebApiResult<bool?> ScriptTelemetryEulaApproved { get; set; }
		public DateTime LastScriptTelemetryEulaApprovedCheck { get; set; }

		/// <summary>
		/// Gets a value indicating whether [send export usage data].
		/// </summary>
		/// <value><c>true</c> if [send export usage data]; otherwise, <c>false</c>.</value>
		public bool SendExportUsageData { get; set; }

		/// <summary>
		/// Gets or sets the license token info.
		/// </summary>
		/// <value>The license token info.</value>
        public ReceivedLicenseInformation ReceivedLicenseInformation { get; set; }

        /// <summary>
        /// sql filter by execution time in milliseconds
        /// </summary>
        public int MinTime { get; set; }

        /// <summary>
        /// sql filter by execution count
        /// </summary>
        public int MaxCountOfSameQuery { get; set; }
        public bool IsMdiWindow { get; set; }
        public string LLBLGENView { get; set; }
        public double DiffWindowTop { get; set; }
        public double DiffWindowLeft { get; set; }
        public string SendersNotToNotify { get; set; }

        public List<string> UpdateChannelHistory { get; set; }

        public string TinySql { get; set; }
        public bool CompressToGzip { get; set; }

        public bool ExactFilter { get; set; }

        public double StackTraceWindowTop { get; set; }
		public double StackTraceWindowLeft { get; set; }

	    public string License { get; set; }

	    [XmlIgnore]
        [JsonIgnore]
        public static UserSettings Default
        {
            // The ?? assignment creates the instance on first read and returns that same instance
            // afterwards.
            get { return defaultSettings ?? (defaultSettings = Load()); }
	    }

        private static string FileName
        {
            get { return Path.Combine(Profile.SettingsDirectory, "UserSettings.json"); }
        }

        private static UserSettings Load()
        {
            if (File.Exists(FileName))
                return JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(FileName), SerializerSettings);
            var settings = new UserSettings();
            settings.Save();
            return settings;
        }

        public void Save()
        {
            File.WriteAllText(FileName, JsonConvert.SerializeObject(this, SerializerSettings));
        }

        #endregion
	}
}
