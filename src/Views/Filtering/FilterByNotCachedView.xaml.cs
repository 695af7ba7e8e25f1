/*
 * Code-behind for the not-cached filter panel; its constructor only loads the panel's markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
	///<summary>
	/// Interaction logic for FilterByNotCachedView.xaml
	///</summary>
	public partial class FilterByNotCachedView 
	{
		public FilterByNotCachedView()
		{InitializeComponent();
		}
	}
}
