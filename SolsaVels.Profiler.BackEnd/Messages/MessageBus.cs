using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace SolsaVels.Profiler.BackEnd.Messages
{
	/// <summary>
	/// Hands received messages, in order of arrival, to the analysers on one thread of its own,
	/// so that the readers of connections and files never wait on the analysis.
	/// </summary>
	public class MessageBus : IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(MessageBus));

		private readonly Queue<Action> queue = new Queue<Action>();
		private Thread thread;
		private bool busy;
		private bool disposed;

		public void Enqueue(Action work)
		{
			lock (queue)
			{
				queue.Enqueue(work);
				Monitor.PulseAll(queue);
			}
		}

		/// <summary>Starts dispatching; calling it again does nothing.</summary>
		public void Start()
		{
			lock (queue)
			{
				if (thread != null || disposed)
					return;
				thread = new Thread(Run) { IsBackground = true, Name = "Profiler message bus" };
				thread.Start();
			}
		}

		/// <summary>Blocks until every message queued so far has been processed.</summary>
		public void WaitForAllMessages()
		{
			lock (queue)
			{
				while ((queue.Count > 0 || busy) && disposed == false && thread != null)
					Monitor.Wait(queue);
			}
		}

		private void Run()
		{
			while (true)
			{
				Action work;
				lock (queue)
				{
					busy = false;
					Monitor.PulseAll(queue);
					while (queue.Count == 0 && disposed == false)
						Monitor.Wait(queue);
					if (disposed)
						return;
					work = queue.Dequeue();
					busy = true;
				}
				try
				{
					work();
				}
				catch (Exception e)
				{
					Log.Error("Could not process a profiler message", e);
				}
			}
		}

		public void Dispose()
		{
			lock (queue)
			{
				disposed = true;
				queue.Clear();
				Monitor.PulseAll(queue);
			}
		}
	}
}
