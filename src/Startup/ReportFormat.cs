namespace SolsaVels.Profiler.Client.Startup
{
	/// <summary>
	/// The report formats of command-line mode; Xml comes first, so it is the default.
	/// </summary>
	public enum ReportFormat
	{
		Xml,
		Html
	}
}
