using System.Collections.Generic;

namespace SolsaVels.Profiler.BackEnd.Bridge
{
	/// <summary>What happened in the back end since the client last asked.</summary>
	public class BackendNotifications
	{
		public BackendNotifications()
		{
			OpenedSessions = new List<ISessionIdentity>();
			ClosedSessions = new List<ISessionSummary>();
			AttachedApplications = new List<IProfiledApplicationIdentity>();
			DetachedApplications = new List<IProfiledApplicationIdentity>();
		}

		public List<ISessionIdentity> OpenedSessions { get; private set; }
		public List<ISessionSummary> ClosedSessions { get; private set; }
		public List<IProfiledApplicationIdentity> AttachedApplications { get; private set; }
		public List<IProfiledApplicationIdentity> DetachedApplications { get; private set; }
		/// <summary>Another profiler instance asked this one to come to the front.</summary>
		public bool BringApplicationToFront { get; internal set; }
		/// <summary>The file the other instance passed along, or null.</summary>
		public string ContextFile { get; internal set; }
	}
}
