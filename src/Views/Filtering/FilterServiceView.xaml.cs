/*
 * Code-behind for the filter service view, which only loads its markup on construction.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
	/// <summary>
	/// Interaction logic for FilterServiceView.xaml
	/// </summary>
	public partial class FilterServiceView 
	{
		public FilterServiceView()
		{InitializeComponent();
		}
	}
}
