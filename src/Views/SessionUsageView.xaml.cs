/*
 * Code-behind for the session usage view: the context menu's Copy Url item copies the Url of the
 * bound SessionUsage to the clipboard through SafeClipboard.
 */
using System.Windows;
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class SessionUsageView : UserControl
	{
		public SessionUsageView()
		{
			InitializeComponent();
		}

		private void CopyUrl(object sender, RoutedEventArgs e)
		{
			SafeClipboard.SetText(((SessionUsage)DataContext).Url);
		}
	}
}
