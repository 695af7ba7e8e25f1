using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.ProtocolBuffers;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.Appender.StackTraces;
using MessageType = SolsaVels.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace SolsaVels.Profiler.Tests
{
	/// <summary>
	/// Plays a profiled application: builds appender messages and sends them to a listening
	/// profiler port, or writes them to a file as the profiler saves them.
	/// </summary>
	public static class AppenderFeed
	{
		private static DateTime clock = new DateTime(2024, 1, 1, 12, 0, 0);

		private static MessageWrapper.Builder Message(MessageType type, string sessionId)
		{
			clock = clock.AddMilliseconds(10);
			return new MessageWrapper.Builder { MessageId = Guid.NewGuid().ToString(), Type = type, SessionId = sessionId, Timestamp = clock };
		}

		public static MessageWrapper.Builder Opened(string sessionId, string name = null, string url = null)
		{
			var message = Message(MessageType.SessionOpened, sessionId);
			message.Name = name;
			message.Url = url;
			return message;
		}

		public static MessageWrapper.Builder Closed(string sessionId)
		{
			return Message(MessageType.SessionClosed, sessionId);
		}

		/// <summary>
		/// A statement; IsSelect and IsTransaction ("begin/commit/rollback transaction") follow the
		/// SQL text, and each frame is "Namespace.Type.Method".
		/// </summary>
		public static MessageWrapper.Builder Statement(string sessionId, string sql, int? rows = null, int? duration = null, params string[] frames)
		{
			var message = Message(MessageType.Statement, sessionId);
			message.Sql = sql;
			message.IsSelect = sql.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase);
			message.IsTransaction = sql.EndsWith(" transaction", StringComparison.OrdinalIgnoreCase);
			message.DurationInDatabase = duration;
			message.DurationTotal = duration;
			if (rows != null)
				message.CountOfRows.Add(rows.Value);
			if (frames.Length > 0)
				message.StackTrace = new StackTraceInfo { Frames = frames.Select(Frame).ToArray() };
			return message;
		}

		public static MessageWrapper.Builder Entity(string sessionId, string name, string id)
		{
			var message = Message(MessageType.EntityLoaded, sessionId);
			message.Name = name;
			message.EntityId = id;
			return message;
		}

		/// <summary>"Shop.Orders.OrderService.Load" becomes namespace Shop.Orders, type Shop.Orders.OrderService, method Load.</summary>
		public static StackTraceFrame Frame(string fullName)
		{
			var type = fullName.Substring(0, fullName.LastIndexOf('.'));
			return new StackTraceFrame
			{
				Type = type,
				Namespace = type.Substring(0, Math.Max(0, type.LastIndexOf('.'))),
				Method = fullName.Substring(fullName.LastIndexOf('.') + 1),
			};
		}

		/// <summary>Sends the messages over one connection to a profiler listening on this machine.</summary>
		public static void Send(int port, params MessageWrapper.Builder[] messages)
		{
			using (var client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, port);
				using (var stream = client.GetStream())
					Write(stream, messages);
			}
		}

		/// <summary>Opens a session, runs the statements in it and closes it; returns the session's key.</summary>
		public static string SendSession(int port, string name, params string[] sqls)
		{
			var key = Guid.NewGuid().ToString();
			Send(port, new[] { Opened(key, name) }.Concat(sqls.Select(x => Statement(key, x))).Concat(new[] { Closed(key) }).ToArray());
			return key;
		}

		public static void WriteFile(string path, params MessageWrapper.Builder[] messages)
		{
			using (var file = File.Create(path))
				Write(file, messages);
		}

		private static void Write(Stream stream, MessageWrapper.Builder[] messages)
		{
			var writer = new MessageStreamWriter<MessageWrapper>(stream);
			foreach (var message in messages)
				writer.Write(message.Build());
			writer.Flush();
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Polls until the condition holds; fails after ten seconds.</summary>
		public static void WaitUntil(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (condition() == false)
			{
				if (watch.Elapsed > TimeSpan.FromSeconds(10))
					throw new TimeoutException("The profiler did not get there in time");
				Thread.Sleep(20);
			}
		}
	}
}
