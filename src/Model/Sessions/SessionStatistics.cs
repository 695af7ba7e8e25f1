/*
 * Holds a session's statement counters, copied from backend statistics, and formats them as a
 * compact tag and a multi-line summary. UpdateFrom also pushes the backend name, warning flag and
 * suggestion flag into the given SessionModel, then announces a change to every property.
 */
using System.Text;
using Caliburn.Core;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Sessions
{
	public class SessionStatistics : PropertyChangedBase
	{
		private int numberOfStatements;
		private int numberOfCachedStatements;
		private int numberOfTransactionsStatements;

		public int NumberOfStatements
		{
			get { return numberOfStatements; }
		}

		public int NumberOfCachedStatements
		{
			get { return numberOfCachedStatements; }
		}

		public int NumberOfTransactionsStatements
		{
			get { return numberOfTransactionsStatements; }
		}

        public void UpdateFrom(ISessionStatistics statistics, SessionModel model)
		{
			numberOfStatements = statistics.NumberOfStatements;
			numberOfCachedStatements = statistics.NumberOfCachedStatements;
			numberOfTransactionsStatements = statistics.NumberOfTransactionsStatements;
            model.RenameByBackend(statistics.Name);
		    model.SetWarnings(statistics.HasWarnings);
            model.SetSuggestions(statistics.HasSuggestions);
			// An empty name refreshes all bindings, including the derived description strings.
			NotifyOfPropertyChange("");
		}

		public string ShortDescription
		{
			get
			{
				// With 10 statements and none cached this gives "[10]"; with 3 cached it gives "[3
				// / 10]".
				if (NumberOfCachedStatements == 0)
					return string.Format("[{0}]", NumberOfStatements);
				return string.Format("[{0} / {1}]", NumberOfCachedStatements, NumberOfStatements);
			}
		}

		public string LongDescription
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				sb.Append("Database Statements: ")
					.Append(NumberOfStatements)
					.AppendLine();

				sb.Append("Transaction Statements: ")
                    .Append(NumberOfTransactionsStatements)
					.AppendLine();

				// The cached line appears only when at least one cached statement exists.
				if (NumberOfCachedStatements != 0)
					sb.Append("Cached Statements: ")
						.Append(NumberOfCachedStatements)
						.AppendLine();

				// Trims the line break that the last AppendLine added, so the text ends on the
				// final count.
				return sb.Remove(sb.Length - 2, 2).ToString();
			}
		}
	}
}
