/*
 * Tracks one attached application by name and the running instances registered under it, each
 * identified by a Guid. Registering and unregistering update the instance list and raise change
 * notices for DisplayName and Details. When the last instance goes away, the application removes
 * itself from the ApplicationModel's AttachedApplications collection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caliburn.Core;

namespace SolsaVels.Profiler.Client.Model.AttachedApplications
{
	public class AttachedApplication : PropertyChangedBase
	{
		private readonly ApplicationModel applicationModel;
		private string name;

		public string Name
		{
			get { return name; }
			private set { name = value; }
		}

		private IList<AttachedApplicationInstance> registeredInstances = new List<AttachedApplicationInstance>();

		public AttachedApplication(ApplicationModel applicationModel, string name)
		{
			Name = name;
			this.applicationModel = applicationModel;
		}

		public string DisplayName
		{
			get
			{
				var displayName = Name;
				// With several instances the count is appended: Name "Web" with 3 instances shows
				// "Web[#3]", while one or zero instances show just the name.
				if (registeredInstances.Count > 1)
				{
					displayName = string.Format("{0}[#{1}]", displayName, registeredInstances.Count);
				}
				return displayName;
			}
		}

		public ICollection<AttachedApplicationInstance> Instances
		{
			get { return registeredInstances; }
		}

		public string Details
		{
			get
			{
				var sb = new StringBuilder();
				foreach (var ins in registeredInstances)
				{
					sb.Append(ins.ToString());
				}
				return sb.ToString();
			}
		}

		public void RegisterNewInstance(Guid instanceIdentifier)
		{
			// A temporary instance is built only to compare by Id, since instances are equal when
			// their Guids match; a Guid that is already registered is ignored.
			var newInstance = new AttachedApplicationInstance
			{
				Id = instanceIdentifier
			};
			if (registeredInstances.Contains(newInstance))
				return;

			registeredInstances.Add(newInstance);
			RefreshDisplay();
		}

		public void UnregisterInstance(Guid instanceIdentifier)
		{
			var oldInstance = new AttachedApplicationInstance
			{
				Id = instanceIdentifier
			};
			if (!registeredInstances.Contains(oldInstance))
				return;

			registeredInstances.Remove(oldInstance);

			// Removing the last instance drops this application from the model's list before the
			// display refresh.
			if (registeredInstances.Count == 0)
			{
				applicationModel.AttachedApplications.Remove(this);
			}

			RefreshDisplay();
		}

		private void RefreshDisplay()
		{
			NotifyOfPropertyChange("DisplayName");
			NotifyOfPropertyChange("Details");
		}
	}
}
