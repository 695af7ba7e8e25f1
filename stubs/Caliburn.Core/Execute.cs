// Stand-in for Caliburn.Core (Caliburn 1.x, which no registry serves): runs actions on the UI
// dispatcher given at framework start, or inline when none was given (command-line mode, tests).
using System;
using System.Threading;
using System.Windows.Threading;
using Caliburn.Core.Threading;

namespace Caliburn.Core.Invocation
{
	public interface IDispatcherOperation
	{
		/// <summary>Blocks until the queued action has run.</summary>
		void Wait();
	}

	public static class Execute
	{
		// Only CoreConfiguration.Start touches the WPF dispatcher types, so code that never starts
		// the framework (command line, tests under Mono) never loads them.
		internal static DispatcherInvoker Invoker { get; set; }

		/// <summary>Runs the action on the UI thread and waits for it.</summary>
		public static void OnUIThread(Action action)
		{
			var invoker = Invoker;
			if (invoker == null || invoker.CheckAccess())
				action();
			else
				invoker.Invoke(action);
		}

		/// <summary>Queues the action on the UI thread; with no dispatcher it runs at once.</summary>
		public static IDispatcherOperation OnUIThreadAsync(Action action)
		{
			var invoker = Invoker;
			if (invoker == null)
			{
				action();
				return new CompletedOperation();
			}
			return invoker.BeginInvoke(action);
		}

		/// <summary>Runs the action on the thread pool, then the callback on the UI thread.</summary>
		public static void OnBackgroundThread(Action backgroundAction, Action<BackgroundTaskCompletedEventArgs> uiCallback)
		{
			ThreadPool.QueueUserWorkItem(state =>
			{
				backgroundAction();
				if (uiCallback != null)
					OnUIThread(() => uiCallback(new BackgroundTaskCompletedEventArgs()));
			});
		}

		private class CompletedOperation : IDispatcherOperation
		{
			public void Wait()
			{
			}
		}
	}

	internal class DispatcherInvoker
	{
		private readonly Dispatcher dispatcher;

		public DispatcherInvoker(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		public bool CheckAccess()
		{
			return dispatcher.CheckAccess();
		}

		public void Invoke(Action action)
		{
			dispatcher.Invoke(action);
		}

		public IDispatcherOperation BeginInvoke(Action action)
		{
			return new Operation(dispatcher.BeginInvoke(action));
		}

		private class Operation : IDispatcherOperation
		{
			private readonly DispatcherOperation operation;

			public Operation(DispatcherOperation operation)
			{
				this.operation = operation;
			}

			public void Wait()
			{
				operation.Wait();
			}
		}
	}
}
