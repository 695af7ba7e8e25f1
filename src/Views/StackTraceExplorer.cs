/*
 * Opens the source file of a stack trace frame with the program the system associates with it,
 * or says that the file is not on this machine.
 */
using System.Diagnostics;
using System.IO;
using SolsaVels.Profiler.Appender.StackTraces;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Views
{
	public static class StackTraceExplorer
	{
		public static void ShowToUser(StackTraceFrame frame)
		{
			if (string.IsNullOrEmpty(frame.Filename) || File.Exists(frame.Filename) == false)
			{
				new MessagePresenter
				{
					Title = "Stack trace",
					Message = "The source file of " + frame.Type + "." + frame.Method + " was not found on this machine."
				}.ShowDialog();
				return;
			}
			Process.Start(frame.Filename);
		}
	}
}
