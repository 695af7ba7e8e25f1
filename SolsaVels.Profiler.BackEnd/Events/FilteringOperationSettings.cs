using System;

namespace SolsaVels.Profiler.BackEnd.Events
{
	/// <summary>Kept in the user settings (UserSettings.LastFilteringOperationSettings); no member is read yet.</summary>
	[Serializable]
	public class FilteringOperationSettings
	{
	}
}
