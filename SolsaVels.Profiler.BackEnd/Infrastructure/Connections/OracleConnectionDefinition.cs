/*
 * An external connection kind; ClassName carries the namespace but no assembly, so it is resolved
 * through the AssemblyName file.
 */
namespace SolsaVels.Profiler.BackEnd.Infrastructure.Connections
{
	public class OracleConnectionDefinition : IExternalConnectionDefinition
	{
		public string DisplayName
		{
			get { return "Oracle"; }
		}

		public string ClassName
		{
			get { return "Oracle.ManagedDataAccess.Client.OracleConnection"; }
		}

		public string AssemblyName
		{
			get { return "Oracle.ManagedDataAccess"; }
		}
	}
}
