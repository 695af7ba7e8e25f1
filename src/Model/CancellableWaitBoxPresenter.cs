/*
 * Modal wait box that polls a caller-supplied status function while a long read runs. The
 * constructor reads the status once. While ShowDialog is open, a 250 ms DispatcherTimer reads it
 * again on each tick, copies the text and counters into properties and raises change notifications
 * for them. The view closes when the status reports completion. If the user closes the dialog with
 * a false result, the cancel callback runs instead.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Views;
using Action=System.Action;

namespace SolsaVels.Profiler.Client.Model
{
	public class CancellableWaitBoxPresenter : DialogPresenter<CancellableWaitBoxView>
	{
		private readonly Action cancel;
		private readonly Func<TaskStatus> onUpdateMessage;
		private DispatcherTimer timer;
		private string message;
		private int loadedMessages;
		private int waitingMessages;
		/// <summary>
		/// Keeps the read-error message box to at most one per presenter, even though polling
		/// continues after it is shown.
		/// </summary>
		private bool exceptionShown;

		public CancellableWaitBoxPresenter(Func<TaskStatus> onUpdateMessage, Action cancel) : base(new CancellableWaitBoxView())
		{
			this.onUpdateMessage = onUpdateMessage;
			this.cancel = cancel;
			RefreshStatus();
			Timer = new DispatcherTimer(DispatcherPriority.Normal)
			{
				Interval = TimeSpan.FromMilliseconds(250)
			};
			Timer.Tick += TimerOnTick;
		}

		private void RefreshStatus()
		{
			var status = onUpdateMessage();
			if(status.ExceptionMessage != null && !exceptionShown)
			{
				exceptionShown = true;
				MessageBox.Show("Failed to read file: " + status.ExceptionMessage, Profile.CurrentProfileDisplayName + " - Read File Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			// On completion the view is closed and the counters keep their last values.
			if(status.Complete)
				View.Close();
			else
			{
				this.Message = status.MessageText;
				this.LoadedMessages = status.LoadedMsgs;
				this.WaitingMessages = status.WaitingMsgs;
			}
		}

		private void TimerOnTick(object sender, EventArgs eventArgs)
		{
			RefreshStatus();
			// The property setters raise no notifications themselves, so the tick raises them
			// after refreshing.
			NotifyOfPropertyChange("Message");
			NotifyOfPropertyChange("LoadedMessages");
			NotifyOfPropertyChange("WaitingMessages");
		}

		protected DispatcherTimer Timer
		{
			get { return timer; }
			set { timer = value; }
		}

		public override bool? ShowDialog()
		{
			Timer.Start();
			try
			{
				var result = base.ShowDialog();
				// Only an explicit false result (a cancelled dialog) calls cancel; true or null
				// does not. The finally block stops the timer whether ShowDialog returns or
				// throws.
				if (result == false)
				{
					cancel();
				}
				return result;
			}
			finally
			{
				Timer.Stop();
			}
		}

		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		public int LoadedMessages
		{
			get { return loadedMessages; }
			set { loadedMessages = value; }
		}

		public int WaitingMessages
		{
			get { return waitingMessages; }
			set { waitingMessages = value; }
		}
	}
}
