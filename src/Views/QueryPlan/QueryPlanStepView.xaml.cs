/*
 * View for one step of a query plan, exposing its DataContext as the step model.
 */
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Model.QueryPlan;

namespace SolsaVels.Profiler.Client.Views.QueryPlan
{
	///<summary>
	/// Interaction logic for QueryPlanStepView.xaml
	///</summary>
	public partial class QueryPlanStepView : UserControl
	{
		public QueryPlanStepView()
		{InitializeComponent();
		}

		/// <summary>
		/// A cast, so a DataContext of another type throws InvalidCastException and no DataContext
		/// yields null.
		/// </summary>
		public QueryPlanStepModel Model
		{
		    get { return (QueryPlanStepModel) DataContext; }
		}
	}
}
