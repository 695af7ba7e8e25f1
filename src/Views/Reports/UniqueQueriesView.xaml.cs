/*
 * Code-behind for the unique-queries report view that only loads its XAML content.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Reports
{
	public partial class UniqueQueriesView : UserControl
	{
		public UniqueQueriesView()
		{
			InitializeComponent();
		}
	}
}
