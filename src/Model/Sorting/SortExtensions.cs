/*
 * Returns a new sorted list using LINQ OrderBy with the given statements comparer, which is a
 * stable sort, so items the comparer calls equal keep their input order.
 */
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Extensions;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
    public static class SortExtensions
    {
        public static List<T> Sort<T>(this IList<T> collection, StatementsComparer<T> comparer)
        {
            return collection.OrderBy(x => x, comparer).ToList();
        }
    }
}
