/*
 * Runs MySQL EXPLAIN on the statement inside a rolled-back transaction and turns its rows into a
 * plan tree. Rows sharing an id are folded into nested JOIN steps through a dictionary keyed by
 * id, while a roots list tracks the current top step for each id. At the end a single root is
 * returned under a blank step and two or more roots are put under a ROOT JOIN step. No roots leave
 * the returned root empty after a debug assertion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

namespace SolsaVels.Profiler.Client.Services.QueryPlan
{

    public class MySqlShowPlanService : IShowPlanService
    {
        private readonly string statement;
        private readonly IDbConnection connection;

        public MySqlShowPlanService(string statement, IDbConnection connection)
        {
            this.statement = statement;
            this.connection = connection;
        }

        public QueryPlanStep GetPlan()
        {
            var returnValue = new QueryPlanStep();

            var queryPlanSteps = new Dictionary<string, QueryPlanStep>();
            var roots = new List<QueryPlanStep>();
            using (var transaction = connection.BeginTransaction())
            {
                using (var mySqlCommand = connection.CreateCommand())
                {
                    mySqlCommand.Transaction = transaction;
                    mySqlCommand.CommandText = "EXPLAIN " + statement;
                    using (var reader = mySqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var step = new QueryPlanStep
                            {
                                AllProperties =
                                {
                                    {"Id", reader["id"].ToString()},
                                    {"SelectType", reader["select_type"] as string},
                                    {"Table", reader["table"] as string},
                                    {"Type", reader["Type"] as string},
                                    {
                                        "PossibleKeys", reader["possible_keys"] == DBNull.Value
                                                            ? null
                                                            : (string) reader["possible_keys"]
                                    },
                                    {"Key", reader["key"] == DBNull.Value ? null : (string) reader["key"]},
                                    {"Ref", reader["ref"] == DBNull.Value ? null : (string) reader["ref"]},
                                    {"Extra", reader["extra"] as string}
                                }

                            };
                            // The name is select type then table, for example "SIMPLE t". The
                            // shown Key falls back to possible keys: key null and possible_keys
                            // idx_a give "t.idx_a", and both null give "t.".
                            step.Name = step.AllProperties["SelectType"] + " " + step.AllProperties["Table"];
                            step.VisibleProperties["Key"] = step.AllProperties["Table"] + "." +
                                                            (step.AllProperties["Key"] ??
                                                             step.AllProperties["PossibleKeys"]);

                            QueryPlanStep previous;
                            var id = step.AllProperties["Id"];
                            // Example: three rows with id 1 for tables a, b and c give JOIN(a, b)
                            // after the second row and JOIN(JOIN(a, b), c) after the third, each
                            // join replacing the one before it in roots.
                            if (queryPlanSteps.TryGetValue(id, out previous))
                            {
                                var joinStep = new QueryPlanStep
                                {
									Name = "JOIN",
									VisibleProperties =
									{
										{"Ref",GetRef(step, previous)}
									}
								};
                                joinStep.Add(previous);
                                joinStep.Add(step);
                                queryPlanSteps[id] = joinStep;
                                roots.Remove(previous);
                                roots.Add(joinStep);
                            }
                            else
                            {
                                queryPlanSteps[id] = step;
                                roots.Add(step);
                            }
                        }
                    }
                }
                transaction.Rollback();
            }
			if (roots.Count==1)
				returnValue.Add(roots[0]);
			else if(roots.Count>=2)
			{
				var step = new QueryPlanStep {Name = "ROOT JOIN"};
				foreach (var root in roots)
					step.Add(root);
				returnValue.Add(step);
			}
			else
			{
				Debug.Assert(false,"this should never happen");
			}
            return returnValue;
        }

        /// <summary>
        /// Every row step has a "Ref" key, even when its value is null, so the joined (current)
        /// row always supplies its own ref.
        /// </summary>
        private string GetRef(QueryPlanStep cur, QueryPlanStep prev)
        {
            string val;
            if (cur.AllProperties.TryGetValue("Ref", out val))
                return val;
            if (prev.AllProperties.TryGetValue("Ref", out val))
                return val;
            return null;
        }
    }
}
