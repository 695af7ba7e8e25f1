/*
 * Appends each message to a recording file that is created on the first Append, and lets that file
 * be filtered, copied out or removed. The stream stays open between calls, so each method
 * repositions it and leaves it at the end for the next Append.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Google.ProtocolBuffers;
using log4net;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.BackEnd.Messages;

namespace SolsaVels.Profiler.BackEnd.Infrastructure.Logging
{
	/// <summary>
	/// The log of every message the back end took in, kept in a file under the temp folder; a saved
	/// session file is a copy of it. Callers synchronise access.
	/// </summary>
	public class MessageLog : IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(MessageLog));
		private FileStream recording;
		private string recordingPath;

		public void Append(MessageWrapper message, string tempFolderPath)
		{
			try
			{
				if (recording == null)
				{
					Directory.CreateDirectory(tempFolderPath);
					// A name from an earlier recording is reused; only Delete clears it, after
					// which a new GUID-named file is chosen.
					recordingPath = recordingPath ?? Path.Combine(tempFolderPath, "SolsaVels.Profiler." + Guid.NewGuid() + ".recording");
					recording = new FileStream(recordingPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				}
				new MessageStreamWriter<MessageWrapper>(recording).Write(message);
			}
			catch (IOException e)
			{
				// A failed write is only logged, so that message is missing from the recording.
				Log.Error("Could not record a message in " + recordingPath, e);
			}
		}

		/// <summary>Keeps only the messages that match.</summary>
		public void Keep(Func<MessageWrapper, bool> match)
		{
			if (recording == null)
				return;
			var kept = new List<MessageWrapper>();
			recording.Position = 0;
			var reader = new MessageStreamReader(recording);
			MessageWrapper message;
			while ((message = reader.Read()) != null)
			{
				if (match(message))
					kept.Add(message);
			}
			// The kept messages are held in memory while the file is cut to nothing and rewritten.
			recording.SetLength(0);
			var writer = new MessageStreamWriter<MessageWrapper>(recording);
			foreach (var wrapper in kept)
				writer.Write(wrapper);
		}

		public void CopyTo(Stream output)
		{
			if (recording == null)
				return;
			recording.Flush();
			recording.Position = 0;
			recording.CopyTo(output);
			// Moves back to the end so the next Append does not overwrite existing messages.
			recording.Seek(0, SeekOrigin.End);
		}

		public void Delete()
		{
			// Closes the stream first so the file is no longer held open when it is deleted.
			Dispose();
			if (recordingPath != null && File.Exists(recordingPath))
				File.Delete(recordingPath);
			recordingPath = null;
		}

		public void Dispose()
		{
			if (recording != null)
				recording.Dispose();
			recording = null;
		}
	}
}
