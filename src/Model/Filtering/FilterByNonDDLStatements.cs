/*
 * Statement filter that keeps statements not flagged as DDL; it has no settings to check, so it is
 * always valid.
 */
using System;
using System.ComponentModel;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[Serializable]
	[DisplayName("Non DDL statements")]
	public class FilterByNonDDLStatements : AbstractFilter
	{
		public override bool IsValid
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get { return "Statements that are not DDL."; }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			// Keeps a statement exactly when its IsDDL flag is false.
			return snapshot.IsDDL == false;
		}
	}
}
