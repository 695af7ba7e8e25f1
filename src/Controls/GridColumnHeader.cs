/*
 * Button used as a grid column header. It carries two nullable sort flags, IsSortedAscending and
 * IsSortedDescending, as dependency properties, so styles and bindings can show the column's sort
 * direction.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Controls
{
	public class GridColumnHeader : Button
	{
		/// <summary>
		/// Both flags default to null rather than false, and they are independent; nothing here
		/// ties one to the other.
		/// </summary>
		public static readonly DependencyProperty IsSortedAscendingProperty =
			DependencyProperty.Register("IsSortedAscending", typeof(bool?), typeof(GridColumnHeader), new UIPropertyMetadata(null));

		public static readonly DependencyProperty IsSortedDescendingProperty =
			DependencyProperty.Register("IsSortedDescending", typeof (bool?), typeof (GridColumnHeader), new UIPropertyMetadata(null));

		public bool? IsSortedAscending
		{
			get { return (bool?)GetValue(IsSortedAscendingProperty); }
			set { SetValue(IsSortedAscendingProperty, value); }
		}

		public bool? IsSortedDescending
		{
			get { return (bool?) GetValue(IsSortedDescendingProperty); }
			set { SetValue(IsSortedDescendingProperty, value); }
		}
	}
}
