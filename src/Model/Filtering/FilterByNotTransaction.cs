/*
 * Statement filter that keeps statements not flagged as part of a transaction; it has no settings
 * to check, so it is always valid.
 */
using System;
using System.ComponentModel;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[Serializable]
	[DisplayName("Statements outside a transaction")]
	public class FilterByNotTransaction : AbstractFilter
	{
		public override bool IsValid
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get { return "Statements that are not in a transaction."; }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			// A statement passes only when IsTransaction is false, so transaction statements are
			// hidden.
			return snapshot.IsTransaction == false;
		}
	}
}
