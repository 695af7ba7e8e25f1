namespace SolsaVels.Profiler.BackEnd.Infrastructure.Connections
{
	/// <summary>
	/// A kind of database connection the user can choose. ClassName is the ADO.NET connection
	/// type, assembly-qualified so that Type.GetType finds it.
	/// </summary>
	public interface IConnectionDefinition
	{
		string DisplayName { get; }
		string ClassName { get; }
	}
}
