/*
 * Wraps a QueryDuration for display and formats its database-only and total times as short and
 * long text.
 */
using System.Text;
using SolsaVels.Profiler.BackEnd;

namespace SolsaVels.Profiler.Client.Model
{
	public class QueryDurationViewModel
	{
		private readonly QueryDuration duration;

		public QueryDurationViewModel(QueryDuration duration)
		{
			this.duration = duration;
		}

		public bool HasValue
		{
			get { return duration.Value.HasValue; }
		}

		public string ShortDescription
		{
			get
			{
				var sb = new StringBuilder();

				// Example: InDatabase 12 and InNHibernate 15 give "12 ms / 15 ms". Only one value
				// gives just that value, and neither gives an empty string.
				if (duration.InDatabase != null)
					sb.Append(duration.InDatabase).Append(" ms");

				if (duration.InNHibernate != null)
				{
					if (duration.InDatabase != null)
						sb.Append(" / ");

					sb.Append(duration.InNHibernate).Append(" ms");
				}

				return sb.ToString();
			}
		}

		public string LongDescription
		{
			get
			{
				var sb = new StringBuilder()
					.AppendLine("Query duration:");

				if (duration.InDatabase != null)
					sb.Append("  - Database only: ").Append(duration.InDatabase).Append(" ms")
						.AppendLine();

				if (duration.InNHibernate != null)
					sb.Append("  - Total: ").Append(duration.InNHibernate).Append(" ms")
						.AppendLine();

				// AppendLine ends each line with Environment.NewLine, two characters on Windows,
				// and this cuts the last line's terminator. With no values, that is the one after
				// the heading.
				return sb.Remove(sb.Length - 2, 2).ToString(); //remove trailing new line
			}
		}

		public QueryDuration Inner
		{
			get { return duration; }
		}
	}
}
