/*
 * Code-behind for the session URL filter panel; its constructor only loads the panel's markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
	///<summary>
	/// Interaction logic for FilterBySessionUrlView.xaml
	///</summary>
	public partial class FilterBySessionUrlView 
	{
		public FilterBySessionUrlView()
		{InitializeComponent();
		}
	}
}
