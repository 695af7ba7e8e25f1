/*
 * Code-behind for the report of queries grouped by method, which only loads its markup on
 * construction.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Reports
{
	public partial class QueriesByMethodView : UserControl
	{
		public QueriesByMethodView()
		{
			InitializeComponent();
		}
	}
}
