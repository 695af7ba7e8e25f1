/*
 * Declares an attached Brush property, Color, owned by StarButton but settable on any
 * DependencyObject. It defaults to null and is accessed through GetColor and SetColor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolsaVels.Profiler.Client.Controls
{
	public class StarButton : Button
	{
		public static readonly DependencyProperty ColorProperty =
			DependencyProperty.RegisterAttached("Color", typeof(Brush), typeof(StarButton), new UIPropertyMetadata(null));

		public static Brush GetColor(DependencyObject obj)
		{
			return (Brush) obj.GetValue(ColorProperty);
		}

		public static void SetColor(DependencyObject obj, Brush value)
		{
			obj.SetValue(ColorProperty, value);
		}
	}
}
