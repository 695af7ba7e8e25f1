// Stand-in for Caliburn.PresentationFramework (Caliburn 1.x, which no registry serves): the
// start-up extension, and the namespaces the client imports without using anything from them.
using Caliburn.Core;

namespace Caliburn.PresentationFramework
{
	public static class PresentationFrameworkConfiguration
	{
		/// <summary>The presentation layer needs nothing beyond the core start; Message.Attach works on its own.</summary>
		public static CoreConfiguration WithPresentationFramework(this CoreConfiguration configuration)
		{
			return configuration;
		}
	}
}

namespace Caliburn.PresentationFramework.Views
{
	internal static class NamespaceMarker
	{
	}
}

namespace Caliburn.PresentationFramework.ApplicationModel
{
	internal static class NamespaceMarker
	{
	}
}

namespace Caliburn.PresentationFramework.Triggers.Conventions
{
	internal static class NamespaceMarker
	{
	}
}
