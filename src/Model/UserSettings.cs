/*
 * Mutable set of per-user settings that can be serialized to XML or JSON, with one lazily created
 * shared instance in Default. Default is marked ignored by both serializers. Within this class,
 * Default is only ever filled with a new instance holding type defaults. Other code reads flags
 * from it, as TrackingService does with AvoidTrackingFeaturesUsage.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using SolsaVels.Profiler.BackEnd.Events;
using SolsaVels.Profiler.Client.Services.WebApi;

namespace SolsaVels.Profiler.Client.Model
{
    [Serializable]
    public sealed class UserSettings
    {
        #region Fields

        /// <summary>
        /// Backing field for Default; it is created on first read with every property at its type
        /// default (false, 0, null).
        /// </summary>
        private static UserSettings defaultSettings;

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
            get { return defaultSettings ?? (defaultSettings = new UserSettings()); }
	    }

        #endregion
	}
}
