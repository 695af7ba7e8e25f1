// Stand-in for WPF's PresentationFramework under Mono: only the types that the client's models name
// on the paths the tests take, without rendering.
namespace System.Windows
{
	public class FrameworkElement
	{
		public object DataContext { get; set; }
	}
}

namespace System.Windows
{
	public class Application
	{
		/// <summary>No application runs under the tests.</summary>
		public static Application Current { get { return null; } }

		public ResourceDictionary Resources { get; set; }
	}

	public class ResourceDictionary : Collections.Hashtable
	{
	}
}
