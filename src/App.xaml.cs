/*
 * Starts the profiler client. The constructor fixes the working directory and hooks the
 * unhandled-exception handler. It then configures log4net from the application config and builds
 * the backend bridge from saved user settings. Finally it starts Caliburn with a container that
 * serves the bridge, the core models and every concrete ICommand in the assembly as singletons.
 * OnStartup sets component license keys before base startup, and OnExit and Dispose release the
 * bridge. Unhandled exceptions are logged, and the user may send them to support; a sent report
 * opens its page and ends the process.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Caliburn.Core;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.Views;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Commands;
using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Filtering;
using SolsaVels.Profiler.Client.Model.RemoteConnections;
using SolsaVels.Profiler.Client.Services;
using Xceed.Wpf.DataGrid;
using log4net;

namespace SolsaVels.Profiler.Client
{
	public partial class App
	{
		/// <summary>
		/// One static logger, shared by the instance code and the static exception handlers.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(App));
		/// <summary>
		/// Exactly one bridge exists per App; the container hands out this same instance.
		/// </summary>
		private readonly BackendBridge backendBridge;

		public App()
		{
			// set the current directory to the correct folder (quick start might change it on us)
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			// Subscribed first, so that startup failures which go unhandled later also reach the
			// handler.
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

			log4net.Config.XmlConfigurator.Configure();
			
			// Must exist before ConfigureContainer runs, because that method validates this
			// configuration and registers this instance.
			backendBridge = new BackendBridge
			{
				Configuration = UserSettings.Default.Configuration
			};

			CaliburnFramework
				.ConfigureCore(ConfigureContainer())
				.WithPresentationFramework()
				.Start();
		}
		
		/// <summary>
		/// Tags used to discriminate between the different constructors below
		/// </summary>
		public enum Tag { ForTesting }

		/// <summary>
		/// Constructor used only for testing
		/// </summary>
		public App(Tag ignored)
		{
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

			log4net.Config.XmlConfigurator.Configure();
			
			backendBridge = new BackendBridge
			{
				Configuration = UserSettings.Default.Configuration
			};
			backendBridge.Dispose(); 

			CaliburnFramework
				.ConfigureCore(ConfigureContainer())
				.WithPresentationFramework()
				.Start();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			// Done before base.OnStartup, so that the inferred views and the license keys are in
			// place while startup proceeds.
			MvpConfiguration.InferViewsFromPresenters(Resources);

			Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";
			AqiStar.TextBox.LicenseKey = "YOUR-AQISTAR-LICENSE-KEY";

			base.OnStartup(e);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			backendBridge.Dispose();
			base.OnExit(e);
		}
		
		private SimpleContainer ConfigureContainer()
		{
			var container = new SimpleContainer();
			backendBridge.Configuration.EnsureIsValid();
			// The factory returns the one existing bridge on every resolve.
			container.AddHandler(typeof(IBackendBridge), () => backendBridge);


			container.RegisterSingleton<ApplicationModel, ApplicationModel>();
		    container.RegisterSingleton<IFilterServiceModel, FilterServiceModel>();
			container.RegisterSingleton<RemoteConnectionRepository, RemoteConnectionRepository>();

			// Interfaces count as abstract, so only concrete command classes from this assembly
			// are registered, each keyed by its own type.
			var commandTypes = Assembly.GetExecutingAssembly().GetTypes()
				.Where(type => typeof (ICommand).IsAssignableFrom(type) && !type.IsAbstract);

			foreach (var type in commandTypes)
			{
				container.RegisterSingleton(type, type);
			}

			// These commands are also registered under string keys, so they can be resolved by
			// name.
			container.RegisterSingleton("RemoveSession", typeof(RemoveSession));
			container.RegisterSingleton("SeparateSession", typeof(SeparateSession));
			container.RegisterSingleton("DiffSessions", typeof(DiffSessions));
			container.RegisterSingleton("RenameSession", typeof(RenameSession));
			container.RegisterSingleton("SelectSessionStatements", typeof(SelectSessionStatements));
			container.RegisterSingleton("SelectSessions", typeof(SelectSessions));
			container.RegisterSingleton("GoToSession", typeof(GoToSession));
			container.RegisterSingleton("SessionStarring", typeof(SessionStarring));
			container.RegisterSingleton("SessionStarColor", typeof(SessionStarColor));

			return container;
		}

		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			UnhandledException((Exception) e.ExceptionObject);
		}

		private static void UnhandledException(Exception exceptionObject)
		{
			try
			{
				// A match on the process-name check exits with code 1 straight away, with no fatal
				// log and no offer to report.
				if (HandleUltraMonError(exceptionObject))
					Environment.Exit(1);

				Log.Fatal("Unhandled exception ruthlessly killed application", exceptionObject);

				string message = "Unhandled exception occurred: " + Environment.NewLine + exceptionObject.Message + Environment.NewLine + "Report error to support?";

				// Choosing No returns without reporting or calling Exit.
				if (MessageBox.Show(message, Profile.CurrentProfileDisplayName + ": Unhandled exception", MessageBoxButton.YesNo) == MessageBoxResult.No)
					return;

				var errorReporter = new ErrorReporter();
				// The returned id is shown to the user and used to build the error-report URL.
				var id = errorReporter.ReportError(UserSettings.Default.UserId, exceptionObject);
				MessageBox.Show("Successfully reported unhandled exception: " + id);
				try
				{
					// A failure to open the report page is ignored, so the exit below still runs.
					Process.Start(Profile.Current.GenerateErrorReportUrl(id));
				}
				catch (Exception)
				{
				}
				Environment.Exit(1);
			}
			catch (Exception ex)
			{
				// Any failure while asking, reporting or exiting ends here, showing the full
				// original exception and the reason; this path does not call Exit.
				MessageBox.Show("Failed to report unhandled exception: " + Environment.NewLine + exceptionObject + Environment.NewLine + "Could not report the exception because: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns true only when a running process name starts with the given prefix and the
		/// exception, or its direct inner exception, is an OverflowException. It then logs an error
		/// and shows the help topic, and otherwise does nothing.
		/// </summary>
		private static bool HandleUltraMonError(Exception exception)
		{
			var ultraMonProcesses = from process in Process.GetProcesses()
									where process.ProcessName.StartsWith("UltraMon")
									select process;
			bool usingUltraMon = ultraMonProcesses.Any();
			bool isOverflowException = exception is OverflowException || exception.InnerException is OverflowException;
			if (usingUltraMon && isOverflowException)
			{
				Log.Error("UltraMon handled exception", exception);
				var msg = "An error occurred in " + Profile.CurrentProfileDisplayName + 
					" which is known to be caused by using UltraMon on your computer." + Environment.NewLine +
					"Please follow the instructions in the following URL in order to solve this issue: " + Profile.Current.GetFaqTopic("UltraMon");
				MessageBox.Show(msg);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Releases the bridge, as OnExit does, so both may run on the same instance.
		/// </summary>
		public void Dispose()
		{
			backendBridge.Dispose();
		}
	}
}
