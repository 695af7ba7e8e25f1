namespace SolsaVels.Profiler.BackEnd.Infrastructure.Connections
{
	/// <summary>
	/// A kind of database connection the user can choose. ClassName is the ADO.NET connection
	/// type: assembly-qualified for a framework type, which Type.GetType finds; the full type name
	/// for an external one, which is looked up in the assembly file the user points at.
	/// </summary>
	public interface IConnectionDefinition
	{
		string DisplayName { get; }
		string ClassName { get; }
	}
}
