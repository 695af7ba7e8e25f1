namespace SolsaVels.Profiler.BackEnd.InformationRequests
{
	/// <summary>Progress of reading a saved file into the back end.</summary>
	public class LoadFileStatus
	{
		/// <summary>The load has finished (every message processed) or failed.</summary>
		public bool Complete { get; set; }
		/// <summary>Null unless the load failed.</summary>
		public string ExceptionMessage { get; set; }
		public int NumberOfLoadedMessages { get; set; }
		/// <summary>Messages read but not yet processed.</summary>
		public int NumberOfWaitingMessages { get; set; }
	}
}
