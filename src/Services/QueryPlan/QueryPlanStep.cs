/*
 * Holds one node of a displayed plan tree: a name, a map of shown properties and a map of all
 * properties, linked to its parent and children. The plan services build trees only through three
 * methods. Add drops null steps and flattens any step named exactly "Update" into its children.
 * MergeWithChild folds a child into its parent, and FindMatchingLevel climbs the tree by
 * indentation Level for text plans.
 */
using System.Collections.Generic;

namespace SolsaVels.Profiler.Client.Services.QueryPlan
{
	public class QueryPlanStep
	{

		private readonly IList<QueryPlanStep> children;

		public QueryPlanStep()
		{
			VisibleProperties = new Dictionary<string, string>();
			AllProperties = new Dictionary<string, string>();
			children = new List<QueryPlanStep>();
		}

		/// <summary>
		/// Indentation column of the step in a text plan; it stays 0 unless a builder sets it.
		/// </summary>
		public int Level;
		public QueryPlanStep Parent;

		private string name;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public IEnumerable<QueryPlanStep> Children { get { return children; }}

		private IDictionary<string, string> visibleProperties;
		public IDictionary<string, string> VisibleProperties
		{
			get { return visibleProperties; }
			set { visibleProperties = value; }
		}

		private IDictionary<string, string> allProperties;
		private readonly HashSet<string> elementsToMerge = new HashSet<string>
		{
			// an update plan have no useful information, and just adds 
			// noise
			"Update"
		};

		public IDictionary<string, string> AllProperties
		{
			get { return allProperties; }
			set { allProperties = value; }
		}

		public override string ToString()
		{
			return Name;
		}

		public void Add(QueryPlanStep step)
		{
			if (step==null)
				return;

			// The flattened step's children are reparented here, and the step itself is discarded
			// along with its own properties.
			if (elementsToMerge.Contains(step.Name))
			{
				foreach (var queryPlanStep in step.Children)
				{
					children.Add(queryPlanStep);
					queryPlanStep.Parent = this;
				}
			}
			else
			{
				children.Add(step);
				step.Parent = this;
			}
		}

		/// <summary>
		/// Throws if index is out of range. The child's values overwrite equal keys, its children
		/// go to the end of this list, and its name replaces this one.
		/// </summary>
		public void MergeWithChild(int index)
		{
			QueryPlanStep other = children[index];
			children.RemoveAt(index);
			foreach (var keyValuePair in other.VisibleProperties)
			{
				VisibleProperties[keyValuePair.Key] = keyValuePair.Value;
			}
			foreach (var keyValuePair in other.AllProperties)
			{
				AllProperties[keyValuePair.Key] = keyValuePair.Value;
			}
			foreach (var queryPlanStep in other.Children)
			{
				Add(queryPlanStep);
			}
			Name = other.Name;
		}

		public QueryPlanStep FindMatchingLevel(int nestingLevel)
		{
			QueryPlanStep result = this;
			while (result.Level + 1 > nestingLevel)
			{
				result = result.Parent;
			}
			return result;
		}
	}
}
