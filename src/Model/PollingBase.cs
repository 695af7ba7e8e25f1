/*
 * Base classes for views that refresh from the back end on one shared 500 ms dispatcher timer.
 * Activate subscribes an instance's TimerTicked to the timer and Deactivate unsubscribes it.
 * PollingBase<T> fetches a snapshot for each session id on every tick and passes it to Update.
 * After DonePolling, the next tick or ForceUpdate does one last update and sets Finalized, and the
 * tick after that unsubscribes.
 */
using System;
using System.Windows.Threading;

namespace SolsaVels.Profiler.Client.Model
{
	public enum PollingState
	{
		Polling,
		NotFinalized,
		Finalized
	}

	/// <summary>
	/// Polls on the shared timer while active. DonePolling asks for one more poll, after which
	/// PollingBase&lt;T&gt; and Report&lt;T&gt; stop.
	/// </summary>
	public abstract class PollingBase : SelectionBase
	{
		/// <summary>
		/// Created and started when the type is first used, and never stopped. Background priority
		/// runs ticks after higher-priority dispatcher work.
		/// </summary>
		private static readonly DispatcherTimer timer = CreateTimer();

		protected PollingState state;

		protected static DispatcherTimer Timer
		{
			get { return timer; }
		}

		private static DispatcherTimer CreateTimer()
		{
			var dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background)
			{
				Interval = TimeSpan.FromMilliseconds(500)
			};
			dispatcherTimer.Start();
			return dispatcherTimer;
		}

		public abstract void TimerTicked(object sender, EventArgs e);

		public void Activate()
		{
			IsSelected = true;
			// Removing the handler before adding it keeps repeated Activate calls from subscribing
			// it twice.
			Timer.Tick -= TimerTicked;
			Timer.Tick += TimerTicked;
			OnActivate();
		}

		public void Deactivate()
		{
			IsSelected = false;
			Timer.Tick -= TimerTicked;
		}

		public void DonePolling()
		{
			state = PollingState.NotFinalized;
		}

		protected virtual void OnActivate()
		{
		}
	}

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
