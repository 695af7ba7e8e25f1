namespace SolsaVels.Profiler.BackEnd
{
	/// <summary>How long a statement took, in milliseconds.</summary>
	public class QueryDuration
	{
		/// <summary>Time spent in the database.</summary>
		public int? InDatabase { get; set; }

		/// <summary>Total time, including materialization.</summary>
		public int? InNHibernate { get; set; }

		public int? Value
		{
			get { return InNHibernate ?? InDatabase; }
		}

		public override bool Equals(object obj)
		{
			var other = obj as QueryDuration;
			return other != null && other.InDatabase == InDatabase && other.InNHibernate == InNHibernate;
		}

		public override int GetHashCode()
		{
			return (InDatabase ?? -1) * 397 ^ (InNHibernate ?? -1);
		}
	}
}
