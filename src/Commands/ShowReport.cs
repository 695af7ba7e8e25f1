/*
 * Commands that make the report presenter the current presenter and select a report in it. The
 * base class does both steps, and each subclass only picks which report to take from the
 * ApplicationModel.
 */
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Reports;

namespace SolsaVels.Profiler.Client.Commands
{
	public abstract class ShowReportCommandBase : CommandBase
	{
		protected readonly ApplicationModel Model;

		protected abstract Report GetReport();

		protected ShowReportCommandBase(ApplicationModel model)
		{
			Model = model;
		}

		public override void Execute(object parameter)
		{
			Model.CurrentPresenter = Model.ReportPresenter;
			Model.ReportPresenter.SelectedReport = GetReport();
		}
	}

	public class ShowExpensiveQueries : ShowReportCommandBase
	{
		public ShowExpensiveQueries(ApplicationModel model)
			: base(model)
		{
		}

		protected override Report GetReport()
		{
			return Model.ExpensiveQueries;
		}
	}
}
