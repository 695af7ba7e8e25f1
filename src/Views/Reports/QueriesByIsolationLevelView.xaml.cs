/*
 * Code-behind for the report of queries grouped by isolation level, which only loads its markup on
 * construction.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Reports
{
	public partial class QueriesByIsolationLevelView : UserControl
	{
		public QueriesByIsolationLevelView()
		{
			InitializeComponent();
		}
	}
}
