// Stand-in for NAppUpdate.Framework (which no registry serves): checks a feed for update tasks,
// prepares them in the background and applies them, copying prepared files over the application's
// own files through a small updater script once the application has exited.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NAppUpdate.Framework.FeedReaders;
using NAppUpdate.Framework.Sources;
using NAppUpdate.Framework.Tasks;

namespace NAppUpdate.Framework
{
	public class UpdateManager
	{
		public enum UpdateProcessState
		{
			NotChecked,
			Checked,
			Prepared
		}

		private static readonly UpdateManager instance = new UpdateManager();
		private IList<IUpdateTask> tasks = new List<IUpdateTask>();
		private string updateProcessName;

		public static UpdateManager Instance
		{
			get { return instance; }
		}

		public string TempFolder { get; set; }

		public string UpdateProcessName
		{
			set { updateProcessName = value; }
		}

		public IUpdateFeedReader UpdateFeedReader { get; set; }

		public IUpdateSource UpdateSource { private get; set; }

		public Exception LatestError { get; private set; }

		public UpdateProcessState State { get; private set; }

		/// <summary>Reads the feed in the background; the callback gets the number of tasks, or -1 on error.</summary>
		public void CheckForUpdateAsync(Action<int> callback)
		{
			ThreadPool.QueueUserWorkItem(state =>
			{
				int count;
				try
				{
					tasks = UpdateFeedReader.Read(UpdateSource.GetUpdatesFeed());
					State = UpdateProcessState.Checked;
					count = tasks.Count;
				}
				catch (Exception e)
				{
					LatestError = e;
					count = -1;
				}
				callback(count);
			});
		}

		/// <summary>Prepares every task in the background; the callback gets the outcome.</summary>
		public void PrepareUpdatesAsync(Action<bool> callback)
		{
			ThreadPool.QueueUserWorkItem(state =>
			{
				bool prepared;
				try
				{
					prepared = tasks.All(task => task.Prepare(UpdateSource));
					if (prepared)
						State = UpdateProcessState.Prepared;
				}
				catch (Exception e)
				{
					LatestError = e;
					prepared = false;
				}
				callback(prepared);
			});
		}

		/// <summary>
		/// Executes every task (rolling back the executed ones if one fails). The cold updates are
		/// left to an updater script, which waits for this process to end, copies each prepared file
		/// over its target next to the exe and, if asked, starts the application again; this
		/// process then ends.
		/// </summary>
		public void ApplyUpdates(bool relaunchApplication)
		{
			var executed = new List<IUpdateTask>();
			foreach (var task in tasks)
			{
				if (!task.Execute())
				{
					executed.ForEach(t => t.Rollback());
					throw new UpdateProcessFailedException("Update task failed: " + task.Description, null);
				}
				executed.Add(task);
			}

			var coldUpdates = new List<KeyValuePair<string, object>>();
			foreach (var task in tasks)
			{
				var enumerator = task.GetColdUpdates();
				while (enumerator.MoveNext())
					coldUpdates.Add(enumerator.Current);
			}
			if (coldUpdates.Count == 0)
				return;

			var current = Process.GetCurrentProcess();
			var exe = current.MainModule.FileName;
			var appFolder = Path.GetDirectoryName(exe);
			var script = new StringBuilder();
			script.AppendLine("@echo off");
			script.AppendLine(":wait");
			script.AppendLine(string.Format("tasklist /FI \"PID eq {0}\" | find \"{0}\" >NUL && (ping -n 2 127.0.0.1 >NUL & goto wait)", current.Id));
			foreach (var update in coldUpdates)
			{
				var target = Path.Combine(appFolder, update.Key);
				script.AppendLine(string.Format("if not exist \"{0}\\\" mkdir \"{0}\"", Path.GetDirectoryName(target)));
				script.AppendLine(string.Format("copy /Y \"{0}\" \"{1}\" >NUL", update.Value, target));
			}
			if (relaunchApplication)
				script.AppendLine(string.Format("start \"\" \"{0}\"", exe));

			Directory.CreateDirectory(TempFolder);
			var scriptFile = Path.Combine(TempFolder, updateProcessName + ".cmd");
			File.WriteAllText(scriptFile, script.ToString());
			Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + scriptFile + "\"")
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				WorkingDirectory = appFolder
			});
			Environment.Exit(0);
		}
	}

	public class UpdateProcessFailedException : Exception
	{
		public UpdateProcessFailedException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}

namespace NAppUpdate.Framework.FeedReaders
{
	public interface IUpdateFeedReader
	{
		IList<IUpdateTask> Read(string feed);
	}
}

namespace NAppUpdate.Framework.Tasks
{
	using NAppUpdate.Framework.Conditions;

	public interface IUpdateTask
	{
		IDictionary<string, string> Attributes { get; }
		string Description { get; set; }
		BooleanCondition UpdateConditions { get; set; }
		bool Prepare(IUpdateSource source);
		IEnumerator<KeyValuePair<string, object>> GetColdUpdates();
		bool Execute();
		bool Rollback();
	}
}

namespace NAppUpdate.Framework.Conditions
{
	/// <summary>The conditions a task carries; the client sets none.</summary>
	public class BooleanCondition
	{
	}
}
