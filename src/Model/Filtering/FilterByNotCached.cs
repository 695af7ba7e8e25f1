/*
 * Statement filter that keeps statements not flagged as cached; it has no settings to check, so it
 * is always valid.
 */
using System;
using System.ComponentModel;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[Serializable]
	[DisplayName("Not cached statements")]
	public class FilterByNotCached : AbstractFilter
	{
		public override bool IsValid
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get { return "Statements that are not cached."; }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			// A statement passes only when IsCached is false.
			return snapshot.IsCached == false;
		}
	}
}
