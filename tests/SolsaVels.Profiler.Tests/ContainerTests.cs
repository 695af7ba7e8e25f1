/*
 * Checks, in an application domain of its own, that the App's container registrations give one
 * shared instance of ApplicationModel and of every concrete ICommand in the client assembly, and
 * that each listed key resolves to an object whose type name equals the key.
 * ResolveFromAppRegistrations runs inside that domain through ResolveEverything and reads
 * ServiceLocator.Current right after constructing App.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using SolsaVels.Profiler.Client;
using SolsaVels.Profiler.Client.Model;
using Xunit;

namespace SolsaVels.Profiler.Tests
{
	public class ContainerTests
	{
		[Fact]
		public void App_registrations_resolve_the_model_and_every_command()
		{
			// App starts the framework on this thread's dispatcher: a domain of its own keeps that from the other tests.
			var domain = AppDomain.CreateDomain("App", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.DoCallBack(ResolveEverything);
			}
			finally
			{
				// Unloading in finally removes the domain even when the resolution inside it
				// fails.
				AppDomain.Unload(domain);
			}
		}

		private static void ResolveEverything()
		{
			try
			{
				ResolveFromAppRegistrations();
			}
			catch (Exception e)
			{
				// The assertion's own exception can't cross domains.
				throw new InvalidOperationException(e.ToString());
			}
		}

		private static void ResolveFromAppRegistrations()
		{
			new App(App.Tag.ForTesting);
			var locator = ServiceLocator.Current;

			// Two lookups returning the same object show the registration is a single shared
			// instance.
			Assert.Same(locator.GetInstance<ApplicationModel>(), locator.GetInstance<ApplicationModel>());
			var commands = typeof(App).Assembly.GetTypes()
				.Where(type => typeof(ICommand).IsAssignableFrom(type) && !type.IsAbstract).ToList();
			// Without this check an empty command list would let the loop below pass with nothing
			// tested.
			Assert.Contains(commands, type => type.Name == "LoadFile");
			foreach (var type in commands)
				Assert.Same(locator.GetInstance(type), locator.GetInstance(type));
			foreach (var key in new[] { "RemoveSession", "SeparateSession", "DiffSessions", "RenameSession", "SelectSessionStatements", "SelectSessions", "GoToSession", "SessionStarring", "SessionStarColor" })
				Assert.Equal(key, locator.GetInstance<object>(key).GetType().Name);
		}
	}
}
