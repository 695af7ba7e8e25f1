using System;

namespace SolsaVels.Profiler.Client.Model
{
	public abstract class PollingBase<T> : PollingBase
	{
		private readonly Func<Guid, T> getSnapshot;
		private readonly Guid[] sessionIds;

		protected PollingBase(Func<Guid, T> getSnapshot, params Guid[] sessionIds)
		{
			this.sessionIds = sessionIds;
			this.getSnapshot = getSnapshot;
		}

		public override void TimerTicked(object sender, EventArgs e)
		{
			if (state == PollingState.Finalized)
			{
				Timer.Tick -= TimerTicked;
				return;
			}

			foreach (Guid sessionId in sessionIds)
			{
				Update(getSnapshot(sessionId));
			}

			if(state==PollingState.NotFinalized)
				state = PollingState.Finalized;
		}

		public void ForceUpdate()
		{
			foreach (Guid sessionId in sessionIds)
			{
				Update(getSnapshot(sessionId));
			}
			if (state == PollingState.NotFinalized)
				state = PollingState.Finalized;
		}

		protected abstract void Update(T snapshot);
	}
}
