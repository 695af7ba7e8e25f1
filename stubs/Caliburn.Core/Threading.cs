// Stand-in for Caliburn.Core (Caliburn 1.x, which no registry serves): the completion arguments of
// Execute.OnBackgroundThread, and the Metadata namespace the client imports.
using System;

namespace Caliburn.Core.Threading
{
	public class BackgroundTaskCompletedEventArgs : EventArgs
	{
	}
}

namespace Caliburn.Core.Metadata
{
	// Nothing in this namespace is used; the type only makes the namespace exist.
	internal static class NamespaceMarker
	{
	}
}
