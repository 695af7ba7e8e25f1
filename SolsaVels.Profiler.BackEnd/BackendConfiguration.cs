using System;
using System.Collections.Generic;
using System.IO;

namespace SolsaVels.Profiler.BackEnd
{
	/// <summary>
	/// The back end's settings, stored inside the user settings (XML or JSON). The collections
	/// start out null so that a serializer fills them without doubling defaults; EnsureIsValid puts
	/// the defaults in.
	/// </summary>
	[Serializable]
	public class BackendConfiguration
	{
		public BackendConfiguration()
		{
			MaxRepeatedStatementsForSelectNPlusOne = 20;
			MaxRowCountForExcessiveRowCountSuggestion = 100;
			MaxRowCountForExcessiveRowCountWarning = 1000;
			MaxRepeatedStatementsForUsingStatementBatching = 15;
			MaxNumberOfStatementsPerSession = 30;
			MaxNumberOfJoinsPerStatement = 6;
			TempFolderPath = Path.GetTempPath();
		}

		public int MaxRepeatedStatementsForSelectNPlusOne { get; set; }
		public int MaxRowCountForExcessiveRowCountSuggestion { get; set; }
		public int MaxRowCountForExcessiveRowCountWarning { get; set; }
		public int MaxRepeatedStatementsForUsingStatementBatching { get; set; }
		public int MaxNumberOfStatementsPerSession { get; set; }
		public int MaxNumberOfJoinsPerStatement { get; set; }

		/// <summary>Where the back end keeps its recording of received messages.</summary>
		public string TempFolderPath { get; set; }

		/// <summary>Stack frames in these namespaces (or below them) are not the user's code.</summary>
		public List<string> InfrastructureNamespaces { get; set; }

		/// <summary>Titles of alerts that are never raised.</summary>
		public List<string> DisabledAlerts { get; set; }

		public List<IgnoredAlertInfo> IgnoredAlertsOnStatements { get; set; }

		public void EnsureIsValid()
		{
			var defaults = new BackendConfiguration();
			if (MaxRepeatedStatementsForSelectNPlusOne <= 0)
				MaxRepeatedStatementsForSelectNPlusOne = defaults.MaxRepeatedStatementsForSelectNPlusOne;
			if (MaxRowCountForExcessiveRowCountSuggestion <= 0)
				MaxRowCountForExcessiveRowCountSuggestion = defaults.MaxRowCountForExcessiveRowCountSuggestion;
			if (MaxRowCountForExcessiveRowCountWarning <= 0)
				MaxRowCountForExcessiveRowCountWarning = defaults.MaxRowCountForExcessiveRowCountWarning;
			if (MaxRepeatedStatementsForUsingStatementBatching <= 0)
				MaxRepeatedStatementsForUsingStatementBatching = defaults.MaxRepeatedStatementsForUsingStatementBatching;
			if (MaxNumberOfStatementsPerSession <= 0)
				MaxNumberOfStatementsPerSession = defaults.MaxNumberOfStatementsPerSession;
			if (MaxNumberOfJoinsPerStatement <= 0)
				MaxNumberOfJoinsPerStatement = defaults.MaxNumberOfJoinsPerStatement;
			if (string.IsNullOrEmpty(TempFolderPath))
				TempFolderPath = defaults.TempFolderPath;
			if (InfrastructureNamespaces == null)
				InfrastructureNamespaces = new List<string> { "System", "Microsoft", "NHibernate", "SolsaVels.Profiler.Appender" };
			if (DisabledAlerts == null)
				DisabledAlerts = new List<string>();
			if (IgnoredAlertsOnStatements == null)
				IgnoredAlertsOnStatements = new List<IgnoredAlertInfo>();
		}
	}

	/// <summary>An alert the user chose not to see again on one statement (same SQL, same stack).</summary>
	[Serializable]
	public class IgnoredAlertInfo
	{
		/// <summary>The alert's title.</summary>
		public string Alert { get; set; }
		public string RawSql { get; set; }
		/// <summary>The Method of each stack frame, innermost first.</summary>
		public string[] StackTraceFrames { get; set; }
	}
}
