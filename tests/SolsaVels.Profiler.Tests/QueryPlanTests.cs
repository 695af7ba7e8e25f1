/*
 * Tests the query plan services against live PostgreSQL and MariaDB servers and against SQL Server
 * plans given as XML, then the query-result and connection dialogs. Plan follows QueryPlanModel:
 * it finds the service type by the definition naming rule, opens a connection from a
 * ConnectionInfo, creates temporary tables on it and returns the plan's single top step. Temporary
 * tables exist only in their own session, so they are created on the same connection the plan is
 * asked on. Tests that touch UserSettings.Default or XDG_CONFIG_HOME restore them in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Infrastructure.Connections;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Connections;
using SolsaVels.Profiler.Client.Model.QueryPlan;
using SolsaVels.Profiler.Client.Model.RemoteConnections;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Services.QueryPlan;
using SolsaVels.Profiler.Client.Tracking;
using SolsaVels.Profiler.Client;
using Xunit;
using static SolsaVels.Profiler.Tests.AppenderFeed;

namespace SolsaVels.Profiler.Tests
{
	/// <summary>
	/// Plans and query results from the local PostgreSQL and MariaDB servers (see .ci/run); the
	/// connection strings come from PROFILER_TEST_PG and PROFILER_TEST_MYSQL.
	/// </summary>
	public class QueryPlanTests
	{
		/// <summary>
		/// The environment variable wins; otherwise a local default is used.
		/// </summary>
		private static readonly string Pg = Environment.GetEnvironmentVariable("PROFILER_TEST_PG")
			?? "Host=127.0.0.1;Username=profiler;Password=profiler;Database=profiler_test";
		private static readonly string MySql = Environment.GetEnvironmentVariable("PROFILER_TEST_MYSQL")
			?? "Server=127.0.0.1;User ID=profiler;Password=profiler;Database=profiler_test";

		/// <summary>
		/// Table a gets ids 1 to 50 and table b gets 200 rows with a_id = g % 50 + 1, so each a.id
		/// has four b rows; g = 49 gives 50 and g = 50 gives 1. The index on b.a_id is the one seen
		/// later as b_a_id_idx.
		/// </summary>
		private const string PgTables = "CREATE TEMP TABLE a (id int primary key, name text);" +
			"CREATE TEMP TABLE b (id int primary key, a_id int, qty int); CREATE INDEX ON b (a_id);" +
			"INSERT INTO a SELECT g, 'n' || g FROM generate_series(1, 50) g;" +
			"INSERT INTO b SELECT g, g % 50 + 1, g FROM generate_series(1, 200) g";
		/// <summary>
		/// MariaDB's seq_1_to_N tables give the same 50 and 200 rows; the index is named ix_a so
		/// the join plan can show it as b.ix_a.
		/// </summary>
		private const string MySqlTables = "CREATE TEMPORARY TABLE a (id int primary key, name varchar(20));" +
			"CREATE TEMPORARY TABLE b (id int primary key, a_id int, qty int, key ix_a (a_id));" +
			"INSERT INTO a SELECT seq, concat('n', seq) FROM seq_1_to_50;" +
			"INSERT INTO b SELECT seq, seq % 50 + 1, seq FROM seq_1_to_200";

		/// <summary>
		/// Single throws unless the profile offers exactly one definition of type T; IsSelected
		/// marks the info as the chosen connection.
		/// </summary>
		private static ConnectionInfo Connection<T>(string connectionString) where T : IConnectionDefinition
		{
			var definition = Profile.Current.GetAvailableConnectionTypes().OfType<T>().Single();
			return new ConnectionInfo { ConnectionTypeName = definition.ClassName, FullPathToAssembly = ProviderAssembly(definition), ConnectionString = connectionString, IsSelected = true };
		}

		/// <summary>The provider's assembly file beside the tests, as the connection dialog's Browse picks it.</summary>
		internal static string ProviderAssembly(IConnectionDefinition definition)
		{
			// External definitions load from a file named after their assembly in the test base
			// folder; built-in ones return null, and the builder then needs no file.
			var external = definition as IExternalConnectionDefinition;
			return external == null ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, external.AssemblyName + ".dll");
		}

		/// <summary>
		/// As QueryPlanModel.GetQueryPlan: the service named after the saved connection's definition (its
		/// own type search needs WPF), on a connection built from the info.
		/// </summary>
		private static QueryPlanStep Plan(ConnectionInfo info, string tables, string sql)
		{
			// First throws when no definition has the info's class name.
			var definition = Profile.Current.GetAvailableConnectionTypes().First(x => x.ClassName == info.ConnectionTypeName);
			// Passing true makes GetType throw for a missing service type instead of returning
			// null.
			var serviceType = typeof(IShowPlanService).Assembly.GetType(typeof(IShowPlanService).Namespace + "."
				+ definition.GetType().Name.Replace("ConnectionDefinition", "ShowPlanService"), true);
			using (var connection = ConnectionBuilder.BuildConnectionFromInfo(info).Connection)
			{
				// The connection string is set on the built connection before Open.
				connection.ConnectionString = info.ConnectionString;
				connection.Open();
				using (var command = connection.CreateCommand())
				{
					command.CommandText = tables;
					command.ExecuteNonQuery();
				}
				// Every service takes the SQL and an open connection; Single fails if the plan's
				// root has more than one top step.
				return ((IShowPlanService)Activator.CreateInstance(serviceType, sql, connection)).GetPlan().Children.Single();
			}
		}

		/// <summary>
		/// Picks a child by position, since Children is only enumerable here.
		/// </summary>
		private static QueryPlanStep Child(QueryPlanStep step, int index)
		{
			return step.Children.ElementAt(index);
		}

		[Fact]
		public void Postgres_select_plan_names_nodes_without_the_arrow_and_keeps_detail_lines_as_properties()
		{
			var sort = Plan(Connection<NpgsqlConnectionDefinition>(Pg), PgTables, "SELECT * FROM a WHERE id > 3 ORDER BY name");

			Assert.Equal("Sort", sort.Name);
			Assert.Equal("name", sort.VisibleProperties["Sort Key"]);
			var scan = sort.Children.Single();
			Assert.Equal("Bitmap Heap Scan on a", scan.Name);
			Assert.Equal("id > 3", scan.VisibleProperties["Recheck Cond"]);
			Assert.Equal("Bitmap Index Scan on a_pkey", scan.Children.Single().Name);
			// The model reads the cost as "Cost": the upper bound of PostgreSQL's "cost=a..b".
			Assert.Equal(sort.VisibleProperties["cost"].Split(new[] { ".." }, StringSplitOptions.None)[1], new QueryPlanStepModel(sort).Cost);
		}

		[Fact]
		public void Postgres_join_plan_nests_by_indentation_and_keeps_the_group_key()
		{
			var aggregate = Plan(Connection<NpgsqlConnectionDefinition>(Pg), PgTables,
				"SELECT a.name, sum(b.qty) FROM a JOIN b ON b.a_id = a.id GROUP BY a.name");

			Assert.Equal("HashAggregate", aggregate.Name);
			Assert.Equal("a.name", aggregate.VisibleProperties["Group Key"]);
			var join = aggregate.Children.Single();
			Assert.Equal("Hash Join", join.Name);
			Assert.Equal("b.a_id = a.id", join.VisibleProperties["Hash Cond"]);
			// A hash join lists its outer scan first and the Hash step second; the scan of a sits
			// under the Hash.
			Assert.Equal(new[] { "Seq Scan on b", "Hash" }, join.Children.Select(x => x.Name));
			Assert.Equal("Seq Scan on a", Child(join, 1).Children.Single().Name);
		}

		[Fact]
		public void Postgres_subquery_plan_skips_the_init_plan_headings()
		{
			var scan = Plan(Connection<NpgsqlConnectionDefinition>(Pg), PgTables,
				"SELECT * FROM a WHERE id = (SELECT max(a_id) FROM b) OR id = (SELECT min(a_id) FROM b)");

			Assert.Equal("Bitmap Heap Scan on a", scan.Name);
			// The init plan headings are dropped, so their Result steps appear directly under the
			// scan, before BitmapOr.
			Assert.Equal(new[] { "Result", "Result", "BitmapOr" }, scan.Children.Select(x => x.Name));
			Assert.Equal("Limit", Child(scan, 1).Children.Single().Name);
			Assert.StartsWith("Index Only Scan using b_a_id_idx on b", Child(scan, 1).Children.Single().Children.Single().Name);
		}

		[Fact]
		public void MySql_plans_for_a_select_a_subquery_and_a_union()
		{
			var info = Connection<MySqlConnectionDefinition>(MySql);
			var select = Plan(info, MySqlTables, "SELECT * FROM a WHERE name = 'n3'");
			// A MariaDB step is named by select type and table; Type "ALL" is the full scan of a.
			Assert.Equal("SIMPLE a", select.Name);
			Assert.Equal("ALL", select.AllProperties["Type"]);

			var subquery = Plan(info, MySqlTables, "SELECT * FROM a WHERE id = (SELECT max(a_id) FROM b WHERE b.qty > a.id)");
			// A query giving several EXPLAIN rows with different ids is grouped under a "ROOT
			// JOIN" step, one child per row.
			Assert.Equal("ROOT JOIN", subquery.Name);
			Assert.Equal(new[] { "PRIMARY a", "DEPENDENT SUBQUERY b" }, subquery.Children.Select(x => x.Name));

			var union = Plan(info, MySqlTables, "SELECT id FROM a UNION SELECT a_id FROM b");
			Assert.Equal(new[] { "PRIMARY a", "UNION b", "UNION RESULT <union1,2>" }, union.Children.Select(x => x.Name));
		}

		[Fact]
		public void MySql_join_shows_the_joined_tables_ref()
		{
			var join = Plan(Connection<MySqlConnectionDefinition>(MySql), MySqlTables,
				"SELECT a.name, b.qty FROM a JOIN b ON b.a_id = a.id WHERE a.name = 'n3'");

			// Rows of one simple join come under a "JOIN" step, and the Ref of the step names the
			// joined a.id column.
			Assert.Equal("JOIN", join.Name);
			Assert.Equal(new[] { "SIMPLE a", "SIMPLE b" }, join.Children.Select(x => x.Name));
			Assert.Equal("b.ix_a", Child(join, 1).VisibleProperties["Key"]);
			Assert.EndsWith(".a.id", join.VisibleProperties["Ref"]);
		}

		[Fact]
		public void MySql_rows_with_null_columns_give_a_plan()
		{
			var info = Connection<MySqlConnectionDefinition>(MySql);
			// "DO 0" is used as setup because Plan always runs one; EXPLAIN of SELECT 1 and of an
			// impossible WHERE leave the table columns null, and only Extra holds text.
			Assert.Equal("No tables used", Plan(info, "DO 0", "SELECT 1").AllProperties["Extra"]);
			Assert.Equal("Impossible WHERE", Plan(info, MySqlTables, "SELECT * FROM a WHERE 1=0").AllProperties["Extra"]);
		}

		/// <summary>
		/// CallerFilePath is filled in at compile time, so the .sqlplan file is read from the
		/// source folder and not from the output folder.
		/// </summary>
		private static string ThisFolder([CallerFilePath] string path = "")
		{
			return Path.GetDirectoryName(path);
		}

		[Fact]
		public void SqlServer_plan_loads_from_a_sqlplan_file()
		{
			var doc = XDocument.Load(Path.Combine(ThisFolder(), "QueryPlanTests.sqlplan"));
			// LoadPlanFrom reads only the given document, so no SQL and no connection are needed.
			var statement = new SqlServerShowPlanService(string.Empty, null).LoadPlanFrom(doc).Children.Single();

			Assert.Equal("SELECT", statement.Name);
			Assert.StartsWith("SELECT o.Id, c.Name", new QueryPlanStepModel(statement).Statement);
			Assert.Equal("0.0171", statement.VisibleProperties["Cost"]);
			var loops = statement.Children.Single();
			Assert.Equal("Nested Loops", loops.Name);
			Assert.Equal(new[] { "Clustered Index Scan", "Clustered Index Seek" }, loops.Children.Select(x => x.Name));
			Assert.Equal("[Shop].[dbo].[Orders].[PK_Orders]", Child(loops, 0).VisibleProperties["Index"]);
			Assert.Equal("[Shop].[dbo].[Orders].[Total] as [o].[Total]>(100.00)", Child(loops, 0).VisibleProperties["Condition"]);
			Assert.Equal("0.0131", Child(loops, 1).VisibleProperties["Cost"]);
		}

		private static QueryPlanStep SqlServerPlan(string statements)
		{
			// The statements are wrapped in the showplan namespace and its batch elements so
			// LoadPlanFrom finds them.
			var doc = XDocument.Parse("<ShowPlanXML xmlns='http://schemas.microsoft.com/sqlserver/2004/07/showplan'><BatchSequence><Batch><Statements>"
				+ statements + "</Statements></Batch></BatchSequence></ShowPlanXML>");
			return new SqlServerShowPlanService(string.Empty, null).LoadPlanFrom(doc);
		}

		[Fact]
		public void SqlServer_statement_without_a_plan_keeps_its_name_and_text()
		{
			// A statement with no QueryPlan is named by its StatementType, keeps its text as a
			// property and has no children.
			var set = SqlServerPlan("<StmtSimple StatementId='1' StatementText='SET NOCOUNT ON' StatementType='SET ON/OFF' />").Children.Single();

			Assert.Equal("SET ON/OFF", set.Name);
			Assert.Equal("SET NOCOUNT ON", set.VisibleProperties["Statement"]);
			Assert.Empty(set.Children);
		}

		[Fact]
		public void SqlServer_constant_scan_values_are_skipped()
		{
			var select = SqlServerPlan("<StmtSimple StatementText='SELECT 1' StatementType='SELECT' StatementSubTreeCost='1E-06'><QueryPlan>"
				+ "<RelOp NodeId='0' PhysicalOp='Constant Scan' LogicalOp='Constant Scan' EstimatedTotalSubtreeCost='1E-06'><OutputList />"
				+ "<ConstantScan><Values><Row><ScalarOperator ScalarString='(1)'><Const ConstValue='(1)' /></ScalarOperator></Row></Values></ConstantScan>"
				+ "</RelOp></QueryPlan></StmtSimple>").Children.Single();

			// The constant rows under Values do not become child steps.
			Assert.Equal("Constant Scan", select.Children.Single().Name);
			Assert.Empty(select.Children.Single().Children);
		}

		/// <summary>A SQL Server connection that records the commands run on it and answers every reader with one plan.</summary>
		private sealed class RecordingConnection : IDbConnection, IDbCommand, IDbTransaction
		{
			public readonly List<string> Sent = new List<string>();
			/// <summary>
			/// Each assignment to CommandText is recorded, and reading it returns the last one.
			/// </summary>
			public string CommandText { get { return Sent.Last(); } set { Sent.Add(value); } }
			public IDataReader ExecuteReader()
			{
				// Every reader, whatever command ran, has one row and one column holding a minimal
				// showplan document.
				var table = new DataTable();
				table.Columns.Add();
				table.Rows.Add("<ShowPlanXML xmlns='http://schemas.microsoft.com/sqlserver/2004/07/showplan'><BatchSequence><Batch><Statements>"
					+ "<StmtSimple StatementText='SELECT 1' StatementType='SELECT' /></Statements></Batch></BatchSequence></ShowPlanXML>");
				return table.CreateDataReader();
			}
			public IDataReader ExecuteReader(CommandBehavior behavior) { return ExecuteReader(); }
			public int ExecuteNonQuery() { return 0; }
			public object ExecuteScalar() { return null; }
			/// <summary>
			/// The object serves as its own command and transaction, so everything the service
			/// sends lands in Sent.
			/// </summary>
			public IDbCommand CreateCommand() { return this; }
			public IDbTransaction BeginTransaction() { return this; }
			public IDbTransaction BeginTransaction(IsolationLevel il) { return this; }
			public IDbTransaction Transaction { get; set; }
			public IDbConnection Connection { get; set; }
			IDbConnection IDbTransaction.Connection { get { return this; } }
			public IsolationLevel IsolationLevel { get { return IsolationLevel.Unspecified; } }
			public string ConnectionString { get; set; }
			public int ConnectionTimeout { get { return 0; } }
			public string Database { get { return null; } }
			public ConnectionState State { get { return ConnectionState.Open; } }
			public int CommandTimeout { get; set; }
			public CommandType CommandType { get; set; }
			public IDataParameterCollection Parameters { get { return null; } }
			public UpdateRowSource UpdatedRowSource { get; set; }
			public IDbDataParameter CreateParameter() { return null; }
			public void Commit() { }
			public void Rollback() { }
			public void ChangeDatabase(string databaseName) { }
			public void Open() { }
			public void Close() { }
			public void Cancel() { }
			public void Prepare() { }
			public void Dispose() { }
		}

		[Fact]
		public void SqlServer_plan_turns_showplan_off_again_for_the_connections_next_queries()
		{
			var connection = new RecordingConnection();
			Assert.Equal("SELECT", new SqlServerShowPlanService("SELECT 1", connection).GetPlan().Children.Single().Name);

			// Showplan is turned off after the query, so later queries on the same connection run
			// normally.
			Assert.Equal(new[] { "SET SHOWPLAN_XML ON", "SELECT 1", "SET SHOWPLAN_XML OFF" }, connection.Sent);
		}

		/// <summary>Hears the presenter's changes from the moment it becomes the DataContext, as a bound view does.</summary>
		private sealed class FakeDialog : IDialogWindow
		{
			private readonly Func<object, bool?> show;
			private object context;
			public readonly List<string> Changed = new List<string>();
			public FakeDialog(Func<object, bool?> show) { this.show = show; }
			public object DataContext
			{
				get { return context; }
				// The subscription starts at assignment, so only changes raised after the
				// presenter becomes the DataContext are heard; a value without
				// INotifyPropertyChanged makes the cast throw.
				set { context = value; ((INotifyPropertyChanged)value).PropertyChanged += (s, e) => Changed.Add(e.PropertyName); }
			}
			public string Title { get; set; }
			/// <summary>
			/// The test's function gets the presenter and decides the dialog's result.
			/// </summary>
			public bool? ShowDialog() { return show(DataContext); }
			public void Close(bool dialogResult) { }
			public void Dispose() { }

			/// <summary>A bound view re-reads the property: it was set after the view took the presenter.</summary>
			public bool Refreshed(string property)
			{
				// An empty property name means every property changed.
				return Changed.Contains(property) || Changed.Contains("");
			}
		}

		private static QueryResultsPresenter RunQuery(string sql)
		{
			var snapshot = new StatementSnapshot { FormattedSql = sql, FormattedSqlWithoutPrefix = sql, CanExecuteQuery = true };
			var dialog = new FakeDialog(x => true);
			var presenter = new QueryResultsPresenter(dialog, new QueryExecuter(snapshot), new NullTrackingService());
			// The presenter must announce its tables and statement after taking the dialog, or a
			// bound view would show stale values.
			Assert.True(dialog.Refreshed("Tables") && dialog.Refreshed("Statement"));
			var saved = UserSettings.Default.ConnectionInfo.ToList();
			// The saved connections are replaced by the PostgreSQL one for the run and restored in
			// finally.
			UserSettings.Default.ConnectionInfo = new[] { Connection<NpgsqlConnectionDefinition>(Pg) }.ToList();
			try
			{
				Assert.True(presenter.ExecuteQuery());
				// The query finishes on another thread, so the test waits for either a selected
				// table or an exception.
				WaitUntil(() => presenter.SelectedTable != null || presenter.Exception != null);
			}
			finally
			{
				UserSettings.Default.ConnectionInfo = saved;
			}
			return presenter;
		}

		[Fact]
		public void Captured_select_shows_its_rows_and_a_bad_one_its_error()
		{
			var rows = RunQuery("SELECT 1 AS n, NULL AS x, 'ab'::bytea AS b UNION ALL SELECT 2, 'y', NULL");
			Assert.Null(rows.Exception);
			var table = rows.Tables.Single().InnerTable;
			Assert.Same(rows.Tables[0], rows.SelectedTable);
			Assert.Equal(new[] { "n", "x", "b" }, table.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
			// Every value is shown as text: a null as "NULL" and bytea 'ab' as its bytes in hex,
			// "0x6162".
			Assert.Equal(new object[] { "1", "NULL", "0x6162" }, table.Rows[0].ItemArray);
			Assert.Equal(new object[] { "2", "y", "NULL" }, table.Rows[1].ItemArray);

			var bad = RunQuery("SELECT * FROM no_such_table");
			// The failure is wrapped in a fixed message, and the server's error, naming the table,
			// is the inner exception.
			Assert.Equal("Error when executing statement", bad.Exception.Message);
			Assert.Contains("no_such_table", bad.Exception.InnerException.Message);
			Assert.Empty(bad.Tables);
		}

		[Fact]
		public void Saved_connection_loads_its_connection_type()
		{
			// Under Mono the user's settings folder follows XDG_CONFIG_HOME, so the saved file stays apart.
			var folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid());
			var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			var saved = UserSettings.Default.ConnectionInfo.ToList();
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
			try
			{
				var definition = Profile.Current.GetAvailableConnectionTypes().OfType<NpgsqlConnectionDefinition>().Single();
				FakeDialog dialog = null;
				// The dialog is assigned inside the call, so the lambda can reach it later when
				// ShowDialog invokes it.
				var edit = new EditConnectionPresenter(dialog = new FakeDialog(x =>
				{
					Assert.True(dialog.Refreshed("Connections") && dialog.Refreshed("AvailableConnectionTypes"));
					var presenter = (EditConnectionPresenter)x;
					presenter.CurrentDefinition = definition;
					presenter.AddConnection();
					presenter.Connections[0].ConnectionString = Pg;
					presenter.Connections[0].FullPathToAssembly = ProviderAssembly(definition);
					return true;
				}), new NullTrackingService());
				// A true result saves the new connection to the settings file in the redirected
				// folder.
				Assert.True(edit.ShowDialog());

				var nextStart = SettingsFolder.ReadBack();
				// The saved connection keeps its definition's class name, and building from it
				// gives an Npgsql connection.
				Assert.Equal(definition.ClassName, nextStart.CurrentConnection.ConnectionTypeName);
				using (var connection = ConnectionBuilder.BuildConnectionFromInfo(nextStart.CurrentConnection).Connection)
					Assert.Equal("Npgsql.NpgsqlConnection", connection.GetType().FullName);

				ConnectionViewModel reopened = null;
				// The second dialog returns false, so it only captures the reloaded connection and
				// saves nothing.
				new EditConnectionPresenter(new FakeDialog(x => { reopened = ((EditConnectionPresenter)x).Connections.Single(); return false; }),
					new NullTrackingService()).ShowDialog();
				Assert.IsType<NpgsqlConnectionDefinition>(reopened.Definition);
				Assert.True(reopened.IsSelected);
			}
			finally
			{
				UserSettings.Default.ConnectionInfo = saved;
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void Saved_remote_connection_reads_messages_from_a_listening_appender()
		{
			// The test plays the appender: it listens on a free port, and the back end connects to
			// it as a client.
			var appender = new TcpListener(IPAddress.Loopback, 0);
			appender.Start();
			var port = ((IPEndPoint)appender.LocalEndpoint).Port.ToString();
			var recordings = Path.Combine(Path.GetTempPath(), "QueryPlanTests-" + Guid.NewGuid());
			var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			// The settings file and the bridge's temporary files both go under this one folder,
			// which finally removes.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", recordings);
			try
			{
				using (var bridge = new BackendBridge())
				{
					bridge.Configuration.TempFolderPath = recordings;
					// AddConnection saves the host and port to the settings file.
					new RemoteConnectionRepository(bridge, null).AddConnection("127.0.0.1", port);
					// The next start reads the connection from the settings file.
					UserSettings.Default.RemoteConnections.Clear();
					UserSettings.Default.RemoteConnections.AddRange(SettingsFolder.ReadBack().RemoteConnections);
					var repository = new RemoteConnectionRepository(bridge, null);
					var remote = repository.Connections.Single(x => x.Details.Port == port);
					Assert.Equal("127.0.0.1:" + port, remote.Name);
					Assert.True(repository.ConnectionsExist);

					// As RemoteConnection.Connect reaches the back end.
					var id = bridge.Connect(new IPEndPoint(IPAddress.Parse(remote.Details.Host), int.Parse(remote.Details.Port)));
					using (var connection = appender.AcceptTcpClient())
					{
						var file = Path.GetTempFileName();
						// WriteFile encodes an opened message and a statement message into a file
						// whose bytes are then sent over the socket.
						WriteFile(file, Opened("remote", "Production"), Statement("remote", "select * from Orders"));
						var bytes = File.ReadAllBytes(file);
						File.Delete(file);
						connection.GetStream().Write(bytes, 0, bytes.Length);
						// The wait ends once the bridge lists the sent statement among its recent
						// ones.
						WaitUntil(() => bridge.GetRecentStatements().Any(x => x.RawSql == "select * from Orders"));
					}
					bridge.DisposeOf(id);

					repository.RemoveConnection(remote);
					// Removing the connection also removes it from the saved list.
					Assert.DoesNotContain(UserSettings.Default.RemoteConnections, x => x.Port == port);
				}
			}
			finally
			{
				// Cleanup removes any entry for this port that an early failure left behind.
				UserSettings.Default.RemoteConnections.RemoveAll(x => x.Port == port);
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
				appender.Stop();
				if (Directory.Exists(recordings))
					Directory.Delete(recordings, true);
			}
		}
	}
}
