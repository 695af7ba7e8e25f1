/*
 * A connection kind outside the framework: the ClassName type is looked up in the AssemblyName
 * file.
 */
namespace SolsaVels.Profiler.BackEnd.Infrastructure.Connections
{
	public class MySqlConnectionDefinition : IExternalConnectionDefinition
	{
		public string DisplayName
		{
			get { return "MySQL / MariaDB"; }
		}

		public string ClassName
		{
			get { return "MySqlConnector.MySqlConnection"; }
		}

		public string AssemblyName
		{
			get { return "MySqlConnector"; }
		}
	}
}
