/*
 * Code-behind for the expensive queries report, which only loads its markup on construction.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Reports
{
	/// <summary>
	/// Interaction logic for ExpensiveQueriesView.xaml
	/// </summary>
	public partial class ExpensiveQueriesView : UserControl
	{
		public ExpensiveQueriesView()
		{InitializeComponent();
		}
	}
}
