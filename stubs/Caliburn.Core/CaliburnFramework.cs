// Stand-in for Caliburn.Core (Caliburn 1.x, which no registry serves): framework start-up, which
// publishes the container as the service locator and hands the UI dispatcher to Execute.
using System.Windows.Threading;
using Caliburn.Core.Invocation;
using Microsoft.Practices.ServiceLocation;

namespace Caliburn.Core
{
	public static class CaliburnFramework
	{
		public static CoreConfiguration ConfigureCore(IServiceLocator container)
		{
			return new CoreConfiguration(container);
		}
	}

	public class CoreConfiguration
	{
		private readonly IServiceLocator container;

		public CoreConfiguration(IServiceLocator container)
		{
			this.container = container;
		}

		/// <summary>Called on the UI thread: its dispatcher becomes the one Execute uses.</summary>
		public void Start()
		{
			ServiceLocator.SetLocatorProvider(() => container);
			Execute.Invoker = new DispatcherInvoker(Dispatcher.CurrentDispatcher);
		}
	}
}
