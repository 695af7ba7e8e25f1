/*
 * Turns backend alert information into a UI alert with a title, severity and help topic. Equality
 * and hash code use only the title, so two alerts with the same title but different severities
 * count as one, both as dictionary keys and when removed from a collection.
 */
#region

using System;
using Caliburn.Core;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Extensions;
using SolsaVels.Profiler.BackEnd.Messages;
using SolsaVels.Profiler.Client.Converters;
using SolsaVels.Profiler.Client.Infrastructure;


#endregion

namespace SolsaVels.Profiler.Client.Model
{
	[Serializable]
	public class StatementAlert : PropertyChangedBase
	{
		private Severity _severity;
        public Severity Severity
        {
            get { return _severity; }
            set { _severity = value; }
        }
	    public string Title { get; set; }
		public string HelpTopic { get; set; }

		public StatementAlert(AlertInformation alert)
		{
			Title = alert.Title;
			Severity = alert.Severity;
			HelpTopic = alert.HelpTopic;
		}

		public override int GetHashCode()
		{
			return Title.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var alert = obj as StatementAlert;
			return alert != null && alert.Title == Title;
		}
	}
}
