/*
 * Client-side contract for items that carry a timestamp; IStatementModel uses this one.
 */
using System;

namespace SolsaVels.Profiler.Client.Model
{
	public interface IHaveTimestamp
	{
		DateTime Timestamp { get; }
	}
}
