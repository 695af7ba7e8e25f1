/*
 * Runs Oracle's EXPLAIN PLAN for the captured statement inside a transaction and rebuilds the
 * plan_table rows into a QueryPlanStep tree. GetPlan empties the plan table, explains the
 * statement, then reads the rows by id through GetExecuteReader. It links each row to its
 * already-read parent through a dictionary keyed by id. Rows without a parent become children of a
 * blank root, which is returned. The final rollback undoes both the delete and the new plan rows.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SolsaVels.Profiler.Client.Services.QueryPlan
{

    public class OracleShowPlanService : IShowPlanService
    {
        private readonly string statement;
        private readonly IDbConnection connection;

        public OracleShowPlanService(string statement, IDbConnection connection)
        {
            this.statement = statement;
            this.connection = connection;
        }

        public QueryPlanStep GetPlan()
        {
            var returnValue = new QueryPlanStep();
            
            using (var transaction = connection.BeginTransaction())
            {
                using (var oracleCommand = connection.CreateCommand())
                {
                    oracleCommand.Transaction = transaction;

                    // Clears rows left by earlier explains so that only this statement's rows are
                    // read back; the delete must therefore come before the explain.
                    oracleCommand.CommandText = "DELETE PLAN_TABLE";
                    oracleCommand.ExecuteNonQuery();

                    oracleCommand.CommandText = "EXPLAIN PLAN FOR " + statement;
                    oracleCommand.ExecuteNonQuery();

                    // Maps a plan row id to its step. A parent must be read before its children,
                    // which ORDER BY id provides; a child whose parent id is not yet in the map is
                    // silently dropped.
                    var steps = new Dictionary<int, QueryPlanStep>();
                    using (var reader = GetExecuteReader(oracleCommand))
                    {

                        while (reader.Read())
                        {
                            // The name reads options, operation, then owner.name: options FULL and
                            // operation TABLE ACCESS on owner O, table T give "FULL TABLE ACCESS
                            // O.T".
                            var childStep = new QueryPlanStep
                                {
                                    Name =
                                        string.Format("{0} {1} {2}.{3}", TryGetValue(reader, "options"),
                                                      TryGetValue(reader, "operation"),
                                                      TryGetValue(reader, "object_owner"),
                                                      TryGetValue(reader, "object_name")),
                                    VisibleProperties =
                                        {
                                            { "Cost", TryGetValue(reader, "cost") }
                                        },
                                    AllProperties =
                                        {
                                            { "Time", TryGetValue(reader, "time") },
                                            { "IO Cost", TryGetValue(reader, "io_cost") },
                                            { "CPU Cost", TryGetValue(reader, "cpu_cost") }
                                        },
                                };

                            var accessPredicates = TryGetValue(reader, "access_predicates");
                            // NULL columns come back as empty strings through DBNull.ToString, so
                            // predicates are shown only when present.
                            if (accessPredicates != "")
                            {
                                childStep.VisibleProperties["Access predicates"] = accessPredicates;

                            }
                            var filterPredicates = TryGetValue(reader, "filter_predicates");
                            if (filterPredicates != "")
                            {
                                childStep.VisibleProperties["Filter predicates"] = filterPredicates;

                            }

                            // Unboxes to decimal first, because a boxed number can only be unboxed
                            // to its exact type before it is converted to int.
                            steps[(int) (decimal) reader["id"]] = childStep;

                            if (reader["parent_id"] != DBNull.Value)
                            {
                                var parentId = (int)(decimal)reader["parent_id"];
                                QueryPlanStep parentStep;
                                if (steps.TryGetValue(parentId, out parentStep))
                                    parentStep.Add(childStep);
                            }
                            else
                            {
                                returnValue.Add(childStep);
                            }
                        }
                    }
                    transaction.Rollback();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns an empty string when the column is missing from the result, which the reader's
        /// indexer reports with IndexOutOfRangeException, so a plan table without that column
        /// doesn't stop the read.
        /// </summary>
        private string TryGetValue(IDataReader reader, string name)
        {
            try
            {
                return reader[name].ToString();
            }
            catch (IndexOutOfRangeException)
            {
                return "";
            }
        }

        private IDataReader GetExecuteReader(IDbCommand oracleCommand)
        {
            oracleCommand.CommandText = "SELECT  * FROM   plan_table ORDER BY id";
            return oracleCommand.ExecuteReader();
        }
    }
}
