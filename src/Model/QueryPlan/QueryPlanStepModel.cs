/*
 * Wraps a QueryPlanStep for display and mirrors its tree. The constructor wraps every child with
 * this node as its parent, so building one node builds its whole subtree. NestedLevel counts depth
 * from the node built without a parent, which is level 0. Most properties pass through to the
 * step's property dictionaries. Cost falls back to an empty string when the key is absent, while
 * Statement reads its key directly and expects it to be present. IsCostly is set from outside by
 * the plan model's cost analysis.
 */
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.Client.Services.QueryPlan;

namespace SolsaVels.Profiler.Client.Model.QueryPlan
{
    public class QueryPlanStepModel
    {
        private readonly QueryPlanStep step;
        private readonly QueryPlanStepModel parent;
        private int nestedLevel;
        private List<QueryPlanStepModel> children;
        private bool isCostly;

        public QueryPlanStepModel(QueryPlanStep step) : this(step, null)
        {

        }

        public QueryPlanStepModel(QueryPlanStep step, QueryPlanStepModel parent)
        {
            this.step = step;
            this.parent = parent;
            NestedLevel = parent == null ? 0 : parent.NestedLevel + 1;
            Children = this.step.Children
                .Select(child => new QueryPlanStepModel(child, this))
                .ToList();
        }

        public int NestedLevel
        {
            get { return nestedLevel; }
            private set { nestedLevel = value; }
        }

        public List<QueryPlanStepModel> Children
        {
            get { return children; }
            private set { children = value;}
        }

        public string Name
        {
            get { return step.Name; }
        }

        public string Cost
        {
            get
            {
                string cost;
                if(step.VisibleProperties.TryGetValue("Cost", out cost))
                    return cost;
                return "";
            }
        }

        public string Statement
        {
            get { return step.VisibleProperties["Statement"]; }
        }

        public IDictionary<string, string> VisibleProperties
        {
            get { return step.VisibleProperties; }
        }

        public IDictionary<string, string> AllProperties
        {
            get { return step.AllProperties; }
        }

        public bool IsCostly
        {
            get { return isCostly; }
            set { isCostly = value; }
        }

        public QueryPlanStepModel Parent
        {
            get { return parent; }
        }
    }
}
