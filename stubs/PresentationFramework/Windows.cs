// Stand-in for WPF's PresentationFramework under Mono: only the types that the client's models name
// on the paths the tests take, without rendering.
namespace System.Windows
{
	/// <summary>
	/// Element, window and control types here do no layout, rendering, templating or event routing;
	/// most are empty classes. FrameworkElement.MeasureOverride returns the constraint it is given,
	/// while WPF's base returns an empty size.
	/// </summary>
	public class FrameworkElement : UIElement
	{
		public object DataContext { get; set; }

		public virtual void OnApplyTemplate()
		{
		}

		protected virtual Size MeasureOverride(Size constraint)
		{
			return constraint;
		}

		protected virtual Size ArrangeOverride(Size finalSize)
		{
			return finalSize;
		}
	}
}

namespace System.Windows
{
	public class Application
	{
		/// <summary>No application runs under the tests.</summary>
		public static Application Current { get { return null; } }

		public ResourceDictionary Resources { get; set; }

		protected virtual void OnStartup(StartupEventArgs e)
		{
		}

		protected virtual void OnExit(ExitEventArgs e)
		{
		}
	}

	public class ResourceDictionary : Collections.Hashtable
	{
	}
}

namespace System.Windows
{
	public class Window : FrameworkElement
	{
		public virtual string Title { get; set; }

		/// <summary>No window shows under the tests.</summary>
		public bool? ShowDialog()
		{
			throw new NotSupportedException("WPF windows do not show under Mono.");
		}

		protected virtual void OnClosing(ComponentModel.CancelEventArgs e)
		{
		}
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

namespace System.Windows
{
	public class StartupEventArgs : EventArgs
	{
	}

	public class ExitEventArgs : EventArgs
	{
	}
}

namespace System.Windows.Controls
{
	public class Control : FrameworkElement
	{
	}

	public class ContentControl : Control
	{
	}

	public class UserControl : ContentControl
	{
	}

	public class Button : ContentControl
	{
	}

	public class ComboBox : Control
	{
	}

	public class TextBox : Control
	{
	}

	public class ContextMenu : Control
	{
		protected virtual void OnOpened(RoutedEventArgs e)
		{
		}
	}

	public class Canvas : FrameworkElement
	{
	}
}

namespace System.Windows.Documents
{
	public abstract class Adorner : FrameworkElement
	{
	}
}

namespace System.Windows.Data
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
	}

	public interface IMultiValueConverter
	{
		object Convert(object[] values, Type targetType, object parameter, Globalization.CultureInfo culture);
		object[] ConvertBack(object value, Type[] targetTypes, object parameter, Globalization.CultureInfo culture);
	}
}

namespace System.Windows.Markup
{
	public interface IStyleConnector
	{
		void Connect(int connectionId, object target);
	}
}

namespace System.Windows.Controls.Primitives
{
	public class Selector : Control
	{
	}
}

namespace System.Windows.Controls
{
	public class TabControl : Primitives.Selector
	{
	}
}

namespace System.Windows
{
	public delegate void ExitEventHandler(object sender, ExitEventArgs e);
}

namespace System.Windows.Controls
{
	public class Panel : FrameworkElement
	{
	}

	public class Grid : Panel
	{
	}

	public class StackPanel : Panel
	{
	}

	public class Border : FrameworkElement
	{
	}

	public class TextBlock : FrameworkElement
	{
	}

	public class ItemsControl : Control
	{
	}

	public class ListBox : Primitives.Selector
	{
	}

	public class ListView : ListBox
	{
	}

	public class ScrollViewer : ContentControl
	{
	}

	public class FlowDocumentScrollViewer : Control
	{
	}

	public class Slider : Control
	{
	}

	public class GridSplitter : Control
	{
	}

	public class RowDefinition
	{
	}
}

namespace System.Windows.Media.Animation
{
	public class Storyboard
	{
	}
}

namespace System.Windows.Shapes
{
	public class Rectangle : FrameworkElement
	{
	}
}

namespace System.Windows
{
	public class DataTemplate
	{
	}

	public class SizeChangedEventArgs : RoutedEventArgs
	{
	}

	public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
	{
	}
}

namespace System.Windows.Controls
{
	public class ScrollChangedEventArgs : RoutedEventArgs
	{
	}

	public class SelectionChangedEventArgs : RoutedEventArgs
	{
	}
}

namespace System.Windows.Data
{
	public class DataTransferEventArgs : RoutedEventArgs
	{
	}
}

namespace System.Windows.Navigation
{
	public class NavigationEventArgs : EventArgs
	{
	}
}
