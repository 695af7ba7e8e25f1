/*
 * Serializable base for filters whose three predicates accept every statement, open session and
 * closed session until a subclass overrides them. It also keeps an on/off flag, true by default,
 * with a tooltip text derived from that flag.
 */
using System;
using Caliburn.Core;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[Serializable]
	public abstract class AbstractFilter : PropertyChangedBase, IFilter
	{
		private bool isActive = true;

		public virtual bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			return true;
		}

		public virtual bool IsValidOpenSession(IFilterableSessionSnapshot snapshot)
		{
			return true;
		}

		public virtual bool IsValidClosedSession(IFilterableSessionSnapshot snapshot)
		{
			return true;
		}

		public abstract bool IsValid { get; }
		public abstract string ToolTip { get; }

		public bool IsActive
		{
			get { return isActive; }
			set
			{
				isActive = value;
				NotifyOfPropertyChange(() => IsActive);
				// IsActiveTooltip is computed from IsActive, so bound views must be told it
				// changed too; when active it reads "Disable filter".
				NotifyOfPropertyChange(() => IsActiveTooltip);
			}
		}

		public string IsActiveTooltip
		{
			get
			{
				return String.Format("{0} filter", IsActive ? "Disable" : "Enable");
			}
		}
	}
}
