// Stand-in for WPF's PresentationCore under Mono: only the colour and brush types that the client's
// models name on the paths the tests take, without rendering.
namespace System.Windows.Media
{
	/// <summary>
	/// Colours and brushes here only hold values and draw nothing; the other types are empty
	/// shells.
	/// </summary>
	public struct Color
	{
		public byte A, R, G, B;

		public static Color FromRgb(byte r, byte g, byte b)
		{
			return new Color { A = 255, R = r, G = g, B = b };
		}

		public static bool operator ==(Color left, Color right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Color left, Color right)
		{
			return !left.Equals(right);
		}

		public bool Equals(Color color)
		{
			return color.A == A && color.R == R && color.G == G && color.B == B;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && Equals((Color)obj);
		}

		public override int GetHashCode()
		{
			return (A << 24) | (R << 16) | (G << 8) | B;
		}
	}

	public static class Colors
	{
		public static Color Yellow { get { return Color.FromRgb(255, 255, 0); } }
		public static Color Orange { get { return Color.FromRgb(255, 165, 0); } }
		public static Color Red { get { return Color.FromRgb(255, 0, 0); } }
		public static Color Green { get { return Color.FromRgb(0, 128, 0); } }
		public static Color Blue { get { return Color.FromRgb(0, 0, 255); } }
		public static Color Gray { get { return Color.FromRgb(128, 128, 128); } }
	}

	public abstract class Brush
	{
	}

	public sealed class SolidColorBrush : Brush
	{
		public SolidColorBrush()
		{
		}

		public SolidColorBrush(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
	}

	public static class Brushes
	{
		/// <summary>
		/// Unlike WPF, whose Brushes properties return one frozen, shared brush each, every read
		/// here returns a new brush that can be changed. Transparent's colour is all zero bytes
		/// here, not WPF's transparent white.
		/// </summary>
		public static SolidColorBrush Transparent { get { return new SolidColorBrush(); } }
		public static SolidColorBrush Black { get { return new SolidColorBrush(Color.FromRgb(0, 0, 0)); } }
		public static SolidColorBrush Red { get { return new SolidColorBrush(Colors.Red); } }
		public static SolidColorBrush Blue { get { return new SolidColorBrush(Colors.Blue); } }
	}
}

namespace System.Windows
{
	public class UIElement
	{
		protected virtual void OnRender(Media.DrawingContext drawingContext)
		{
		}
	}

	public class RoutedEventArgs : EventArgs
	{
	}

	public struct Duration
	{
		public Duration(TimeSpan timeSpan)
		{
			TimeSpan = timeSpan;
		}

		public TimeSpan TimeSpan { get; private set; }
	}
}

namespace System.Windows.Input
{
	public class KeyEventArgs : EventArgs
	{
	}

	public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Media
{
	public class Pen
	{
	}

	public abstract class DrawingContext
	{
	}

	public class ScaleTransform
	{
	}
}

namespace System.Windows.Input
{
	public class MouseEventArgs : RoutedEventArgs
	{
	}

	public class MouseButtonEventArgs : MouseEventArgs
	{
	}

	public class MouseWheelEventArgs : MouseEventArgs
	{
	}
}

namespace System.Windows
{
	public class TextDecorationCollection
	{
	}
}
