/*
 * An external kind whose ClassName is a namespace-qualified type name that is resolved inside the
 * AssemblyName file.
 */
namespace SolsaVels.Profiler.BackEnd.Infrastructure.Connections
{
	public class NpgsqlConnectionDefinition : IExternalConnectionDefinition
	{
		public string DisplayName
		{
			get { return "PostgreSQL"; }
		}

		public string ClassName
		{
			get { return "Npgsql.NpgsqlConnection"; }
		}

		public string AssemblyName
		{
			get { return "Npgsql"; }
		}
	}
}
