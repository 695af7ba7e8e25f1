/*
 * Timestamp, alert and overall-usage contracts used by the back end's report code. TotalAndAverage
 * pairs an entity count summed over sessions with that sum divided by the session count.
 */
using System;
using System.Collections.Generic;

namespace SolsaVels.Profiler.BackEnd
{
	public interface IHaveTimestamp
	{
		DateTime Timestamp { get; }
	}

	public interface IAggregatedAlertSnapshot
	{
		AlertInformation Alert { get; }
		int Count { get; }
	}

	/// <summary>A figure over all sessions and its average per session.</summary>
	public class TotalAndAverage
	{
		public int Total { get; set; }
		/// <summary>
		/// Example: a total of 5 over 2 sessions gives 2.5.
		/// </summary>
		public double Average { get; set; }
	}

	public interface IOverallUsageSnapshot
	{
		IEnumerable<IAggregatedAlertSnapshot> AggregatedAlerts { get; }
		IDictionary<string, TotalAndAverage> AggregatedEntities { get; }
		double AverageEntitiesLoadedPerSession { get; }
		double? AverageQueryRowCount { get; }
		double AverageStatementsPerSession { get; }
		int CountOfSessions { get; }
		int NumberOfAlerts { get; }
		int NumberOfEntitiesTypes { get; }
		int NumberOfTransactionCommits { get; }
		int NumberOfTransactionRollbacks { get; }
		int NumberOfTransactions { get; }
	}
}
