using System;

namespace SolsaVels.Profiler.Client.Model
{
	/// <summary>
	/// ApplicationModel.Statistics, polled with the other views. No back-end getter feeds it, so a
	/// tick has nothing to fetch.
	/// </summary>
	public class StatisticsModel : PollingBase
	{
		public override void TimerTicked(object sender, EventArgs e)
		{
		}
	}
}
