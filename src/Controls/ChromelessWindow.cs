/*
 * Window base that gives subclasses one call to switch between maximized and normal state.
 */
using System.Windows;

namespace SolsaVels.Profiler.Client.Controls
{
	public class ChromelessWindow : Window
	{
		protected void ToggleWindowState()
		{
			WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
		}
	}
}
