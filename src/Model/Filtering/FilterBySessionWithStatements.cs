/*
 * A filter that is always valid and keeps closed sessions with at least one statement, and
 * statements whose session has at least one.
 */
using System;
using System.ComponentModel;
using SolsaVels.Profiler.BackEnd.Bridge;
using Caliburn.Core;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[Serializable]
	[DisplayName("[[sessions]] with statements")]
	public class FilterBySessionWithStatements : AbstractFilter
	{
		public override bool IsValid
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get { return "[[sessions]] with statements."; }
		}

		public override bool IsValidClosedSession(IFilterableSessionSnapshot snapshot)
		{
			return snapshot.StatementCount > 0;
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
            // A session statement count of -1 lets the statement through without the count check
            // below.
            if (snapshot.SessionStatementCount == -1) return true;
            return snapshot.SessionStatementCount > 0;
		}
	}
}
