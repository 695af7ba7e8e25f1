using System;

namespace SolsaVels.Profiler.BackEnd.Events
{
	/// <summary>Kept in the user settings (UserSettings.ReceivedLicenseInformation); no member is read yet.</summary>
	[Serializable]
	public class ReceivedLicenseInformation
	{
	}
}
