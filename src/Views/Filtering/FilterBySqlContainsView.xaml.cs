/*
 * Code-behind for the SQL-contains filter panel; its constructor only loads the panel's markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
	///<summary>
	/// Interaction logic for FilterBySqlContainsView.xaml
	///</summary>
	public partial class FilterBySqlContainsView 
	{
		public FilterBySqlContainsView()
		{InitializeComponent();
		}
	}
}
