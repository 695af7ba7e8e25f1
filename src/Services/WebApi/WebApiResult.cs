using System;

namespace SolsaVels.Profiler.Client.Services.WebApi
{
	/// <summary>
	/// An answer received from the web site, kept in the user settings.
	/// </summary>
	[Serializable]
	public class WebApiResult<T>
	{
	}
}
