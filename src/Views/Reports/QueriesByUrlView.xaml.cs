/*
 * Code-behind for the report of queries grouped by URL, which only loads its markup on
 * construction.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Reports
{
	public partial class QueriesByUrlView : UserControl
	{
		public QueriesByUrlView()
		{
			InitializeComponent();
		}
	}
}
