/*
 * Gets SQL Server's estimated plan as showplan XML and hands its first Statements element to
 * ElementOperationService, which builds the step tree. GetPlanAsXml turns SET SHOWPLAN_XML ON
 * within a transaction, so the statement sent next returns its plan instead of running. It then
 * joins the first column of every returned row before parsing. LoadPlanFrom builds the same tree
 * from a document that is already loaded.
 */
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer;

namespace SolsaVels.Profiler.Client.Services.QueryPlan
{
	public class SqlServerShowPlanService : IShowPlanService
	{
		private readonly string statement;
		private readonly IDbConnection connection;
		private readonly XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/sqlserver/2004/07/showplan");

		public SqlServerShowPlanService(string statement, IDbConnection connection)
		{
			this.statement = statement;
			this.connection = connection;
		}

		public QueryPlanStep GetPlan()
		{
			XDocument doc = GetPlanAsXml();
			// First throws if the document has no Statements element in the showplan namespace.
			var statementsElement = doc.Descendants(ns + "Statements").First();
			var operationService = new ElementOperationService();
			return operationService.Generate(statementsElement);
		}

		private XDocument GetPlanAsXml()
		{
			using (var command = connection.CreateCommand())
			{
				using (var transaction = connection.BeginTransaction())
				{
					command.Transaction = transaction;
					command.CommandText = "SET SHOWPLAN_XML ON";
					command.ExecuteNonQuery();
					command.CommandText = statement;
					var sb = new StringBuilder();
					using (var xmlReader = command.ExecuteReader())
					{
						while (xmlReader.Read())
						{
							// Appending every row keeps the document whole if it is returned over
							// more than one row.
							sb.Append(xmlReader.GetString(0));
						}
					}
					// Rollback does not undo a SET option: showplan is turned off for later queries.
					command.CommandText = "SET SHOWPLAN_XML OFF";
					command.ExecuteNonQuery();
					transaction.Rollback();
					return XDocument.Parse(sb.ToString());
				}
			}
		}

		public QueryPlanStep LoadPlanFrom(XDocument doc)
		{
			var statementsElement = doc.Descendants(ns + "Statements").First();
			var operationService = new ElementOperationService();
			return operationService.Generate(statementsElement);
		}
	}
}
