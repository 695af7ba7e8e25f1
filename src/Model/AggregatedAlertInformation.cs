/*
 * Pairs an alert with a count, built straight from a key/value pair such as one dictionary entry
 * mapping alerts to counts.
 */
using System.Collections.Generic;
using SolsaVels.Profiler.BackEnd;

namespace SolsaVels.Profiler.Client.Model
{
	public class AggregatedAlertInformation : IAggregatedAlertSnapshot
	{
		public AggregatedAlertInformation(KeyValuePair<AlertInformation, int> pair)
		{
			Alert = pair.Key;
			Count = pair.Value;
		}

		public AlertInformation Alert { get; set; }

		public int Count { get; set; }
	}
}
