/*
 * Loads the client executable reflection-only and invokes MvpConfiguration's private pairing rule
 * on every UIElement-derived type. It then checks that each presenter counted as shown gets
 * exactly one view. A resolve handler supplies the client's references, first from the .NET
 * Framework 4.8 reference-assembly package and then from the test folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SolsaVels.Profiler.Client.Infrastructure;
using Xunit;

namespace SolsaVels.Profiler.Tests
{
	/// <summary>
	/// Mono has no WPF, so the client's views are read in the reflection-only context, with the WPF
	/// reference assemblies of the build. MvpConfiguration's own rule (GetPresenterForView) then pairs
	/// them with the presenters, as MatchPresentersToViews does at start-up.
	/// </summary>
	public class ViewsTests
	{
		/// <summary>
		/// These presenters count as shown even though they derive from none of ShownBases. They
		/// are matched by simple type name.
		/// </summary>
		private static readonly string[] ShownThroughTemplates = { "SessionUsage", "FilterServiceModel", "QueryPlanStepModel" };
		/// <summary>
		/// DerivesFromOneOf also requires the base's namespace to start with the Model namespace,
		/// so a same-named base class elsewhere does not count.
		/// </summary>
		private static readonly string[] ShownBases = { "Presenter", "DialogPresenter", "Report", "AbstractFilter" };

		[Fact]
		public void Every_shown_presenter_has_exactly_one_view_by_name()
		{
			var client = LoadReflectionOnly();
			var types = client.GetTypes();
			// UIElement is taken from the PresentationCore that the client itself references, so
			// that IsAssignableFrom compares types loaded in the same reflection-only context.
			var uiElement = Resolve(client.GetReferencedAssemblies().First(name => name.Name == "PresentationCore").FullName)
				.GetType("System.Windows.UIElement");
			var presenters = types.Where(type => type.FullName.StartsWith("SolsaVels.Profiler.Client.Model") && !type.IsAbstract).ToList();
			var rule = typeof(MvpConfiguration).GetMethod("GetPresenterForView", BindingFlags.NonPublic | BindingFlags.Static);

			var viewsByPresenter = new Dictionary<string, List<string>>();
			foreach (var view in types.Where(type => uiElement.IsAssignableFrom(type)))
			{
				// The rule returns null for a type that pairs with no presenter, and such types
				// are skipped.
				var presenter = (Type)rule.Invoke(null, new object[] { view, presenters });
				if (presenter == null)
					continue;
				if (!viewsByPresenter.ContainsKey(presenter.FullName))
					viewsByPresenter[presenter.FullName] = new List<string>();
				viewsByPresenter[presenter.FullName].Add(view.FullName);
			}

			var shown = presenters.Where(type => type.Name != "MessagePresenter"
				&& (ShownThroughTemplates.Contains(type.Name) || DerivesFromOneOf(type, ShownBases))).ToList();
			Assert.NotEmpty(shown);
			// Presenter names that lack a view, or that have more than one, are listed so a
			// failure names them. The last assertion anchors the rule with one known pair.
			Assert.Empty(shown.Where(type => !viewsByPresenter.ContainsKey(type.FullName)).Select(type => type.FullName));
			Assert.Empty(viewsByPresenter.Where(pair => pair.Value.Count > 1).Select(pair => pair.Key));
			Assert.Equal("SolsaVels.Profiler.Client.Views.SessionPresenterView", viewsByPresenter["SolsaVels.Profiler.Client.Model.SessionPresenter"].Single());
		}

		private static bool DerivesFromOneOf(Type type, string[] baseNames)
		{
			// The walk starts at the direct base, so the type's own name never counts.
			for (var current = type.BaseType; current != null; current = current.BaseType)
				if (baseNames.Contains(current.Name) && current.Namespace.StartsWith("SolsaVels.Profiler.Client.Model"))
					return true;
			return false;
		}

		private static Assembly LoadReflectionOnly()
		{
			// The handler sends every reference that the reflection-only load needs through
			// Resolve.
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (sender, e) => Resolve(e.Name);
			return Assembly.ReflectionOnlyLoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolsaVels.Profiler.Client.exe"));
		}

		private static Assembly Resolve(string fullName)
		{
			// An assembly already loaded reflection-only under the same full name is reused, which
			// keeps one copy per identity.
			var loaded = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().FirstOrDefault(assembly => assembly.FullName == fullName);
			if (loaded != null)
				return loaded;
			// Only the simple name picks the file, so "PresentationCore, Version=…" looks for
			// PresentationCore.dll, and its version is not compared.
			var fileName = new AssemblyName(fullName).Name + ".dll";
			var candidates = new[] { WpfReferenceFolder(), AppDomain.CurrentDomain.BaseDirectory }
				.Select(folder => Path.Combine(folder, fileName))
				.Where(File.Exists);
			// mscorlib, and names with no file in either folder, are loaded by full name.
			// Otherwise the first existing file wins, with the reference folder searched before
			// the test folder.
			return fileName == "mscorlib.dll" || !candidates.Any()
				? Assembly.ReflectionOnlyLoad(fullName)
				: Assembly.ReflectionOnlyLoadFrom(candidates.First());
		}

		private static string WpfReferenceFolder()
		{
			var packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES")
				?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
			// NUGET_PACKAGES takes precedence over ~/.nuget/packages. First throws if no version
			// folder of the package has build/.NETFramework/v4.8.
			return Directory.GetDirectories(Path.Combine(packages, "microsoft.netframework.referenceassemblies.net48"))
				.Select(version => Path.Combine(version, "build", ".NETFramework", "v4.8"))
				.First(Directory.Exists);
		}
	}
}
