/*
 * Filter that keeps statements by whether their raw SQL contains a given text, or by whether it
 * does not.
 */
using System;
using System.ComponentModel;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[Serializable]
	[DisplayName("SQL Contains")]
	public class FilterBySqlContains : AbstractFilter
	{
		private bool contains = true;
		private string text;

		public bool[] SupportedOperators
		{
			get { return new[] { true, false }; }
		}

		public override bool IsValid
		{
			get { return !string.IsNullOrEmpty(Text); }
		}

		public bool Contains
		{
			get { return contains; }
			set { contains = value; NotifyOfPropertyChange("Contains"); NotifyOfPropertyChange("ToolTip"); }
		}

		public string Text
		{
			get { return text; }
			set { text = value; NotifyOfPropertyChange("Text"); NotifyOfPropertyChange("IsValid"); }
		}

		public override string ToolTip
		{
			// The second slot is null or "not ", which gives text such as "The raw sql not
			// contains 'x'."
			get { return string.Format("The raw sql {1}contains '{0}'.", Text, contains ? null : "not "); }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			// The match is ordinal and case-sensitive: with Text "Orders" and Contains false,
			// "SELECT * FROM Orders" is rejected.
			return snapshot.RawSql.Contains(Text) == Contains;
		}
	}
}
