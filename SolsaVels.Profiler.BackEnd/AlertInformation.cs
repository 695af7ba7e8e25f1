namespace SolsaVels.Profiler.BackEnd
{
	public enum Severity
	{
		/// <summary>Shown as a suggestion.</summary>
		Warning = 1,
		/// <summary>Shown as a warning.</summary>
		Error = 2,
	}

	/// <summary>An alert raised on a statement. Equal content means equal (it is used as a dictionary key).</summary>
	public class AlertInformation
	{
		public AlertInformation(string title, Severity severity, string helpTopic)
		{
			Title = title;
			Severity = severity;
			HelpTopic = helpTopic;
		}

		public string Title { get; private set; }
		public Severity Severity { get; private set; }
		public string HelpTopic { get; private set; }

		public override bool Equals(object obj)
		{
			var other = obj as AlertInformation;
			return other != null && other.Title == Title && other.Severity == Severity && other.HelpTopic == HelpTopic;
		}

		public override int GetHashCode()
		{
			return ((Title ?? "").GetHashCode() * 397) ^ (int)Severity;
		}
	}
}
