/*
 * Serializable base that adds a selected flag and a display name, each raising change
 * notification.
 */
using System;
using Caliburn.Core;

namespace SolsaVels.Profiler.Client.Model
{
	[Serializable]
	public class SelectionBase : PropertyChangedBase
	{
		private bool isSelected;
		private string displayName;

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				// Notifies on every set, even when the value is unchanged.
				NotifyOfPropertyChange("IsSelected");
			}
		}

		public string DisplayName
		{
			get { return displayName; }
			set
			{
				displayName = value;
				NotifyOfPropertyChange("DisplayName");
			}
		}
	}
}
