/*
 * The main window. It builds the application model as it is created, before the model's polling
 * can tick. Once loaded it shows the licence agreement until it is accepted, checks the licence
 * (closing when either fails), creates the sessions and reports views, binds to the model, starts
 * listening for profiled applications (closing when another instance listens there and took its
 * context file) and checks for updates. Closing it disposes the model.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.ServiceLocation;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Infrastructure.AutoUpdate;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.Startup;
using SolsaVels.Profiler.Client.Tracking;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class MainWindow : Window
	{
		private readonly ApplicationModel model;

		public MainWindow()
		{
			// The container's commands go into the application resources under their type names,
			// so that the markup reaches each one as {StaticResource Name}.
			var commandTypes = typeof(MainWindow).Assembly.GetTypes()
				.Where(type => typeof(ICommand).IsAssignableFrom(type) && !type.IsAbstract);
			foreach (var type in commandTypes)
				Application.Current.Resources[type.Name] = ServiceLocator.Current.GetInstance(type);

			model = ServiceLocator.Current.GetInstance<ApplicationModel>();
			model.Initialize(TrackingService.Create());
			Title = Profile.CurrentProfileDisplayName;
			InitializeComponent();
			Loaded += MainWindowLoaded;
			Closed += (sender, e) => model.Dispose();
		}

		public SessionModel SessionFromReport
		{
			set { Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => ScrollSessionIntoView(value))); }
		}

		private void MainWindowLoaded(object sender, RoutedEventArgs e)
		{
			using (var agreement = new LicenseAgreementPresenter())
			{
				if (agreement.HasAgreementBeenAccepted() == false && agreement.ShowDialog() != true)
				{
					Close();
					return;
				}
			}
			if (model.Licensing.ConfirmLicense(true) == false)
			{
				Close();
				return;
			}
			model.Start(BringToFront);
			model.CurrentPresenter = model.SessionPresenter;
			DataContext = model;
			if (ServiceLocator.Current.GetInstance<IBackendBridge>()
				.Start(StartupParser.CurrentArguments.SpecifiedPortOrDefaultPort, StartupParser.CurrentArguments.ContextFile) == Guid.Empty)
			{
				Close();
				return;
			}
			new ProfilerAutoUpdate(model).Configure().CheckForUpdates(false);
		}

		private bool BringToFront()
		{
			if (WindowState == WindowState.Minimized)
				WindowState = WindowState.Normal;
			return Activate();
		}

		public void ScrollSessionIntoView(SessionModel session)
		{
			var view = model.SessionPresenter.View as SessionPresenterView;
			if (view != null)
				view.SessionsList.ScrollIntoView(session);
		}

		/// <summary>
		/// Starts a new instance once this one has exited and released its port.
		/// </summary>
		public void Restart()
		{
			Application.Current.Exit += (sender, e) => Process.Start(Assembly.GetEntryAssembly().Location);
			Application.Current.Shutdown();
		}
	}
}
