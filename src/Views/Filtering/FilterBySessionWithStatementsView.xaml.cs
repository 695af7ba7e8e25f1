/*
 * Code-behind for the filter panel on sessions with statements; its constructor only loads the
 * panel's markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
	///<summary>
	/// Interaction logic for FilterBySessionWithStatementsView.xaml
	///</summary>
	public partial class FilterBySessionWithStatementsView 
	{
		public FilterBySessionWithStatementsView()
		{InitializeComponent();
		}
	}
}
