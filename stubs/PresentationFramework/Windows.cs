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

namespace System.Windows
{
	public class Window : FrameworkElement
	{
	}
}

namespace System.Windows.Controls
{
	public class WebBrowser : FrameworkElement
	{
	}
}

namespace System.Windows
{
	public enum ResourceDictionaryLocation
	{
		None,
		SourceAssembly,
		ExternalAssembly
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ThemeInfoAttribute : Attribute
	{
		public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
		{
		}
	}
}
