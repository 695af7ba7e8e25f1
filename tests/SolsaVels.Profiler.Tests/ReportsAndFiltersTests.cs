/*
 * Integration tests for the report and filter screens. Each test class instance starts a
 * BackendBridge on a free port and builds an ApplicationModel over it. It then sends the three
 * sessions and waits until every report has taken them in. xUnit builds a new instance for every
 * test, so each test starts from the same fresh data. Every wait sends a ForcePollVisitor over the
 * model before testing its condition. Dispose stops the bridge and removes the recording folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using Caliburn.Core;
using SolsaVels.Profiler.Appender.Messages;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.Reports;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.Model.Visitors;
using SolsaVels.Profiler.Client.Tracking;
using Xunit;
using static SolsaVels.Profiler.Tests.AppenderFeed;

namespace SolsaVels.Profiler.Tests
{
	/// <summary>
	/// Three sessions are sent to a listening bridge: "Orders" (/orders) with repeated, cached, DDL and
	/// transaction statements, "Logo" (/logo.png) with one statement, and "Empty" with none. The model is
	/// built by Initialize and its reports polled through ForcePollVisitor.
	/// </summary>
	public class ReportsAndFiltersTests : IDisposable
	{
		/// <summary>
		/// Raw SQL texts of the statements sent; the assertions compare report rows by RawSql
		/// against these.
		/// </summary>
		private const string Orders = "select * from Orders", Lines = "select * from Lines", Create = "create table T (Id int)",
			Begin = "begin transaction", Logo = "select * from Logo";

		/// <summary>
		/// A folder unique to this instance, so recordings from concurrent tests never mix; Dispose
		/// deletes it.
		/// </summary>
		private readonly string recordings = Path.Combine(Path.GetTempPath(), "ReportsAndFiltersTests-" + Guid.NewGuid());
		private readonly BackendBridge bridge = new BackendBridge();
		private readonly ApplicationModel model;
		private readonly int port = FreePort();
		/// <summary>
		/// Session keys are Guid strings, one per session, used to route each message to its
		/// session.
		/// </summary>
		private readonly string orders = Guid.NewGuid().ToString(), logo = Guid.NewGuid().ToString(), empty = Guid.NewGuid().ToString();

		public ReportsAndFiltersTests()
		{
			// Set before the model is built and the bridge started, so every recording lands in
			// the folder Dispose removes.
			bridge.Configuration.TempFolderPath = recordings;
			model = new ApplicationModel(bridge);
			model.Initialize(new NullTrackingService());
			bridge.Start(port, null);
			// The condition needs the overall-usage report, the session list and the closed flags
			// all to agree. That holds only once every one of the twelve messages has been polled
			// in. Orders gets two runs of the same SQL (10 and 30), giving a count of 2 and an
			// average of 20, and Lines is the one cached statement.
			SendAndPoll(() => model.OverallUsage.CountOfSessions == 3 && model.Sessions.Count == 3 && model.Sessions.All(x => x.WasClosed),
				Opened(orders, "Orders", "/orders"), Select(orders, Orders, 10), Select(orders, Orders, 30),
				With(Select(orders, Lines, 100), x => x.IsCached = true), With(Statement(orders, Create), x => x.IsDDL = true), Statement(orders, Begin), Closed(orders),
				Opened(logo, "Logo", "/logo.png"), Statement(logo, Logo, duration: 1), Closed(logo),
				Opened(empty, "Empty"), Closed(empty));
		}

		public void Dispose()
		{
			// The bridge goes first; the folder is then removed only if something created it.
			bridge.Dispose();
			if (Directory.Exists(recordings))
				Directory.Delete(recordings, true);
		}

		/// <summary>
		/// Only statements built here carry the method name and the ReadCommitted isolation level.
		/// That is why the method and isolation-level reports hold just Orders and Lines.
		/// </summary>
		private static MessageWrapper.Builder Select(string key, string sql, int duration)
		{
			return With(Statement(key, sql, null, duration, "Shop.Orders.OrderService.Load"), x => x.IsolationLevel = "ReadCommitted");
		}

		/// <summary>
		/// Mutates the builder in place and returns it, so flags can be set inline inside a params
		/// list of messages.
		/// </summary>
		private static MessageWrapper.Builder With(MessageWrapper.Builder message, Action<MessageWrapper.Builder> set)
		{
			set(message);
			return message;
		}

		private void SendAndPoll(Func<bool> until, params MessageWrapper.Builder[] messages)
		{
			Send(port, messages);
			Poll(until);
		}

		private void Poll(Func<bool> until)
		{
			// The model only takes in back-end data when its timers tick, so every retry forces a
			// poll before testing the condition.
			WaitUntil(() =>
			{
				new ForcePollVisitor().Visit(model);
				return until();
			});
		}

		private static string[] Sql(IEnumerable<QueryAggregation> queries)
		{
			return queries.Select(x => x.RawSql).ToArray();
		}

		private string[] VisibleSessions()
		{
			// Skips items that are not SessionModel and sorts the names, so assertions do not
			// depend on arrival order.
			return model.SessionPresenter.Items.OfType<SessionModel>().Select(x => x.Name).OrderBy(x => x).ToArray();
		}

		private void Filter(params IFilter[] filters)
		{
			// Assigns a whole new collection, so the call replaces every filter; with no arguments
			// it clears them.
			model.FilterService.Filters = new ObservableCollection<IFilter>(filters);
		}

		[Fact]
		public void Each_report_shows_its_rows_and_totals()
		{
			var presenter = model.ReportPresenter;
			Assert.Equal(new Report[] { model.UniqueQueries, model.OverallUsage, model.ExpensiveQueries, model.QueriesByIsolationLevel, model.QueriesByUrl, model.QueriesByMethod },
				presenter.Reports);
			Assert.Same(model.UniqueQueries, presenter.SelectedReport);

			var unique = model.UniqueQueries.FilteredQueries;
			Assert.Equal(Orders, unique[0].RawSql);
			Assert.Equal(2, unique[0].Count);
			// Orders ran at 10 and 30, so (10 + 30) / 2 = 20.
			Assert.Equal(20, unique[0].AverageDuration);
			Assert.Equal(new[] { Orders, Lines, Create, Begin, Logo }.OrderBy(x => x), Sql(unique).OrderBy(x => x));
			// Lines (100) comes before Orders (average 20) and Logo (1); Take(3) keeps the check
			// to these three.
			Assert.Equal(new[] { Lines, Orders, Logo }, Sql(model.ExpensiveQueries.FilteredQueries).Take(3));

			// Single holds because only Select sets a method name.
			var method = model.QueriesByMethod.StatementsByMethod.Single();
			Assert.Equal("Shop.Orders.OrderService.Load", method.FullName);
			Assert.Equal(new[] { Orders, Lines }, Sql(method.Statements));
			Assert.Equal(new[] { "/orders", "/logo.png" }, model.QueriesByUrl.StatementsByUrl.Select(x => x.Url));
			// /orders has four unique statements: Orders (run twice), Lines, Create and Begin.
			Assert.Equal(4, model.QueriesByUrl.CurrentUrl.Statements.Count);
			Assert.Equal("ReadCommitted", model.QueriesByIsolationLevel.CurrentIsolationLevel.IsolationLevel);
			Assert.Equal(new[] { Orders, Lines }, Sql(model.QueriesByIsolationLevel.CurrentIsolationLevel.Statements));

			var overall = model.OverallUsage;
			Assert.Equal(3, overall.CountOfSessions);
			Assert.Equal(1, overall.NumberOfTransactions);

			// The main window hears when the selected report stops honouring filters.
			var told = 0;
			// Counts notifications; switching to OverallUsage must flip FilteringSupported exactly
			// once.
			presenter.CallWhenFilteringSupportedChanged(() => told++);
			Assert.True(presenter.FilteringSupported);
			presenter.SelectedReport = overall;
			Assert.False(presenter.FilteringSupported);
			Assert.Equal(1, told);

			// Clearing refills every report from the back end and tells the method report's own list.
			var changed = new List<string>();
			model.QueriesByMethod.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			presenter.Clear();
			Assert.Contains("StatementsByMethod", changed);
			// The back end still holds the data, so the method report refills with its one method.
			Assert.Single(model.QueriesByMethod.StatementsByMethod);
		}

		[Fact]
		public void Reports_sort_by_a_column_both_ways_and_cancel_back_to_their_own_order()
		{
			var unique = model.UniqueQueries;
			// The first sort on a column is descending, so Lines, with the highest average, leads.
			unique.Sort("AvgDuration");
			Assert.Equal(Lines, unique.FilteredQueries.First().RawSql);
			Assert.True(unique.CurrentSort.IsSortedDescendingByAvgDuration);
			// Sorting the same column again reverses the direction, bringing Logo, at 1, to the
			// top.
			unique.Sort("AvgDuration");
			Assert.Equal(Logo, unique.FilteredQueries.First().RawSql);
			// A new column starts descending again: "select * from Orders" sorts last
			// alphabetically, so it comes first.
			unique.Sort("ShortSql");
			Assert.Equal(Orders, unique.FilteredQueries.First().RawSql);

			var expensive = model.ExpensiveQueries;
			// Orders leads as the only query run twice; cancelling restores the report's own
			// order, where Lines leads.
			expensive.Sort("QueryCount");
			Assert.Equal(Orders, expensive.FilteredQueries.First().RawSql);
			expensive.CancelSorting();
			Assert.Equal(Lines, expensive.FilteredQueries.First().RawSql);

			// A cancelled sort must not leave the URL's rows shared with its unsorted copy: a new row
			// would then be added twice.
			var url = model.QueriesByUrl.StatementsByUrl.First(x => x.Url == "/orders");
			url.Sort("QueryCount");
			Assert.Equal(Orders, url.Statements.First().RawSql);
			url.CancelSorting();
			// A fourth session on the same URL adds a statement to the /orders row after the
			// cancelled sort.
			var more = Guid.NewGuid().ToString();
			SendAndPoll(() => url.Statements.Any(x => x.RawSql == "select * from Customers"),
				Opened(more, "More", "/orders"), Statement(more, "select * from Customers"), Closed(more));
			Assert.Single(url.Statements.Where(x => x.RawSql == "select * from Customers"));
		}

		[Fact]
		public void Statement_filters_hide_and_show_the_right_rows_in_every_report()
		{
			// The method report's first row is one that it shows.
			Filter(new FilterBySqlContains { Text = "Lines" });
			// Only Lines contains "Lines", so the method report's current statement must be that
			// row.
			Assert.Equal(Lines, model.QueriesByMethod.CurrentMethod.CurrentStatement.RawSql);
			// Lines is the only cached statement.
			Filter(new FilterByNotCached());
			Assert.DoesNotContain(Lines, Sql(model.UniqueQueries.FilteredQueries));
			Assert.Equal(new[] { Orders }, Sql(model.QueriesByMethod.CurrentMethod.Statements));
			Filter(new FilterByNotTransaction());
			// Only Begin is dropped; Create stays.
			Assert.Equal(new[] { Orders, Lines, Create, Logo }.OrderBy(x => x), Sql(model.UniqueQueries.FilteredQueries).OrderBy(x => x));
			Filter(new FilterByNonDDLStatements());
			Assert.DoesNotContain(Create, Sql(model.ExpensiveQueries.FilteredQueries));
			Assert.Contains(Begin, Sql(model.ExpensiveQueries.FilteredQueries));
			// Value is text. Only Lines (100) and Orders (average 20) stay, in expensive order.
			Filter(new FilterByDuration { Value = "15" });
			Assert.Equal(new[] { Lines, Orders }, Sql(model.ExpensiveQueries.FilteredQueries));
			// Contains = false inverts the match, hiding Orders.
			Filter(new FilterBySqlContains { Text = "Orders", Contains = false });
			Assert.DoesNotContain(Orders, Sql(model.QueriesByIsolationLevel.CurrentIsolationLevel.Statements));

			// Inactive or unfinished filters hide nothing.
			Filter(new FilterByNotCached { IsActive = false }, new FilterBySqlContains());
			// An inactive filter and a contains-filter with no Text hide nothing, leaving all five
			// unique rows.
			Assert.Equal(5, model.UniqueQueries.FilteredQueries.Count);

			// A row hidden by a filter stays single however often the report refreshes.
			var url = model.QueriesByUrl.StatementsByUrl.First(x => x.Url == "/orders");
			Filter(new FilterByNotCached());
			// Two forced polls while Lines is hidden; clearing the filters must then show it
			// exactly once.
			new ForcePollVisitor().Visit(model);
			new ForcePollVisitor().Visit(model);
			Assert.DoesNotContain(Lines, Sql(url.Statements));
			Filter();
			Assert.Single(url.Statements.Where(x => x.RawSql == Lines));
		}

		[Fact]
		public void Session_filters_hide_and_show_the_right_sessions_and_their_rows()
		{
			Assert.Equal(new[] { "Empty", "Logo", "Orders" }, VisibleSessions());
			// Upper-case "ORDERS" still matches /orders, so the URL match ignores case.
			Filter(new FilterBySessionUrl { Url = "ORDERS" });
			Assert.Equal(new[] { "Orders" }, VisibleSessions());
			Filter(new FilterBySessionUrl { Url = "orders", Contains = false });
			Assert.Equal(new[] { "Empty", "Logo" }, VisibleSessions());
			// Logo (/logo.png) counts as a static file; Empty, with no URL, stays.
			Filter(new FilterBySessionsGeneratedFromStaticFiles());
			Assert.Equal(new[] { "Empty", "Orders" }, VisibleSessions());
			// Empty sent no statements.
			Filter(new FilterBySessionWithStatements());
			Assert.Equal(new[] { "Logo", "Orders" }, VisibleSessions());

			var session = model.Sessions.Single(x => x.Name == "Logo");
			session.SetColorOfStar(new SolidColorBrush(Colors.Red));
			// Built from the model, so its Stars list holds the star colour set on Logo just
			// above.
			var starred = new FilterByStarredSessions(model);
			Filter(starred);
			Assert.Equal(new[] { "Logo" }, VisibleSessions());
			Assert.Equal(new[] { Logo }, Sql(model.UniqueQueries.FilteredQueries));
			Assert.False(model.UniqueQueries.IsGoToSessionMenuVisible);
			// Turning off the red star and assigning the filter again leaves no session shown.
			starred.Stars.Single(x => x.Brush.Color == Colors.Red).IsActive = false;
			Filter(starred);
			Assert.Empty(VisibleSessions());
		}

		[Fact]
		public void A_filter_turned_off_on_or_changed_in_the_filter_bar_filters_again()
		{
			var url = new FilterBySessionUrl { Url = "orders" };
			Filter(url);
			var told = new List<string>();
			model.ExpensiveQueries.PropertyChanged += (s, e) => told.Add(e.PropertyName);
			// Changing a listed filter refilters without assigning the list again, and
			// ExpensiveQueries announces new FilteredQueries.
			url.IsActive = false;
			Assert.Equal(new[] { "Empty", "Logo", "Orders" }, VisibleSessions());
			Assert.Contains("FilteredQueries", told);
			url.IsActive = true;
			Assert.Equal(new[] { "Orders" }, VisibleSessions());
			url.Contains = false;
			Assert.Equal(new[] { "Empty", "Logo" }, VisibleSessions());
			Assert.Equal("Sessions with url not contains: 'orders'.", url.ToolTip);

			// A filter no longer listed filters nothing.
			Filter();
			url.IsActive = false;
			url.IsActive = true;
			Assert.Equal(new[] { "Empty", "Logo", "Orders" }, VisibleSessions());
		}

		/// <summary>
		/// Stands in for the editor's window: ShowDialog returns true at once, so the test never
		/// blocks.
		/// </summary>
		private class FakeDialog : IDialogWindow
		{
			public object DataContext { get; set; }
			public string Title { get; set; }
			public bool? ShowDialog() { return true; }
			public void Close(bool dialogResult) { }
			public void Dispose() { }
		}

		[Fact]
		public void Filters_applied_in_the_editor_are_saved_and_read_back_at_the_next_start()
		{
			var folder = Path.Combine(Path.GetTempPath(), "filters-" + Guid.NewGuid());
			// The configuration home is pointed at a throwaway folder for the settings written
			// here; the finally block restores the old value.
			var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
			try
			{
				var container = new SimpleContainer();
				// The container hands out this fixture's model whenever ApplicationModel is asked
				// for.
				container.AddHandler(typeof(ApplicationModel), () => model);
				var editor = new EditFiltersPresenter(new FakeDialog(), new NullTrackingService(), model.FilterService, container);
				editor.ShowDialog();
				Assert.True(editor.HasNoFilters);
				editor.FilterTypeToAdd = typeof(FilterByStarredSessions);
				editor.AddFilter();
				editor.FilterTypeToAdd = typeof(FilterByDuration);
				editor.AddFilter();
				// A duration filter with no Value counts as invalid.
				Assert.True(editor.HasInvalidFilter);
				var duration = (FilterByDuration)editor.Filters[1];
				duration.Value = "1000";
				duration.IsActive = false;
				// Apply hands the editor's list itself to the filter service, as the Same check
				// shows.
				editor.Apply();
				Assert.Same(editor.Filters, model.FilterService.Filters);

				// The starred-sessions filter belongs to this run's sessions and is not saved.
				var saved = SettingsFolder.ReadBack().Filters.Cast<FilterByDuration>().Single();
				Assert.Equal("1000", saved.Value);
				Assert.False(saved.IsActive);
				// A new FilterServiceModel starts from the saved filters, so the duration filter
				// comes back.
				Assert.IsType<FilterByDuration>(new FilterServiceModel().Filters.Single());
			}
			finally
			{
				// UserSettings.Default is shared by all tests, so the saved filters are cleared
				// here.
				UserSettings.Default.Filters.Clear();
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void Xml_and_html_exports_hold_every_report()
		{
			var xmlFile = Path.Combine(recordings, "report.xml");
			var htmlFile = Path.Combine(recordings, "report.html");
			model.ExportModelAsXml(xmlFile);
			model.ExportModelAsHtml(htmlFile);

			var xml = XDocument.Load(xmlFile).Root;
			var ns = Report.Namespace;
			Assert.Equal(new[] { "unique-queries", "overall-usage", "expensive-queries", "queries-by-isolation-level", "queries-by-url", "queries-by-method" },
				xml.Elements().Skip(1).Select(x => x.Name.LocalName));
			Assert.Equal("2", xml.Element(ns + "unique-queries").Elements().Single(x => x.Element(ns + "short-sql").Value.Contains("Orders")).Attribute("count").Value);
			Assert.Equal("/logo.png", xml.Element(ns + "queries-by-url").Elements().Last().Attribute("url").Value);
			// The same expensive order as the live report: Lines, Orders, Logo.
			Assert.Equal(new[] { Lines, Orders, Logo }, xml.Element(ns + "expensive-queries").Elements().Take(3).Select(x => x.Element(ns + "short-sql").Value));
			Assert.Equal("3", xml.Element(ns + "overall-usage").Element(ns + "count-of-sessions").Value);

			var html = File.ReadAllText(htmlFile);
			// The HTML holds a script variable for each report, plus queriesBySession and
			// supportedFeatures.
			foreach (var variable in new[] { "uniqueQueries", "overallUsage", "expensiveQueries", "queriesByIsolationLevel", "queriesByUrl", "queriesByMethod", "queriesBySession", "supportedFeatures" })
				Assert.Contains("var " + variable + " = ", html);
			Assert.Contains("Shop.Orders.OrderService.Load", html);
			Assert.Contains("\"countOfSessions\": 3", html);
			Assert.Contains("border-collapse", html);
			Assert.Contains("<title>Sql Profiler report</title>", html);
			// No unfilled double-brace placeholder may remain in the page.
			Assert.DoesNotContain("{{", html);
		}
	}
}
