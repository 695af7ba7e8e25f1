/*
 * Enumerates three supported features, numbered from zero in declared order: Sql, Entities,
 * ClassSize.
 */
namespace SolsaVels.Profiler.BackEnd.Profiles
{
	public enum SupportedFeatures
	{
		Sql,
		Entities,
		ClassSize
	}
}
