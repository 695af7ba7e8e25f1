/*
 * One running instance of an attached application, identified only by its Guid. Equality and hash
 * code both use Id, so list lookups match instances by Guid alone.
 */
using System;

namespace SolsaVels.Profiler.Client.Model.AttachedApplications
{
	public class AttachedApplicationInstance
	{
		private Guid id;

		public Guid Id
		{
			get { return id; }
			set { id = value; }
		}

		public override bool Equals(object obj)
		{
			var other = obj as AttachedApplicationInstance;
			if (other == null)
			{
				return false;
			}

			return Id.Equals(other.Id);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
