/*
 * These tests drive a BackendBridge end to end. Each bridge comes from NewBridge, which points its
 * temp folder at a per-instance folder that Dispose deletes. Messages reach the bridge in one of
 * two ways: over a loopback port after Start, with Send or SendSession, or written to a file with
 * WriteFile and read back with StartLoadFromFile. Processing runs in the background, so results
 * are polled with WaitUntil. GetBackendNotificationsSinceLastRequest reports only what is new
 * since the previous call, so tests that wait on it collect what each call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.ProtocolBuffers;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Startup;
using Xunit;
using static SolsaVels.Profiler.Tests.AppenderFeed;

namespace SolsaVels.Profiler.Tests
{
	public class BackendTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own recordings folder
		/// and no files carry over between tests.
		/// </summary>
		private readonly string recordings = Path.Combine(Path.GetTempPath(), "BackendTests-" + Guid.NewGuid());

		public void Dispose()
		{
			if (Directory.Exists(recordings))
				Directory.Delete(recordings, true);
		}

		private BackendBridge NewBridge()
		{
			var bridge = new BackendBridge();
			// This is set before Start or any load, so everything the bridge writes lands in the
			// folder that Dispose removes.
			bridge.Configuration.TempFolderPath = recordings;
			return bridge;
		}

		private static string[] AlertTitles(IBackendBridge bridge, Guid sessionId, int statement)
		{
			// statement is a zero-based index into the session's snapshots in arrival order;
			// ElementAt throws when the session has fewer statements.
			return bridge.GetStatementSnapshots(sessionId).ElementAt(statement).Alerts.Select(x => x.Title).ToArray();
		}

		[Fact]
		public void Messages_sent_to_the_port_show_up_as_sessions_statements_and_alerts()
		{
			using (var bridge = NewBridge())
			{
				Assert.Empty(bridge.GetStatementSnapshots(Guid.NewGuid()));
				Assert.Empty(bridge.GetRecentStatements());
				Assert.Empty(bridge.GetQueryAggregations());
				Assert.Equal(0, bridge.GetOverallUsage().CountOfSessions);

				// With a limit of 2, the test expects the second identical select to raise nothing
				// and the third to raise SELECT N+1.
				bridge.Configuration.MaxRepeatedStatementsForSelectNPlusOne = 2;
				var port = FreePort();
				bridge.Start(port, null);
				SendSession(port, "Orders", "select * from Orders where Id = @p0", "select * from Orders where Id = @p0",
				            "select * from Orders where Id = @p0", "begin transaction");

				// The opening and the closing may come in separate notifications.
				BackendNotifications notifications = null;
				var opened = new List<ISessionIdentity>();
				// Each call drains what it reports, so openings seen on earlier polls are kept in
				// opened. The closing may arrive on a later call than the opening.
				WaitUntil(() =>
				{
					notifications = bridge.GetBackendNotificationsSinceLastRequest();
					opened.AddRange(notifications.OpenedSessions);
					return notifications.ClosedSessions.Any();
				});
				var session = opened.Single();
				Assert.Equal("Orders", session.Name);
				var summary = notifications.ClosedSessions.Single();
				// Four statements were sent but the summary counts three: the test expects "begin
				// transaction" to be counted as a transaction statement, and the four snapshots
				// below still include it.
				Assert.Equal(3, summary.StatementCount);
				Assert.True(summary.Statistics.HasWarnings);
				Assert.Equal(1, summary.Statistics.NumberOfTransactionsStatements);
				// The opening was drained above, so a fresh request must not report it again.
				Assert.Empty(bridge.GetBackendNotificationsSinceLastRequest().OpenedSessions);

				Assert.Equal(4, bridge.GetStatementSnapshots(session.SessionId).Count());
				Assert.Empty(AlertTitles(bridge, session.SessionId, 1));
				Assert.Equal(new[] { "SELECT N+1" }, AlertTitles(bridge, session.SessionId, 2));
				Assert.Equal(4, bridge.GetRecentStatements().Count());
				// Reading the snapshots twice must give equal first elements, so snapshots compare
				// equal across calls.
				Assert.Equal(bridge.GetStatementSnapshots(session.SessionId).First(), bridge.GetStatementSnapshots(session.SessionId).First());
			}
		}

		[Fact]
		public void A_saved_file_loads_back_with_the_same_sessions()
		{
			var saved = Path.GetTempFileName();
			using (var first = NewBridge())
			{
				var port = FreePort();
				first.Start(port, null);
				SendSession(port, "Checkout", "select * from Carts", "update Carts set Total = @p0");
				SendSession(port, "Home", "select * from News");
				var closed = 0;
				// Each request reports only the sessions closed since the previous one, so the
				// counts are summed until both closings have been seen.
				WaitUntil(() => (closed += first.GetBackendNotificationsSinceLastRequest().ClosedSessions.Count) == 2);
				first.SaveToFile(saved);
			}
			using (var second = NewBridge())
			{
				var load = second.StartLoadFromFile(saved);
				WaitUntil(() => second.GetLoadFileStatus(load).Complete);
				Assert.Null(second.GetLoadFileStatus(load).ExceptionMessage);
				Assert.Equal(0, second.GetLoadFileStatus(load).NumberOfWaitingMessages);
				// A loaded file's sessions are expected to come back as closed sessions.
				// ToDictionary would throw if two sessions shared a name.
				var sessions = second.GetBackendNotificationsSinceLastRequest().ClosedSessions.ToDictionary(x => x.Name);
				Assert.Equal(new[] { "Checkout", "Home" }, sessions.Keys.OrderBy(x => x));
				Assert.Equal(new[] { "select * from Carts", "update Carts set Total = @p0" },
				             second.GetStatementSnapshots(sessions["Checkout"].SessionId).Select(x => x.RawSql));
			}

			// In the MessageStreamWriter layout, this frame announces five message bytes but
			// carries only one. The load must finish and report an error instead of waiting for
			// more data.
			File.WriteAllBytes(saved, new byte[] { 0x0A, 0x05, 0x08 });
			using (var broken = NewBridge())
			{
				var load = broken.StartLoadFromFile(saved);
				WaitUntil(() => broken.GetLoadFileStatus(load).Complete);
				Assert.NotNull(broken.GetLoadFileStatus(load).ExceptionMessage);
			}
			File.Delete(saved);
		}

		[Fact]
		public void A_shutdown_request_raises_ShutdownAndOutputReport_and_its_handler_may_stop_the_listener()
		{
			using (var bridge = NewBridge())
			{
				var port = FreePort();
				var stopped = new ManualResetEvent(false);
				var id = bridge.Start(port, null);
				// The handler is attached before the shutdown command is sent. It stops the
				// listener through the id that Start returned.
				bridge.ShutdownAndOutputReport += () =>
				{
					bridge.DisposeOf(id);
					stopped.Set();
				};
				Assert.Equal(0, new ShutdownCommand(port).Execute());
				Assert.True(stopped.WaitOne(TimeSpan.FromSeconds(10)));
				// Once the listener is disposed, a new connection to the port is expected to fail.
				Assert.ThrowsAny<Exception>(() => Send(port, Opened("late")));
			}
		}

		[Fact]
		public void Connect_reads_a_remote_appender_and_throws_when_nothing_listens()
		{
			using (var bridge = NewBridge())
			{
				var port = FreePort();
				// Here the bridge is the connecting side, so with nothing listening yet, Connect
				// must throw.
				Assert.ThrowsAny<Exception>(() => bridge.Connect(new IPEndPoint(IPAddress.Loopback, port)));
				var appender = new TcpListener(IPAddress.Loopback, port);
				appender.Start();
				// Connect returns before AcceptTcpClient runs; the listener's backlog holds the
				// pending connection until it is accepted.
				var id = bridge.Connect(new IPEndPoint(IPAddress.Loopback, port));
				using (var connection = appender.AcceptTcpClient())
				{
					var writer = new MessageStreamWriter<MessageWrapper>(connection.GetStream());
					writer.Write(Opened("r", "Remote").Build());
					writer.Flush();
					WaitUntil(() => bridge.GetBackendNotificationsSinceLastRequest().OpenedSessions.Any(x => x.Name == "Remote"));
					bridge.DisposeOf(id);
					// A second DisposeOf with the same id is expected to do nothing rather than
					// throw.
					bridge.DisposeOf(id);
				}
				appender.Stop();
			}
		}

		[Fact]
		public void A_second_instance_on_the_port_hands_its_context_file_to_the_first()
		{
			using (var first = NewBridge())
			using (var second = NewBridge())
			{
				var port = FreePort();
				first.Start(port, null);
				// The port is already taken, so the second bridge returns Guid.Empty. The first
				// bridge then asks to be brought to the front and reports the context file it was
				// handed.
				Assert.Equal(Guid.Empty, second.Start(port, "context.xml"));
				BackendNotifications notifications = null;
				WaitUntil(() => (notifications = first.GetBackendNotificationsSinceLastRequest()).BringApplicationToFront);
				Assert.Equal("context.xml", notifications.ContextFile);
			}
		}

		[Fact]
		public void Disabled_and_ignored_alerts_are_not_raised_on_new_statements()
		{
			using (var bridge = NewBridge())
			{
				bridge.Configuration.MaxRowCountForExcessiveRowCountSuggestion = 10;
				bridge.Configuration.MaxRowCountForExcessiveRowCountWarning = 100;
				bridge.Configuration.MaxNumberOfJoinsPerStatement = 1;
				// The limits are set before EnsureIsValid, and the alert lists are filled after
				// it.
				bridge.Configuration.EnsureIsValid();
				bridge.Configuration.DisabledAlerts.Add("Too many joins");
				// An ignore entry matches on alert title, SQL text and stack frame name.
				// "Shop.Orders.List" matches the frame "List"; the same SQL from
				// "Shop.Orders.Show" does not.
				bridge.Configuration.IgnoredAlertsOnStatements.Add(new IgnoredAlertInfo
				{
					Alert = "Excessive number of rows returned",
					RawSql = "select * from A",
					StackTraceFrames = new[] { "List" },
				});
				var file = Path.GetTempFileName();
				WriteFile(file,
				          Statement("s", "select * from A join B join C", 10),
				          Statement("s", "select * from A", 500, null, "Shop.Orders.List"),
				          Statement("s", "select * from A", 500, null, "Shop.Orders.Show"),
				          Statement("s", "select * from B", 100));
				var load = bridge.StartLoadFromFile(file);
				WaitUntil(() => bridge.GetLoadFileStatus(load).Complete);
				File.Delete(file);

				// The file holds no SessionOpened message, yet one session "s" is expected, opened
				// by its first statement.
				var session = bridge.GetBackendNotificationsSinceLastRequest().OpenedSessions.Single().SessionId;
				var alerts = bridge.GetStatementSnapshots(session).Select(x => x.Alerts.Select(a => a.Title + ":" + a.Severity).ToArray()).ToArray();
				// The first statement has two joins against a limit of one, but that alert is
				// disabled, so only the row alert remains. The test expects 10 rows to give a
				// Warning and 100 or 500 rows to give an Error.
				Assert.Equal(new[] { "Excessive number of rows returned:Warning" }, alerts[0]);
				Assert.Empty(alerts[1]);
				Assert.Equal(new[] { "Excessive number of rows returned:Error" }, alerts[2]);
				Assert.Equal(new[] { "Excessive number of rows returned:Error" }, alerts[3]);
				// Disabling an alert does not remove it from AllAlerts.
				Assert.Contains("Too many joins", AbstractStatementProcessor.AllAlerts);
			}
		}

		[Fact]
		public void Reports_are_computed_from_the_received_statements()
		{
			using (var bridge = NewBridge())
			{
				var order = Statement("a", "select * from Orders", 4, 10, "NHibernate.Loader.Loader.List", "Shop.Orders.OrderService.Load");
				order.Url = "/orders";
				order.IsolationLevel = "ReadCommitted";
				var file = Path.GetTempFileName();
				WriteFile(file, Opened("a", "A"), Statement("a", "begin transaction"), order, Entity("a", "Order", "1"), Entity("a", "Order", "2"),
				          Statement("a", "commit transaction"), Opened("b", "B"), Statement("b", "select * from Orders", 2, 20));
				var load = bridge.StartLoadFromFile(file);
				WaitUntil(() => bridge.GetLoadFileStatus(load).Complete);
				File.Delete(file);

				var orders = bridge.GetQueryAggregations().Single(x => x.RawSql == "select * from Orders");
				// Both sessions ran this SQL once, with durations 10 and 20, so the average is (10
				// + 20) / 2 = 15.
				Assert.Equal(2, orders.Count);
				Assert.Equal(15, orders.AverageDuration);
				Assert.Equal(2, orders.RelatedSessions.Select(x => x.SessionId).Distinct().Count());
				Assert.Equal("/orders", bridge.GetUrlQueries().Single().Url);
				// Only the statement in session "a" carries a URL, so that URL lists one
				// statement, seen once.
				Assert.Equal(1, bridge.GetUrlQueries().Single().Statements.Single().Count);
				// Two frames were given, but only the Shop.Orders frame is expected to appear as a
				// method; the NHibernate.Loader frame is not.
				var method = bridge.GetMethodQueries().Single();
				Assert.Equal("Shop.Orders.OrderService.Load", method.FullName);
				Assert.Equal("Load", method.Name);
				Assert.Equal("ReadCommitted", bridge.GetIsolationLevelQueries().Single().IsolationLevel);

				var usage = bridge.GetOverallUsage();
				Assert.Equal(2, usage.CountOfSessions);
				// Session "a" sent begin, one select and commit; session "b" sent one select. An
				// average of 1 means (1 + 1) / 2, with begin and commit left out.
				Assert.Equal(1, usage.AverageStatementsPerSession);
				// (4 rows + 2 rows) / 2 statements = 3.
				Assert.Equal(3, usage.AverageQueryRowCount);
				Assert.Equal(2, usage.AggregatedEntities["Order"].Total);
				// Two Order entities over two sessions give an average of 1.
				Assert.Equal(1, usage.AverageEntitiesLoadedPerSession);
				Assert.Equal(1, usage.NumberOfTransactions);
				Assert.Equal(1, usage.NumberOfTransactionCommits);
			}
		}

		[Fact]
		public void ClearExcept_keeps_the_listed_sessions_and_never_reports_the_others_again()
		{
			using (var bridge = NewBridge())
			{
				var port = FreePort();
				bridge.Start(port, null);
				Send(port, Opened("a", "A"), Statement("a", "select 1"), Opened("b", "B"), Statement("b", "select 2"));
				WaitUntil(() => bridge.GetRecentStatements().Count() == 2);
				var ids = bridge.GetRecentStatements().ToDictionary(x => x.RawSql, x => x.SessionId);
				// Only the session behind "select 1" (session A) is kept. B is dropped along with
				// its statements.
				bridge.ClearExcept(new[] { ids["select 1"] });

				// The earlier wait polled statements, not notifications, so none had been drained
				// yet. After the clear, only the kept session is reported as opened.
				Assert.Equal(new[] { "A" }, bridge.GetBackendNotificationsSinceLastRequest().OpenedSessions.Select(x => x.Name));
				Send(port, Statement("b", "select 3"), Statement("a", "select 4"));
				// "select 3" belongs to the cleared session B and is dropped, so the two recent
				// statements are "select 1" and "select 4".
				WaitUntil(() => bridge.GetRecentStatements().Count() == 2);
				Assert.Empty(bridge.GetStatementSnapshots(ids["select 2"]));
				Assert.Empty(bridge.GetBackendNotificationsSinceLastRequest().OpenedSessions);
				Assert.Equal(1, bridge.GetOverallUsage().CountOfSessions);

				var saved = Path.GetTempFileName();
				bridge.SaveToFile(saved);
				using (var reloaded = NewBridge())
				{
					var load = reloaded.StartLoadFromFile(saved);
					WaitUntil(() => reloaded.GetLoadFileStatus(load).Complete);
					// The saved file holds only the kept session, and its statements reload in the
					// order they were received.
					Assert.Equal(new[] { "select 1", "select 4" }, reloaded.GetRecentStatements().Select(x => x.RawSql));
				}
				File.Delete(saved);
			}
		}
	}
}
