/*
 * Code-behind for the duration filter panel; its constructor only loads the panel's markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
	///<summary>
	/// Interaction logic for FilterByDurationView.xaml
	///</summary>
	public partial class FilterByDurationView 
	{
		public FilterByDurationView()
		{InitializeComponent();
		}
	}
}
