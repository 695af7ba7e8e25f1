/*
 * The report tabs: one tab per report of the report presenter, the selected one bound to its
 * SelectedReport.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class ReportPresenterView : UserControl
	{
		public ReportPresenterView()
		{
			InitializeComponent();
		}
	}
}
