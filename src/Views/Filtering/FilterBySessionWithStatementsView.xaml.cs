/*
 * Code-behind for the filter panel on sessions with statements; its constructor only loads the
 * panel's markup through InitializeComponent.
 */
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Model.Filtering.Capabilities;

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
