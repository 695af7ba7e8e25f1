namespace SolsaVels.Profiler.Appender.StackTraces
{
	/// <summary>
	/// The call stack of the profiled application when it ran a statement, innermost frame first.
	/// </summary>
	public class StackTraceInfo
	{
		public StackTraceFrame[] Frames { get; set; }
	}

	public class StackTraceFrame
	{
		/// <summary>Full name of the declaring type, e.g. "Shop.Orders.OrderService".</summary>
		public string Type { get; set; }
		/// <summary>Namespace of the declaring type, matched against the infrastructure namespaces.</summary>
		public string Namespace { get; set; }
		public string Method { get; set; }
		public string Filename { get; set; }
		public int Line { get; set; }
		public int Column { get; set; }
	}
}
