/*
 * Combines several statement models into one value per field when a multi-selection statement is
 * built. Text is joined under numbered headers, duration parts are summed and row-count arrays are
 * summed by position.
 */
using System.Text;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using System.Linq;
using System;
using System.Collections.Generic;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public static class StatementsExtensions
	{
		public static String Aggregate(this IEnumerable<IStatementModel> self, Func<IStatementModel, String> func)
		{
			var builder = new StringBuilder();
			var count = 1;
			foreach (var model in self)
			{
				// For two statements with text "a" and "b", this gives "-- statement #1", "a", a
				// blank line, "-- statement #2", "b" and a blank line.
				builder.AppendLine("-- statement #" + count)
					.AppendLine(func(model))
					.AppendLine();
				count++;
			}

			return builder.ToString();
		}
		public static QueryDuration Aggregate(this IEnumerable<IStatementModel> self, Func<IStatementModel, QueryDuration> func)
		{
			// Missing parts count as zero while summing.
			var result = new QueryDuration {InDatabase = 0, InNHibernate = 0};
				
			foreach (var model in self)
			{
				result.InDatabase += func(model).InDatabase ?? 0;
				result.InNHibernate += func(model).InNHibernate ?? 0;
			}

			// A part becomes null only when every statement lacks it, checked on each statement's
			// Duration. For example, parts (5, null) and (null, null) give InDatabase 5 and
			// InNHibernate null. An empty input makes both parts null.
			if (self.Count(x => x.Duration.InDatabase.HasValue == false) == self.Count())

				result.InDatabase = null;

			if (self.Count(x => x.Duration.InNHibernate.HasValue == false) == self.Count())

				result.InNHibernate = null;

			return result;
		}
		public static int[] Aggregate(this IEnumerable<IStatementModel> self, Func<IStatementModel, int[]> func)
		{
			// The result length is the longest CountOfRows array. For example, [2, 3] and [4] give
			// [6, 3].
			var count = self.Aggregate(0, (current, model) => model.CountOfRows.Length > current ? model.CountOfRows.Length : current);
			var result = new int[count];
			foreach (var stmt in self)
			{
				for (var i = 0; i < count && i < func(stmt).Count(); i++)
				{
					result[i] += func(stmt)[i];
				}
			}
			return result;
		}
	}
}
