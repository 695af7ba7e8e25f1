/*
 * Runs PostgreSQL EXPLAIN in a rolled-back transaction and parses its text output line by line
 * into a plan tree. GetPlanInternal gathers the rows into one string, and GetPlan walks it,
 * keeping the most recently created step as currentStep. A line with "->" starts a new step, whose
 * parent is found by its indentation through FindMatchingLevel. A line with ": " adds a property
 * to the current step, the first line names the root, and any other line is skipped.
 */
using System.Data;
using System.IO;
using System.Text;
using System.Data.Common;

namespace SolsaVels.Profiler.Client.Services.QueryPlan
{

    public class NpgsqlShowPlanService : IShowPlanService
    {
        private readonly string statement;
        private readonly IDbConnection connection;

        public NpgsqlShowPlanService(string statement, IDbConnection connection)
        {
            this.statement = statement;
            this.connection = connection;
        }

        public QueryPlanStep GetPlan()
        {
            var returnValue = new QueryPlanStep();
            var currentStep = returnValue;
            string planInternal = GetPlanInternal();
            var stringReader = new StringReader(planInternal);
            string line;
            while ((line = stringReader.ReadLine()) != null)
            {
                // A detail line such as "Hash Cond: (a.id = b.id)" sets the property "Hash Cond"
                // to "a.id = b.id" on the current step, and "Sort Key: a.id" sets "Sort Key".
                if(line.Contains(": "))
                {
                    string[] parts = line.Trim().Split(new string[] { ": " }, 2, System.StringSplitOptions.RemoveEmptyEntries);
                    string value = parts[1].Trim();
                    if (value.StartsWith("(") && value.EndsWith(")"))
                        value = value.Substring(1, value.Length - 2);
                    currentStep.VisibleProperties[parts[0]] = value;
                }
                else
                {
                    if (line.Contains("->"))
                    {
                        // The column of the arrow is the nesting level. A step at column 2 goes
                        // under the root at Level 0, a following one at column 8 goes under that
                        // step, and a later one at column 2 climbs back to the root.
                        var nestingLevel = line.IndexOf("->");
                        var parentStep = currentStep.FindMatchingLevel(nestingLevel);
                        currentStep = new QueryPlanStep{ Level = nestingLevel};
                        parentStep.Add(currentStep);
                        line = line.Substring(nestingLevel + 2);
                    }
                    // "SubPlan 1" and "InitPlan 1 (returns $0)" only head the steps below them.
                    else if (returnValue.Name != null)
                        continue;

                    var parts = line.Split(new[] {'('}, 2, System.StringSplitOptions.RemoveEmptyEntries);
                    currentStep.Name = parts[0].Trim();
                    if (parts.Length > 1)
                    {
                        // Each space-separated part must hold an "=", so "cost=0.00..35.50
                        // rows=2550 width=4)" gives cost, rows and width, with the closing bracket
                        // cut from the last.
                        var segments = parts[1].Split(' ');
                        for (int i = 0; i < segments.Length; i++)
                        {
                            string segment = segments[i];
                            var segmentParts = segment.Split('=');
                            var value = segmentParts[1].Trim();
                            if (value.EndsWith(")"))
                                value = value.Substring(0, value.Length - 1);
                            currentStep.VisibleProperties[segmentParts[0]] = value;
                            if (segmentParts[0] == "cost")
                                currentStep.VisibleProperties["Cost"] = value.Substring(value.IndexOf("..") + 2);
                        }
                    }

                }
            }
            // The parsed root, named by the first line, is wrapped in a blank step like the other
            // services' results.
            var result = new QueryPlanStep();
            result.Add(returnValue);
            return result;
        }

        public string GetPlanInternal()
        {
            using (var dbCommand = connection.CreateCommand())
            {
                var sb = new StringBuilder();
                using (var transaction = connection.BeginTransaction())
                {
                    dbCommand.Transaction = transaction;
                    dbCommand.CommandText = "explain " + statement;
                    using (var r = dbCommand.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            var line = r.GetString(0);
                            sb.AppendLine(line);
                        }
                    }
                    transaction.Rollback();
                    return sb.ToString();
                }

            }
        }
    }
}
