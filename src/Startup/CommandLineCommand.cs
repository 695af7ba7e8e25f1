/*
 * Runs profiling without the main window. It either reads a saved input file or listens on a port
 * until told to shut down. It then drains pending work and writes the collected model as one or
 * more report files. Execute drives the whole flow inside a using block for the bridge.
 * HandleShutdownAndOutputReport, raised by the bridge, releases the wait in listening mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Infrastructure.Logging;
using SolsaVels.Profiler.BackEnd.InformationRequests;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Visitors;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Startup
{
	public class CommandLineCommand : IStartupCommand
	{
		private readonly int port;
		private readonly string file;
		private readonly string inputFile;
		private readonly IEnumerable<ReportFormat> formats;
		private ApplicationModel model;
		private BackendBridge bridge;
		private ManualResetEvent waitUntilToldToShutDown;
		private Guid stopListeningId;

		public CommandLineCommand(int port, string file, string inputFile, IEnumerable<ReportFormat> formats)
		{
			// The report path is required. A null or empty inputFile selects listening mode
			// instead of file reading.
			if (file == null) throw new ArgumentNullException("file");
			this.port = port;
			this.file = file;
			this.inputFile = inputFile;
			this.formats = formats;
		}

		public int Execute()
		{
			using (bridge = new BackendBridge())
			{
				model = new ApplicationModel(bridge);
				model.Initialize(TrackingService.Create());

				if (!model.Licensing.ConfirmLicense(false))
				{
					StartupParser.WriteLineToConsole("Invalid license, cannot start profiling");
					StartupParser.FreeConsoleIfNeeded();
					// Exit code -5 marks an invalid license; a completed run returns 0.
					return -5; // invalid license
				}
			
				waitUntilToldToShutDown = new ManualResetEvent(false);

				if(string.IsNullOrEmpty(inputFile) == false)
				{
					StartupParser.WriteLineToConsole("Started to read: " + inputFile);
					bridge.Initialize();
					bridge.Bus.Start();
					var fileId = bridge.StartLoadFromFile(inputFile);
					LoadFileStatus status;
					// Polls every 150 ms, and "\r" rewrites the same console line. The loop ends
					// only on completion. An error message is printed, but the report is still
					// written.
					while (true)
					{
						status = bridge.GetLoadFileStatus(fileId);
						if (status.Complete)
						{
							if (status.ExceptionMessage != null)
								StartupParser.WriteLineToConsole(status.ExceptionMessage);
							break;
						}
						StartupParser.WriteToConsole(string.Format("\rProgress: {0}/{1}",
						                                           status.NumberOfLoadedMessages,
						                                           status.NumberOfWaitingMessages));
						Thread.Sleep(150);
					}
				}
				else
				{
					stopListeningId = bridge.Start(port, StartupParser.CurrentArguments.ContextFile);
					bridge.ShutdownAndOutputReport += HandleShutdownAndOutputReport;
					StartupParser.WriteLineToConsole("Started to listen to profiling events");
					StartupParser.FreeConsoleIfNeeded();
					// Blocks until HandleShutdownAndOutputReport sets the event. The console is
					// freed before blocking.
					waitUntilToldToShutDown.WaitOne();
				}

				// Waiting for bus messages and pending UI operations, then force-polling, lets the
				// report include everything received before shutdown.
				bridge.Bus.WaitForAllMessages();
				foreach (var dispatcherOperation in model.SessionPresenter.PendingOperations)
				{
					dispatcherOperation.Wait();
				}
				new ForcePollVisitor().Visit(model);
				// Each export goes to a temporary file, which is then moved over the target after
				// any existing file is deleted. With a report path of "out.report" and both Html
				// and Xml, the results are out.html and out.xml.
				var temporaryFile = this.file + ".~tmp";
				var oneFormat = formats.Count() == 1;
				foreach (var format in formats)
				{
					switch (format)
					{
						case ReportFormat.Html:
							model.ExportModelAsHtml(temporaryFile);
							break;
						case ReportFormat.Xml:
							model.ExportModelAsXml(temporaryFile);
							break;
						default:
							throw new ArgumentOutOfRangeException(format.ToString());
					}
					// With more than one format, each report keeps its own file, named with its format's extension.
					var reportFile = oneFormat ? this.file : Path.ChangeExtension(this.file, format.ToString().ToLowerInvariant());
					File.Delete(reportFile);
					File.Move(temporaryFile, reportFile);
				}
				model.Dispose();
			}
			return 0;
		}

		/// <summary>
		/// Shows the command-line-mode message and returns false.
		/// </summary>
		private static bool BridgeOnBringApplicationToFront()
		{
			System.Windows.MessageBox.Show("Stopped another instance of the profiler from running because" + Environment.NewLine +
			                               "the profiler is currently running in command line mode." + Environment.NewLine +
			                               "Execute the profiler with the shutdown flag to stop the command line mode and" + Environment.NewLine +
			                               "the report", "Profiler is running in command line mode.",
			                               System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			return false;
		}

		private void HandleShutdownAndOutputReport()
		{
			// Releases the listening registration returned by Start before waking Execute to write
			// the report.
			bridge.DisposeOf(stopListeningId);
			waitUntilToldToShutDown.Set();
		}
	}
}
