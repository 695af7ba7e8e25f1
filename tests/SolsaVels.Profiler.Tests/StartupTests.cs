using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SolsaVels.Profiler.Client.Startup;
using Xunit;

namespace SolsaVels.Profiler.Tests
{
	public class StartupTests
	{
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
			IStartupCommand command = null;
			var output = CaptureConsole(() => command = StartupParser.ParseCommandLineArguments(new[] { "/NoSuchThing" }));

			Assert.IsType<ExitCommand>(command);
			Assert.Contains("'/NoSuchThing'", output);
			Assert.Contains("/CmdLineMode", output);
			Assert.Contains("/ReportFormat:<Xml|Html>", output);
			Assert.Equal(0, command.Execute());
		}

		[Fact]
		public void Arguments_choose_the_command_and_fill_the_fields()
		{
			Assert.IsType<CommandLineCommand>(StartupParser.ParseCommandLineArguments(
				new[] { "/cmdlinemode", "/InputFile:in.prof", "/File:C:out.html", "/ReportFormat:Html,Xml", "/Port:7000" }));
			var arguments = StartupParser.CurrentArguments;
			Assert.Equal("in.prof", arguments.InputFile);
			Assert.Equal("C:out.html", arguments.File);
			Assert.Equal(new[] { ReportFormat.Html, ReportFormat.Xml }, arguments.ReportFormat);
			Assert.Equal(7000, arguments.SpecifiedPortOrDefaultPort);

			Assert.IsType<ShutdownCommand>(StartupParser.ParseCommandLineArguments(new[] { "/Shutdown", "/Port:7000" }));
			Assert.Equal("StandardGuiCommand", StartupParser.ParseCommandLineArguments(new string[0]).GetType().Name);
			Assert.Equal(new[] { ReportFormat.Xml }, StartupParser.CurrentArguments.ReportFormat);
			Assert.NotEqual(0, StartupParser.CurrentArguments.SpecifiedPortOrDefaultPort);
		}

		[Fact]
		public void Repeated_or_malformed_values_are_refused()
		{
			CaptureConsole(() =>
			{
				Assert.IsType<ExitCommand>(StartupParser.ParseCommandLineArguments(new[] { "/Port:1", "/Port:2" }));
				Assert.IsType<ExitCommand>(StartupParser.ParseCommandLineArguments(new[] { "/Port:many" }));
				Assert.IsType<ExitCommand>(StartupParser.ParseCommandLineArguments(new[] { "/ReportFormat:Pdf" }));
				Assert.IsType<ExitCommand>(StartupParser.ParseCommandLineArguments(new[] { "/File:" }));
			});
		}

		[Fact]
		public void Shutdown_without_a_listener_fails_with_minus_two()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var output = CaptureConsole(() => Assert.Equal(-2, new ShutdownCommand(port).Execute()));
			Assert.Contains("Could not shut down profiling!", output);
		}
	}
}
