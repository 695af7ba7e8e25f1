/*
 * Runs the profiler's back end. It accepts appender connections on a loopback port or through an
 * outgoing TCP connection, or reads a saved message file, and passes each message through the
 * MessageBus into Process. Process builds sessions, statements and loaded entities, runs the
 * statement analysers and queues notifications for the client. It also appends each applied
 * message to a temp recording, which SaveToFile copies and ClearExcept prunes. Each source gets a
 * Guid from Register so that DisposeOf or Dispose can close it, and the query methods build their
 * snapshots under the same sync lock that Process takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Google.ProtocolBuffers;
using log4net;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.BackEnd.Filtering;
using SolsaVels.Profiler.BackEnd.InformationRequests;
using SolsaVels.Profiler.BackEnd.Infrastructure.Logging;
using SolsaVels.Profiler.BackEnd.Messages;
using SolsaVels.Profiler.BackEnd.Model;
using SolsaVels.Profiler.BackEnd.ProfilingInformation;
using SolsaVels.Profiler.BackEnd.Reports;
using MessageType = SolsaVels.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace SolsaVels.Profiler.BackEnd.Bridge
{
	/// <summary>
	/// The back end: takes in appender messages from TCP connections and saved files, passes them
	/// through the bus to the analysers, keeps the sessions and statements, records the messages
	/// in a temp file and answers the client's questions. One lock guards all the data.
	/// </summary>
	public class BackendBridge : IBackendBridge
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(BackendBridge));
		/// <summary>
		/// Cap on recentStatements; adding the 101st statement drops the oldest.
		/// </summary>
		private const int NumberOfRecentStatements = 100;

		/// <summary>
		/// Guards the session data, the notifications, the recording, the sources and loads,
		/// sessionCounter and disposed.
		/// </summary>
		private readonly object sync = new object();
		private readonly Dictionary<Guid, Session> sessions = new Dictionary<Guid, Session>();
		/// <summary>
		/// Ids removed by ClearExcept; Process drops later messages for them, and IsTaken keeps
		/// file loads from reusing them.
		/// </summary>
		private readonly HashSet<Guid> forgottenSessions = new HashSet<Guid>();
		private readonly List<Statement> recentStatements = new List<Statement>();
		private readonly Dictionary<Guid, IDisposable> sources = new Dictionary<Guid, IDisposable>();
		/// <summary>
		/// Entries stay after DisposeOf, so a cancelled load can still be polled until it reports
		/// Complete.
		/// </summary>
		private readonly Dictionary<Guid, FileLoad> loads = new Dictionary<Guid, FileLoad>();
		/// <summary>
		/// Collects what the client has not yet fetched; GetBackendNotificationsSinceLastRequest
		/// swaps in a new instance.
		/// </summary>
		private BackendNotifications notifications = new BackendNotifications();
		/// <summary>
		/// Null until Initialize runs.
		/// </summary>
		private MessageBus bus;
		private readonly MessageLog recording = new MessageLog();
		/// <summary>
		/// Counts every session Process creates and numbers the default session names.
		/// </summary>
		private int sessionCounter;
		private bool disposed;

		public BackendBridge()
		{
			Configuration = new BackendConfiguration();
		}

		public BackendConfiguration Configuration { get; set; }

		public MessageBus Bus
		{
			get { return bus; }
		}

		public event Action ShutdownAndOutputReport;

		/// <summary>Builds the bus; calling it again does nothing.</summary>
		public void Initialize()
		{
			lock (sync)
			{
				if (bus != null)
					return;
				// Defaults are filled in before any message reads Configuration; a Configuration
				// assigned after this call is not validated here.
				Configuration.EnsureIsValid();
				bus = new MessageBus();
			}
		}

		public Guid Start(int port, string contextFile)
		{
			Initialize();
			bus.Start();
			// Listens only on the loopback address, so only local appenders can connect.
			var listener = new TcpListener(IPAddress.Loopback, port);
			try
			{
				listener.Start();
			}
			catch (SocketException e)
			{
				// Only a busy port leads to the handover; any other socket error propagates.
				if (e.SocketErrorCode != SocketError.AddressAlreadyInUse)
					throw;
				// Another profiler owns the port: it comes to the front and opens the context file.
				Log.Info("Port " + port + " is in use, handing over to the profiler listening there");
				Send(port, new MessageWrapper.Builder
				{
					MessageId = Guid.NewGuid().ToString(),
					Type = MessageType.BringApplicationToFront,
					ContextFile = contextFile,
				}.Build());
				// Nothing was registered, so DisposeOf on this empty id finds nothing and returns.
				return Guid.Empty;
			}
			// Wrapping the listener lets DisposeOf stop it and close every connection it accepted.
			var source = new Listener(listener);
			var id = Register(source);
			if (string.IsNullOrEmpty(contextFile) == false)
				BringToFront(contextFile);
			StartThread("Profiler listener " + port, () =>
			{
				try
				{
					while (true)
					{
						// AcceptTcpClient throws once Listener.Dispose stops the listener, which
						// ends this loop through the catch below.
						var client = listener.AcceptTcpClient();
						// Add returns false and closes the client when the listener was stopped in
						// the meantime.
						if (source.Add(client))
							StartThread("Profiler connection", () => Read(client.GetStream()));
					}
				}
				catch (Exception e)
				{
					Log.Debug("Stopped listening on port " + port, e);
				}
			});
			return id;
		}

		public Guid Connect(IPEndPoint endPoint)
		{
			Initialize();
			bus.Start();
			var client = new TcpClient();
			try
			{
				client.Connect(endPoint);
			}
			catch
			{
				client.Close();
				throw;
			}
			// Registering the TcpClient lets DisposeOf close it, which makes the reading thread's
			// stream fail and end.
			var id = Register(client);
			StartThread("Profiler remote connection", () => Read(client.GetStream()));
			return id;
		}

		public Guid StartLoadFromFile(string fileName)
		{
			Initialize();
			bus.Start();
			var load = new FileLoad();
			var id = Register(load);
			// Stored so that GetLoadFileStatus can follow progress by the returned id.
			lock (sync)
				loads[id] = load;
			StartThread("Profiler file load", () =>
			{
				try
				{
					using (var file = File.OpenRead(fileName))
					{
						var reader = new MessageStreamReader(file);
						MessageWrapper message;
						// DisposeOf sets Cancelled, which stops reading before the next message;
						// messages already queued are still processed.
						while (load.Cancelled == false && (message = reader.Read()) != null)
						{
							// message is declared outside the loop, so each queued lambda needs
							// its own copy.
							var loaded = message;
							// Loaded is raised before queuing and Processed after Process, so
							// Loaded minus Processed counts queued messages and never drops below
							// zero.
							Interlocked.Increment(ref load.Loaded);
							bus.Enqueue(() =>
							{
								Process(loaded, load);
								Interlocked.Increment(ref load.Processed);
							});
						}
					}
				}
				catch (Exception e)
				{
					Log.Warn("Could not load " + fileName, e);
					// A failure makes GetLoadFileStatus report Complete at once, even with
					// messages still waiting.
					load.ExceptionMessage = e.Message;
				}
				finally
				{
					// Set on success, failure and cancellation alike.
					load.ReadingDone = true;
				}
			});
			return id;
		}

		public LoadFileStatus GetLoadFileStatus(Guid loadId)
		{
			FileLoad load;
			lock (sync)
				loads.TryGetValue(loadId, out load);
			// An unknown id counts as finished.
			if (load == null)
				return new LoadFileStatus { Complete = true };
			// Loaded is read once so that the waiting count and NumberOfLoadedMessages agree; with
			// 50 loaded and 47 processed, 3 are waiting and the load is not complete until they
			// reach 0.
			var loaded = load.Loaded;
			var waiting = loaded - load.Processed;
			return new LoadFileStatus
			{
				Complete = load.ExceptionMessage != null || (load.ReadingDone && waiting == 0) || (load.Cancelled && load.ReadingDone),
				ExceptionMessage = load.ExceptionMessage,
				NumberOfLoadedMessages = loaded,
				NumberOfWaitingMessages = waiting,
			};
		}

		public void DisposeOf(Guid id)
		{
			IDisposable source;
			lock (sync)
			{
				if (sources.TryGetValue(id, out source) == false)
					return;
				sources.Remove(id);
			}
			// The source is disposed after sync is released, so stopping listeners and closing
			// sockets never happens under the data lock.
			source.Dispose();
		}

		public void Dispose()
		{
			IDisposable[] toDispose;
			lock (sync)
			{
				if (disposed)
					return;
				disposed = true;
				toDispose = sources.Values.ToArray();
				sources.Clear();
				// Disposed under sync: Process checks disposed under the same lock, so nothing is
				// appended after this point.
				recording.Dispose();
			}
			foreach (var source in toDispose)
				source.Dispose();
			if (bus != null)
				bus.Dispose();
		}

		public void Clear()
		{
			ClearExcept(new Guid[0]);
		}

		public void ClearExcept(Guid[] sessionIdsToKeep)
		{
			lock (sync)
			{
				// ToArray copies the keys first because the loop removes entries from the
				// dictionary.
				foreach (var id in sessions.Keys.Except(sessionIdsToKeep).ToArray())
				{
					forgottenSessions.Add(id);
					sessions.Remove(id);
				}
				recentStatements.RemoveAll(x => sessions.ContainsKey(x.SessionId) == false);
				notifications.OpenedSessions.RemoveAll(x => sessions.ContainsKey(x.SessionId) == false);
				notifications.ClosedSessions.RemoveAll(x => sessions.ContainsKey(x.SessionId) == false);
				// Recorded messages carry the mapped Guid as text (see Record), so ToGuid parses
				// it back to the same session id.
				recording.Keep(message => sessions.ContainsKey(ToGuid(message.SessionId)));
			}
		}

		public void DeleteTempFile()
		{
			lock (sync)
			{
				recording.Delete();
			}
		}

		public void SaveToFile(string fileName)
		{
			lock (sync)
			{
				// Held under sync so that no message is appended while the recording is copied;
				// File.Create replaces an existing file.
				using (var output = File.Create(fileName))
					recording.CopyTo(output);
			}
		}

		public BackendNotifications GetBackendNotificationsSinceLastRequest()
		{
			lock (sync)
			{
				// Each notification is handed out once; the next call starts with an empty set.
				var result = notifications;
				notifications = new BackendNotifications();
				return result;
			}
		}

		public IEnumerable<IStatementSnapshot> GetRecentStatements()
		{
			lock (sync)
				return recentStatements.Select(x => CreateSnapshot(x, sessions[x.SessionId])).ToArray();
		}

		public IEnumerable<IStatementSnapshot> GetStatementSnapshots(Guid sessionId)
		{
			lock (sync)
			{
				Session session;
				if (sessions.TryGetValue(sessionId, out session) == false)
					return new IStatementSnapshot[0];
				return session.Statements.Select(x => CreateSnapshot(x, session)).ToArray();
			}
		}

		public IEnumerable<IEntitySnapshot> GetEntitySnapshots(Guid sessionId)
		{
			lock (sync)
			{
				Session session;
				if (sessions.TryGetValue(sessionId, out session) == false)
					return new IEntitySnapshot[0];
				// Each entity name is paired with the list of ids loaded under it.
				return session.Entities.Select(x => (IEntitySnapshot)new EntitySnapshot(x.Key, x.Value)).ToArray();
			}
		}

		public ISessionUsageSnapshot GetSessionUsageSnapshot(Guid sessionId)
		{
			lock (sync)
			{
				Session session;
				return sessions.TryGetValue(sessionId, out session) ? new SessionUsageSnapshot(session) : null;
			}
		}

		public ISessionStatistics GetSessionStatistics(Guid sessionId)
		{
			lock (sync)
			{
				Session session;
				return sessions.TryGetValue(sessionId, out session) ? new SessionStatistics(session) : null;
			}
		}

		public IEnumerable<ISessionStatistics> GetOpenSessionStatistics()
		{
			lock (sync)
				return sessions.Values.Where(x => x.ClosedAt == null).Select(x => (ISessionStatistics)new SessionStatistics(x)).ToArray();
		}

		public IEnumerable<IQueryAggregationSnapshot> GetQueryAggregations()
		{
			lock (sync)
				return ReportCalculator.AggregateQueries(AllStatements()).OrderByDescending(x => x.AverageDuration).ToList();
		}

		public IEnumerable<IUrlQueriesSnapshot> GetUrlQueries()
		{
			lock (sync)
				return ReportCalculator.ByUrl(AllStatements());
		}

		public IEnumerable<IMethodQueriesSnapshot> GetMethodQueries()
		{
			lock (sync)
				return ReportCalculator.ByMethod(AllStatements(), Configuration.InfrastructureNamespaces ?? new List<string>());
		}

		public IEnumerable<IIsolationLevelQueriesSnapshot> GetIsolationLevelQueries()
		{
			lock (sync)
				return ReportCalculator.ByIsolationLevel(AllStatements());
		}

		public IOverallUsageSnapshot GetOverallUsage()
		{
			lock (sync)
				return ReportCalculator.OverallUsage(sessions.Values.OrderBy(x => x.Timestamp).ToList());
		}

		private IEnumerable<Statement> AllStatements()
		{
			// Sessions are ordered by start time, and each session's statements stay in arrival
			// order; the list is built inside the caller's lock.
			return sessions.Values.OrderBy(x => x.Timestamp).SelectMany(x => x.Statements).ToList();
		}

		private StatementSnapshot CreateSnapshot(Statement statement, Session session)
		{
			return new StatementSnapshot(statement, session.StatementCount)
			{
				Alerts = statement.Alerts.Where(x => AlertFilter.Allows(x, statement, Configuration)).ToArray()
			};
		}

		/// <summary>Reads appender messages from a connection until it closes.</summary>
		private void Read(Stream stream)
		{
			try
			{
				using (stream)
				{
					var reader = new MessageStreamReader(stream);
					MessageWrapper message;
					while ((message = reader.Read()) != null)
					{
						// Shutdown and bring-to-front requests are handled on this connection
						// thread and are never queued or recorded; all other kinds go to the bus
						// with no file load.
						switch (message.Type)
						{
							case MessageType.ShutdownRequest:
								// The handler is copied to a local so that an unsubscribe between
								// the null check and the call cannot cause a null call.
								var handler = ShutdownAndOutputReport;
								if (handler != null)
									handler();
								break;
							case MessageType.BringApplicationToFront:
								BringToFront(message.ContextFile);
								break;
							default:
								// Local copy so that the queued lambda keeps this message rather
								// than the loop variable.
								var received = message;
								bus.Enqueue(() => Process(received, null));
								break;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any read error is treated as the connection closing.
				Log.Debug("Connection closed", e);
			}
		}

		private void BringToFront(string contextFile)
		{
			lock (sync)
			{
				notifications.BringApplicationToFront = true;
				notifications.ContextFile = contextFile;
			}
		}

		/// <summary>Runs on the bus thread: applies one message to the sessions and records it.</summary>
		private void Process(MessageWrapper message, FileLoad load)
		{
			lock (sync)
			{
				// Messages still queued when Dispose runs are dropped.
				if (disposed)
					return;
				// A message sent without a time takes the time at which it is processed.
				var timestamp = message.Timestamp == default(DateTime) ? DateTime.Now : message.Timestamp;
				// Application attach and detach only produce notifications; they create no session
				// and are not recorded.
				if (message.Type == MessageType.ApplicationAttached || message.Type == MessageType.ApplicationDetached)
				{
					var application = new ProfiledApplicationIdentity(ToGuid(message.ApplicationId), message.Name);
					(message.Type == MessageType.ApplicationAttached ? notifications.AttachedApplications : notifications.DetachedApplications)
						.Add(application);
					return;
				}
				// Connection messages hash their key straight to a Guid; a file load maps keys
				// through MapSession so that loaded sessions do not collide with existing ones.
				var sessionId = load == null ? ToGuid(message.SessionId) : load.MapSession(message.SessionId, IsTaken);
				if (forgottenSessions.Contains(sessionId))
					return;
				Session session;
				sessions.TryGetValue(sessionId, out session);
				// A close for an unknown session is ignored rather than creating a session just to
				// close it.
				if (session == null && message.Type == MessageType.SessionClosed)
					return;
				if (session == null)
				{
					// Any other message for an unknown session starts one. If the first session is
					// named by its SessionOpened, the next unnamed one becomes "[[session]] #2",
					// because the counter rises for every session.
					var name = message.Type == MessageType.SessionOpened && string.IsNullOrEmpty(message.Name) == false
						? message.Name
						: "[[session]] #" + (sessionCounter + 1);
					sessionCounter++;
					session = new Session(sessionId, name, message.Type == MessageType.SessionOpened ? message.Url : null, timestamp);
					sessions.Add(sessionId, session);
					notifications.OpenedSessions.Add(new SessionIdentity(session));
				}
				session.LastActivity = timestamp;
				switch (message.Type)
				{
					case MessageType.SessionClosed:
						// A repeated close returns before Record, so it leaves no trace in the
						// recording.
						if (session.ClosedAt != null)
							return;
						if (string.IsNullOrEmpty(message.Name) == false)
							session.Name = message.Name;
						session.ClosedAt = timestamp;
						notifications.ClosedSessions.Add(new SessionSummary(session));
						break;
					case MessageType.Statement:
						// A statement without its own Url takes the one from the session's
						// SessionOpened message.
						var statement = new Statement(sessionId, message, timestamp, message.Url ?? session.Url);
						session.Statements.Add(statement);
						// The analysers run after the statement is in session.Statements, so they
						// see it together with the session's earlier statements.
						AbstractStatementProcessor.ProcessAll(session, statement, Configuration);
						recentStatements.Add(statement);
						if (recentStatements.Count > NumberOfRecentStatements)
							recentStatements.RemoveAt(0);
						break;
					case MessageType.EntityLoaded:
						List<string> identifiers;
						// Entities are grouped by Name, with a null name stored under the empty
						// string.
						if (session.Entities.TryGetValue(message.Name ?? "", out identifiers) == false)
							session.Entities.Add(message.Name ?? "", identifiers = new List<string>());
						identifiers.Add(message.EntityId);
						break;
				}
				// Reached for every message that changed or created a session, so the recording
				// reflects what was applied.
				Record(message, sessionId, timestamp);
			}
		}

		private bool IsTaken(Guid sessionId)
		{
			// Forgotten ids count as taken, so a file load never gives a loaded session an id that
			// ClearExcept dropped.
			return sessions.ContainsKey(sessionId) || forgottenSessions.Contains(sessionId);
		}

		/// <summary>Appends the message to the recording, with the session's id and time filled in.</summary>
		private void Record(MessageWrapper message, Guid sessionId, DateTime timestamp)
		{
			// The mapped session id and the effective time are stored, so a saved recording
			// reloads with the same sessions and times.
			if (message.SessionId != sessionId.ToString() || message.Timestamp != timestamp)
			{
				var builder = message.ToBuilder();
				builder.SessionId = sessionId.ToString();
				builder.Timestamp = timestamp;
				message = builder.Build();
			}
			recording.Append(message, Configuration.TempFolderPath);
		}

		private Guid Register(IDisposable source)
		{
			var id = Guid.NewGuid();
			bool alreadyDisposed;
			lock (sync)
			{
				alreadyDisposed = disposed;
				if (alreadyDisposed == false)
					sources.Add(id, source);
			}
			// The source is disposed and the exception thrown outside the lock; callers throw
			// before starting any thread for it.
			if (alreadyDisposed)
			{
				source.Dispose();
				throw new ObjectDisposedException(GetType().Name);
			}
			return id;
		}

		private static void StartThread(string name, ThreadStart start)
		{
			// Background threads do not keep the process alive after the application exits.
			new Thread(start) { IsBackground = true, Name = name }.Start();
		}

		private static void Send(int port, MessageWrapper message)
		{
			using (var client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, port);
				using (var stream = client.GetStream())
				{
					var writer = new MessageStreamWriter<MessageWrapper>(stream);
					writer.Write(message);
					// Flushed before the stream and client are closed so that the message is sent
					// out first.
					writer.Flush();
				}
			}
		}

		/// <summary>The appender's key as a Guid: itself when it is one, otherwise a hash of it.</summary>
		private static Guid ToGuid(string key)
		{
			Guid id;
			// Guid.TryParse accepts several text formats, so differently written forms of one Guid
			// map to the same id.
			if (Guid.TryParse(key, out id))
				return id;
			using (var md5 = MD5.Create())
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? "")));
		}

		private class Listener : IDisposable
		{
			private readonly TcpListener listener;
			private readonly List<TcpClient> clients = new List<TcpClient>();
			private bool stopped;

			public Listener(TcpListener listener)
			{
				this.listener = listener;
			}

			public bool Add(TcpClient client)
			{
				lock (clients)
				{
					// Once stopped, a client accepted at the same moment is closed instead of kept
					// open.
					if (stopped)
						client.Close();
					else
						clients.Add(client);
					return stopped == false;
				}
			}

			public void Dispose()
			{
				lock (clients)
				{
					// Setting stopped under the same lock as Add ensures no client is added after
					// the clients are closed.
					stopped = true;
					listener.Stop();
					foreach (var client in clients)
						client.Close();
					clients.Clear();
				}
			}
		}

		private class FileLoad : IDisposable
		{
			/// <summary>
			/// Maps appender keys in the file to session ids for this load only; it is used from
			/// Process under sync.
			/// </summary>
			private readonly Dictionary<string, Guid> sessionIds = new Dictionary<string, Guid>();
			/// <summary>
			/// Loaded and Processed are plain fields so Interlocked can update them from the
			/// reading thread and the bus.
			/// </summary>
			public int Loaded;
			public int Processed;
			public volatile bool ReadingDone;
			public volatile bool Cancelled;
			public volatile string ExceptionMessage;

			/// <summary>A loaded session keeps its id unless that id is already in use here.</summary>
			public Guid MapSession(string key, Func<Guid, bool> isTaken)
			{
				Guid id;
				// The same key always maps to the same id within one load.
				if (sessionIds.TryGetValue(key ?? "", out id))
					return id;
				id = ToGuid(key);
				// Loading the same saved file twice keeps the ids the first time; the second time
				// they are taken, so the sessions get fresh Guids and appear separately.
				if (isTaken(id))
					id = Guid.NewGuid();
				sessionIds.Add(key ?? "", id);
				return id;
			}

			public void Dispose()
			{
				// Disposing only cancels the reading; sessions already loaded stay.
				Cancelled = true;
			}
		}
	}
}
