/*
 * Declares an attached nullable-bool property, CancelButtonVisibility, that can be set on any
 * DependencyObject, not only on a CancelButton. It defaults to null and is read and written
 * through the static Get and Set pair.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Controls
{
	public class CancelButton : Button
	{
		public static readonly DependencyProperty CancelButtonVisibilityProperty =
			DependencyProperty.RegisterAttached("CancelButtonVisibility", typeof(bool?), typeof(CancelButton), new UIPropertyMetadata(null));

		public static bool? GetCancelButtonVisibility(DependencyObject obj)
		{
			return (bool?) obj.GetValue(CancelButtonVisibilityProperty);
		}

		public static void SetCancelButtonVisibility(DependencyObject obj, bool? value)
		{
			obj.SetValue(CancelButtonVisibilityProperty, value);
		}
	}
}
