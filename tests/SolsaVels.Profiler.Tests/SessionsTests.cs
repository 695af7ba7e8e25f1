/*
 * Integration tests for the session list and session screens. Each test builds its own listening
 * bridge with recordings in a per-instance temp folder and a model over that bridge. The test
 * sends appender messages and waits while forcing polls until the model shows them.
 * SessionRulesTests checks the alert comparer and the settings round trip without any bridge.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Commands;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.Model.Sorting;
using SolsaVels.Profiler.Client.Model.Visitors;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.SessionExplorer;
using SolsaVels.Profiler.Client.Tracking;
using Xunit;
using static SolsaVels.Profiler.Tests.AppenderFeed;

namespace SolsaVels.Profiler.Tests
{
	/// <summary>
	/// A profiled application sends to a listening bridge; the model is built by Initialize and
	/// polled by ticking its timers through ForcePollVisitor, as the command line does.
	/// </summary>
	public class SessionsTests : IDisposable
	{
		private readonly string recordings = Path.Combine(Path.GetTempPath(), "SessionsTests-" + Guid.NewGuid());
		private readonly BackendBridge bridge;
		private readonly ApplicationModel model;
		private readonly int port = FreePort();

		public SessionsTests()
		{
			// Bridges are built by NewBridge so the load test can make a second one sharing this
			// recording folder.
			bridge = NewBridge();
			model = NewModel(bridge);
			bridge.Start(port, null);
		}

		public void Dispose()
		{
			bridge.Dispose();
			if (Directory.Exists(recordings))
				Directory.Delete(recordings, true);
		}

		private BackendBridge NewBridge()
		{
			var backend = new BackendBridge();
			backend.Configuration.TempFolderPath = recordings;
			return backend;
		}

		private static ApplicationModel NewModel(IBackendBridge backend)
		{
			var applicationModel = new ApplicationModel(backend);
			applicationModel.Initialize(new NullTrackingService());
			return applicationModel;
		}

		private static string Key()
		{
			return Guid.NewGuid().ToString();
		}

		private SessionModel Session(string key)
		{
			// Returns null until a poll has brought the session in; keys are Guid strings, so new
			// Guid(key) parses them.
			return model.Sessions.FirstOrDefault(x => x.Id == new Guid(key));
		}

		/// <summary>Sends the messages, then ticks every timer until the condition holds.</summary>
		private void SendAndPoll(Func<bool> until, params MessageWrapper.Builder[] messages)
		{
			Send(port, messages);
			WaitUntil(() =>
			{
				new ForcePollVisitor().Visit(model);
				return until();
			});
		}

		private static string[] Sql(IExposeSelectableStatements statements)
		{
			return statements.Statements.Select(x => x.RawSql).ToArray();
		}

		[Fact]
		public void Sessions_open_and_close_in_the_session_presenter()
		{
			var key = Key();
			SendAndPoll(() => Session(key) != null, Opened(key, "Orders"), Statement(key, "select * from Orders"));
			var session = Session(key);
			// The recent-statements item is the first entry in the presenter's items.
			Assert.Same(model.RecentStatements, model.SessionPresenter.Items[0]);
			Assert.Contains(session, model.SessionPresenter.Items);
			Assert.False(session.WasClosed);

			SendAndPoll(() => session.WasClosed, Closed(key));
			Assert.Equal("Orders", session.Name);
			Assert.Equal(1, session.StatementCount);
			Assert.Contains(session, model.SessionPresenter.Items);

			// The recording goes when the profiler ends.
			Assert.Single(Directory.GetFiles(recordings, "*.recording"));
			model.Dispose();
			Assert.Empty(Directory.GetFiles(recordings));
		}

		[Fact]
		public void A_session_shows_its_statements_entities_usage_and_statistics()
		{
			var key = Key();
			// The 3 passed with the first statement is its row count, checked below as
			// CountOfRows.
			SendAndPoll(() => Session(key) != null && Session(key).WasClosed,
			            Opened(key, "Orders"), Statement(key, "select * from Orders", 3, 5), Entity(key, "Order", "1"),
			            Statement(key, "select * from Lines"), Closed(key));
			var session = Session(key);

			Assert.Equal(new[] { "select * from Orders", "select * from Lines" }, Sql(session.SessionStatements));
			Assert.Equal(new[] { 3 }, session.SessionStatements.Statements[0].CountOfRows);
			Assert.Equal("Order", session.Views.OfType<SessionEntities>().Single().EntityModels.Single().Name);
			// The single Entity message accounts for the one loaded entity.
			Assert.Equal(1, session.Views.OfType<SessionUsage>().Single().EntitiesLoaded);
			Assert.Equal(2, session.Statistics.NumberOfStatements);
		}

		[Fact]
		public void An_ignored_alert_stays_away_as_statements_arrive_and_is_read_back_at_the_next_start()
		{
			var folder = Path.Combine(Path.GetTempPath(), "ignored-" + Guid.NewGuid());
			var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
			// As in the GUI, where the back end runs on the user's configuration, made valid by App.
			UserSettings.Default.Configuration.EnsureIsValid();
			var ignored = UserSettings.Default.Configuration.IgnoredAlertsOnStatements;
			// The bridge is given the settings' ignored list; finally clears that list so no other
			// test inherits it.
			bridge.Configuration.IgnoredAlertsOnStatements = ignored;
			try
			{
				var key = Key();
				// The 500 passed with this statement is expected to raise exactly one alert, which
				// Single below checks.
				SendAndPoll(() => Session(key) != null && model.RecentStatements.Statements.Count == 1,
				            Opened(key, "Rows"), Statement(key, "select * from A", 500));
				var statement = (StatementModel)Session(key).SessionStatements.Statements.Single();
				statement.IgnoreAlert(statement.Alerts.Single());

				// A second statement forces a refresh, after which the first statement's alert
				// must stay gone from both lists.
				SendAndPoll(() => model.RecentStatements.Statements.Count == 2, Statement(key, "select * from B"));
				Assert.Empty(Session(key).SessionStatements.Statements[0].Alerts);
				Assert.Empty(model.RecentStatements.Statements[0].Alerts);
				// Reading the settings folder back shows that ignoring the alert saved its SQL.
				var readBack = SettingsFolder.ReadBack();
				Assert.Equal("select * from A", readBack.Configuration.IgnoredAlertsOnStatements.Single().RawSql);
			}
			finally
			{
				ignored.Clear();
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void Recent_statements_gather_every_session_and_give_up_the_selection_to_a_session()
		{
			string a = Key(), b = Key();
			SendAndPoll(() => model.RecentStatements.Statements.Count == 2,
			            Opened(a, "A"), Statement(a, "select 1"), Opened(b, "B"), Statement(b, "select 2"));

			Assert.Equal(new[] { "select 1", "select 2" }, Sql(model.RecentStatements));
			// The first statement is selected on arrival; SeparateSession cannot run while recent
			// statements are selected.
			Assert.Same(model.RecentStatements.Statements[0], model.RecentStatements.SelectedStatement);
			Assert.False(new SeparateSession(model).CanExecute());

			// Selecting a session takes the selection away from recent statements and enables
			// SeparateSession.
			model.SessionPresenter.SelectedSession = Session(a);
			Assert.False(model.RecentStatements.IsSelected);
			Assert.True(new SeparateSession(model).CanExecute());
		}

		[Fact]
		public void Sessions_are_starred_renamed_and_removed()
		{
			string a = Key(), b = Key(), c = Key();
			SendAndPoll(() => model.Sessions.Count == 3, Opened(a, "A"), Opened(b, "B"), Opened(c, "C"));

			new SessionStarring().Execute(Session(a));
			Assert.True(Session(a).Starred);
			Session(a).RenameByUser("Mine");
			Assert.Equal("Mine", Session(a).Name);

			var remove = new RemoveSession(model);
			model.SessionPresenter.SelectedSession = Session(b);
			Assert.True(remove.CanExecute());
			remove.Execute();
			Assert.DoesNotContain(Session(b), model.SessionPresenter.Items);
			// With B removed, the selection moves to A.
			Assert.Same(Session(a), model.SessionPresenter.SelectedSession);

			// Recent statements cannot be removed.
			model.SessionPresenter.SelectedSession = model.RecentStatements;
			Assert.False(remove.CanExecute());
		}

		[Fact]
		public void Clearing_keeps_the_selected_and_starred_sessions_unless_told_otherwise()
		{
			string a = Key(), b = Key(), c = Key();
			SendAndPoll(() => model.RecentStatements.Statements.Count == 3 && model.Sessions.Count == 3,
			            Opened(a, "A"), Statement(a, "select 1"), Opened(b, "B"), Statement(b, "select 2"),
			            Opened(c, "C"), Statement(c, "select 3"));
			SessionModel sessionA = Session(a), sessionB = Session(b);
			sessionA.ToggleStarring();
			model.SessionPresenter.SelectedSession = sessionB;

			// Starred A and selected B survive; C's statement also leaves the recent list.
			new ClearAllButSelected(model).Execute(null);
			Assert.Equal(new[] { sessionA, sessionB }, model.Sessions);
			Assert.Equal(new[] { "select 1", "select 2" }, Sql(model.RecentStatements));

			// Clear keeps the starred session only, so selected B goes too.
			model.Clear();
			Assert.Equal(new[] { sessionA }, model.Sessions);
			Assert.DoesNotContain(sessionB, model.SessionPresenter.Items);

			// ClearWithStarred removes starred sessions as well, leaving only the
			// recent-statements item.
			new ClearWithStarred(model).Execute(null);
			Assert.Empty(model.Sessions);
			Assert.Equal(new ISessionPresenterItem[] { model.RecentStatements }, model.SessionPresenter.Items);
		}

		[Fact]
		public void Two_selected_sessions_show_their_statements_together_and_compare()
		{
			string a = Key(), b = Key();
			SendAndPoll(() => model.Sessions.Count(x => x.WasClosed) == 2,
			            Opened(a, "A"), Statement(a, "select 1"), Statement(a, "select 2"), Closed(a),
			            Opened(b, "B"), Statement(b, "select 1"), Statement(b, "select 3"), Closed(b));

			// Two sessions selected together become a MultiSessionSelection.
			new SelectSessions(bridge, model).SetSelectedSessions(model.SessionPresenter,
				new ISessionPresenterItem[] { Session(a), Session(b) });
			var selection = (MultiSessionSelection)model.SessionPresenter.SelectedSession;
			Assert.True(new DiffSessions(model).CanExecute());

			// A statement hidden by a filter stays single however often the selection polls.
			var statements = (AggregateStatements)selection.StatementsModel;
			// Both sessions hold four statements: select 1 twice, select 2 and select 3. Hiding
			// select 2 leaves 3. A timer tick and a forced update both run, to check that no row
			// is duplicated.
			model.FilterService.Filters = new ObservableCollection<IFilter> { new FilterBySqlContains { Text = "select 2", Contains = false } };
			statements.TimerTicked(this, EventArgs.Empty);
			statements.ForceUpdate();
			Assert.Equal(3, statements.Statements.Count);
			model.FilterService.Filters = new ObservableCollection<IFilter>();
			// Clearing the filters shows all four again without a poll.
			Assert.Equal(4, statements.Statements.Count);

			// select 1 is in both sessions, select 2 only in the first and select 3 only in the
			// second: Matched, Removed, Added.
			var diff = new SessionDiffGenerator(selection.First, selection.Second).Generate();
			Assert.Equal(new[] { DiffStatus.Matched, DiffStatus.Removed, DiffStatus.Added },
			             diff.Statements.Select(x => diff.GetStatementStatus(x)).ToArray());
		}

		[Fact]
		public void A_saved_session_file_loads_back()
		{
			var key = Key();
			SendAndPoll(() => Session(key) != null && Session(key).WasClosed,
			            Opened(key, "Orders"), Statement(key, "select 1"), Statement(key, "select 2"), Closed(key));
			var file = Path.GetTempFileName();
			try
			{
				model.SaveModel(file);
				// A second bridge and model load the saved file; once loading completes, one
				// forced poll brings the session in.
				using (var other = NewBridge())
				{
					var loaded = NewModel(other);
					var loadId = other.StartLoadFromFile(file);
					WaitUntil(() => other.GetLoadFileStatus(loadId).Complete);
					new ForcePollVisitor().Visit(loaded);

					var session = loaded.Sessions.Single();
					Assert.Equal("Orders", session.Name);
					Assert.Equal(new[] { "select 1", "select 2" }, Sql(session.SessionStatements));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void A_sorted_statement_list_stays_sorted_while_statements_arrive()
		{
			var key = Key();
			SendAndPoll(() => Session(key) != null && Session(key).SessionStatements.Statements.Count == 2,
			            Opened(key, "A"), Statement(key, "select b"), Statement(key, "select a"));
			var statements = Session(key).SessionStatements;
			// As in the reports, the first sort is descending, so "select c" arriving later goes
			// to the top.
			statements.Sort("ShortSql");

			SendAndPoll(() => statements.Statements.Count == 3, Statement(key, "select c"));
			Assert.Equal(new[] { "select c", "select b", "select a" }, Sql(statements));

			// Cancelling returns to arrival order.
			statements.CancelSorting();
			Assert.Equal(new[] { "select b", "select a", "select c" }, Sql(statements));
		}

	}

	/// <summary>
	/// The rules under the session screens that need no bridge.
	/// </summary>
	public class SessionRulesTests
	{
		[Fact]
		public void Alerts_sort_by_their_most_severe_alert()
		{
			// Builds a list of alerts, one for each severity given.
			Func<Severity[], ObservableCollection<StatementAlert>> alerts = severities => new ObservableCollection<StatementAlert>(
				severities.Select(x => new StatementAlert(new AlertInformation(x.ToString(), x, null))));

			// A list holding an Error ranks above one holding only a Warning.
			Assert.True(new AlertsComparer().Compare(alerts(new[] { Severity.Error, Severity.Warning }), alerts(new[] { Severity.Warning })) > 0);
		}

		[Fact]
		public void User_settings_are_read_back_from_the_settings_folder()
		{
			var settings = UserSettings.Default;
			Assert.NotNull(settings.Configuration);
			Assert.NotEqual(0, settings.ListenPort);
			// Saving and then reading the settings folder back must give the same user id and
			// port.
			settings.Save();

			var readBack = SettingsFolder.ReadBack();
			Assert.Equal(settings.UserId, readBack.UserId);
			Assert.Equal(settings.ListenPort, readBack.ListenPort);
			Assert.NotNull(readBack.RemoteConnections);
		}
	}
}
