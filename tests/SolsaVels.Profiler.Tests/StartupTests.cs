/*
 * Exercises the client's start-up. StartupParser turns command-line arguments into a command
 * object and fills the static CurrentArguments, and the tests check which command each set of
 * arguments yields, what goes to the console and what Execute returns. One test starts the client
 * executable as a child process to see the whole program's behaviour. The last test runs, by hand,
 * the steps CommandLineCommand performs after its licence check: a saved file goes through
 * BackendBridge into an ApplicationModel, which exports it as XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Visitors;
using SolsaVels.Profiler.Client.Startup;
using SolsaVels.Profiler.Client.Tracking;
using Xunit;

// The tests share the user's settings, the console and the static start-up arguments: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolsaVels.Profiler.Tests
{
	public class StartupTests
	{
		/// <summary>
		/// Redirects Console.Out to a StringWriter for the action and returns everything it wrote.
		/// The finally restores the previous writer even when the action or an assertion in it
		/// throws, so later tests write to the real console again.
		/// </summary>
		private static string CaptureConsole(Action action)
		{
			var previous = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(previous);
			}
			return output.ToString();
		}

		[Fact]
		public void Bad_argument_prints_the_usage_and_exits()
		{
			// The variable is declared outside the lambda so the command stays reachable after the
			// capture. The unknown flag makes the parser print the usage and return an ExitCommand
			// whose Execute gives 0.
			IStartupCommand command = null;
			var output = CaptureConsole(() => command = StartupParser.ParseCommandLineArguments(new[] { "/NoSuchThing" }));

			Assert.IsType<ExitCommand>(command);
			Assert.Contains("'/NoSuchThing'", output);
			Assert.Contains("/CmdLineMode", output);
			Assert.Contains("/ReportFormat:<Xml|Html>", output);
			Assert.Equal(0, command.Execute());
		}

		[Fact]
		public void A_bad_start_of_the_program_prints_the_usage_and_exits_with_0_and_nothing_on_stderr()
		{
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolsaVels.Profiler.Client.exe");
			// Under Mono the executable is started through the mono launcher, with its path quoted
			// as the first argument so that spaces in it survive.
			var mono = Type.GetType("Mono.Runtime") != null;
			// The third case is a single string, so the child process sees two Port arguments,
			// which is a repeat. The first two cases are an unknown flag and a port that is not a
			// number.
			foreach (var arguments in new[] { "/NoSuchFlag", "/Port:abc", "/Port:1 /Port:2" })
			{
				var start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
				{
					UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
				};
				using (var process = Process.Start(start))
				{
					// Stderr is read asynchronously while stdout is read to its end. Reading both
					// synchronously, one after the other, could block if the child fills the other
					// pipe's buffer.
					var error = process.StandardError.ReadToEndAsync();
					Assert.Contains("Usage:", process.StandardOutput.ReadToEnd());
					process.WaitForExit();
					Assert.Equal("", error.Result);
					Assert.Equal(0, process.ExitCode);
				}
			}
		}

		[Fact]
		public void Arguments_choose_the_command_and_fill_the_fields()
		{
			Assert.IsType<CommandLineCommand>(StartupParser.ParseCommandLineArguments(
				new[] { "/cmdlinemode", "/InputFile:in.prof", "/File:C:out.html", "/ReportFormat:Html,Xml", "/Port:7000" }));
			// CurrentArguments is static and reflects only the last parse, so it is read straight
			// after each call.
			var arguments = StartupParser.CurrentArguments;
			Assert.Equal("in.prof", arguments.InputFile);
			Assert.Equal("C:out.html", arguments.File);
			Assert.Equal(new[] { ReportFormat.Html, ReportFormat.Xml }, arguments.ReportFormat);
			Assert.Equal(7000, arguments.SpecifiedPortOrDefaultPort);

			Assert.IsType<ShutdownCommand>(StartupParser.ParseCommandLineArguments(new[] { "/Shutdown", "/Port:7000" }));
			Assert.Equal("StandardGuiCommand", StartupParser.ParseCommandLineArguments(new string[0]).GetType().Name);
			// With no ReportFormat argument, the parse gives Xml alone, and with no Port argument
			// the port falls back to a non-zero default.
			Assert.Equal(new[] { ReportFormat.Xml }, StartupParser.CurrentArguments.ReportFormat);
			Assert.NotEqual(0, StartupParser.CurrentArguments.SpecifiedPortOrDefaultPort);
		}

		[Fact]
		public void Repeated_or_malformed_values_are_refused()
		{
			CaptureConsole(() =>
			{
				// A repeated key, a non-numeric port, an unknown format and an empty value each
				// end in ExitCommand. The usage they print is captured only to keep it off the
				// console.
				Assert.IsType<ExitCommand>(StartupParser.ParseCommandLineArguments(new[] { "/Port:1", "/Port:2" }));
				Assert.IsType<ExitCommand>(StartupParser.ParseCommandLineArguments(new[] { "/Port:many" }));
				Assert.IsType<ExitCommand>(StartupParser.ParseCommandLineArguments(new[] { "/ReportFormat:Pdf" }));
				Assert.IsType<ExitCommand>(StartupParser.ParseCommandLineArguments(new[] { "/File:" }));
			});
		}

		[Fact]
		public void Shutdown_without_a_listener_fails_with_minus_two()
		{
			// Port 0 lets the system pick a free port, and the listener is stopped again at once.
			// Nothing listens there afterwards, so ShutdownCommand cannot connect and returns -2.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var output = CaptureConsole(() => Assert.Equal(-2, new ShutdownCommand(port).Execute()));
			Assert.Contains("Could not shut down profiling!", output);
		}

		[Fact]
		public void Command_line_mode_stops_at_the_licence_check()
		{
			UserSettings.Default.AvoidTrackingFeaturesUsage = true;
			var command = StartupParser.ParseCommandLineArguments(new[] { "/CmdLineMode", "/InputFile:none.prof", "/File:none.xml" });

			// Execute stops at the licence check with -5 before writing anything, so none.xml must
			// not appear in the working directory.
			var output = CaptureConsole(() => Assert.Equal(-5, command.Execute()));
			Assert.Contains("Invalid license, cannot start profiling", output);
			Assert.False(File.Exists("none.xml"));
		}

		[Fact]
		public void Command_line_steps_behind_the_licence_check_report_the_sessions_of_a_saved_file()
		{
			// A fresh temporary folder holds the input file, the report and the bridge's temporary
			// files. The finally deletes it whatever the outcome.
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			var input = Path.Combine(folder, "saved.prof");
			var report = Path.Combine(folder, "report.xml");
			// The saved file holds one session, s1, named Checkout, with one statement and its
			// close. Those two strings are what the report must contain.
			AppenderFeed.WriteFile(input, AppenderFeed.Opened("s1", "Checkout"),
				AppenderFeed.Statement("s1", "select * from Orders where Id = 7"), AppenderFeed.Closed("s1"));
			try
			{
				// The steps of CommandLineCommand.Execute after its licence check, in its order.
				using (var bridge = new BackendBridge())
				{
					bridge.Configuration.TempFolderPath = folder;
					var model = new ApplicationModel(bridge);
					model.Initialize(new NullTrackingService());
					bridge.Initialize();
					bridge.Bus.Start();
					var fileId = bridge.StartLoadFromFile(input);
					// Loading runs in the background. WaitUntil polls the status until it is
					// Complete, and a null ExceptionMessage then shows that the load succeeded.
					AppenderFeed.WaitUntil(() => bridge.GetLoadFileStatus(fileId).Complete);
					Assert.Null(bridge.GetLoadFileStatus(fileId).ExceptionMessage);
					// The bus messages and the session presenter's pending dispatcher operations
					// are drained so that the model holds every session before the poll and the
					// export.
					bridge.Bus.WaitForAllMessages();
					foreach (var dispatcherOperation in model.SessionPresenter.PendingOperations)
						dispatcherOperation.Wait();
					new ForcePollVisitor().Visit(model);
					model.ExportModelAsXml(report);
					model.Dispose();
				}
				var xml = File.ReadAllText(report);
				Assert.Contains("Checkout", xml);
				Assert.Contains("select * from Orders where Id = 7", xml);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
