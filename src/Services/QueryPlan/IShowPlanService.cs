/*
 * Returns the estimated plan of the statement given to the implementation's
 * (string statement, IDbConnection connection) constructor, as a tree under a blank root step.
 */
namespace SolsaVels.Profiler.Client.Services.QueryPlan
{
	public interface IShowPlanService
	{
		QueryPlanStep GetPlan();
	}
}
