/*
 * Code-behind for the statistic details view; it only loads the XAML with its Previous and Next
 * buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class StatisticDetailsView : UserControl
	{
		public StatisticDetailsView()
		{
			InitializeComponent();
		}
	}
}
