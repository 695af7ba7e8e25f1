/*
 * Implements only IConnectionDefinition, not the external interface, so no provider assembly file
 * is asked for here.
 */
namespace SolsaVels.Profiler.BackEnd.Infrastructure.Connections
{
	public class SqlServerConnectionDefinition : IConnectionDefinition
	{
		public string DisplayName
		{
			get { return "SQL Server"; }
		}

		public string ClassName
		{
			get { return "System.Data.SqlClient.SqlConnection, System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"; }
		}
	}
}
