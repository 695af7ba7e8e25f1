namespace SolsaVels.Profiler.BackEnd.Infrastructure.Connections
{
	/// <summary>
	/// A connection whose provider assembly is not part of the framework; the user may point at
	/// the assembly file (AssemblyName, without ".dll").
	/// </summary>
	public interface IExternalConnectionDefinition : IConnectionDefinition
	{
		string AssemblyName { get; }
	}
}
