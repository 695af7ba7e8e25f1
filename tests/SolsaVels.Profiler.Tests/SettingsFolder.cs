using System;
using System.IO;
using System.Reflection;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Tests
{
	/// <summary>
	/// Keeps a test's files apart from the user's: under Mono the settings folder follows XDG_CONFIG_HOME and the
	/// local application data folder XDG_DATA_HOME.
	/// </summary>
	public static class SettingsFolder
	{
		/// <summary>Runs the action with the variable pointing at a new folder, then restores it and deletes the folder.</summary>
		public static void Use(string variable, Action<string> action)
		{
			var folder = Path.Combine(Path.GetTempPath(), variable + "-" + Guid.NewGuid());
			var previous = Environment.GetEnvironmentVariable(variable);
			Environment.SetEnvironmentVariable(variable, folder);
			try
			{
				action(folder);
			}
			finally
			{
				Environment.SetEnvironmentVariable(variable, previous);
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		/// <summary>The user settings as the next start reads them from the settings file.</summary>
		public static UserSettings ReadBack()
		{
			return (UserSettings)typeof(UserSettings).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		}
	}
}
