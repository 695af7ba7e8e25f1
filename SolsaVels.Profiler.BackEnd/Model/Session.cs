using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaVels.Profiler.BackEnd.Model
{
	/// <summary>One session of a profiled application, as the back end has received it so far.</summary>
	public class Session
	{
		public Session(Guid id, string name, string url, DateTime timestamp)
		{
			Id = id;
			Name = name;
			Url = url;
			Timestamp = timestamp;
			LastActivity = timestamp;
			Statements = new List<Statement>();
			Entities = new Dictionary<string, List<string>>();
		}

		public Guid Id { get; private set; }
		public string Name { get; set; }
		public string Url { get; private set; }
		/// <summary>When the session opened.</summary>
		public DateTime Timestamp { get; private set; }
		public DateTime LastActivity { get; set; }
		public DateTime? ClosedAt { get; set; }
		public List<Statement> Statements { get; private set; }
		/// <summary>Entity name to the identifiers loaded, in order of arrival.</summary>
		public Dictionary<string, List<string>> Entities { get; private set; }

		/// <summary>Statements that are not transaction entries.</summary>
		public int StatementCount
		{
			get { return Statements.Count(x => x.IsTransaction == false); }
		}

		public int EntitiesLoaded
		{
			get { return Entities.Values.Sum(x => x.Count); }
		}

		public TimeSpan Duration
		{
			get { return (ClosedAt ?? LastActivity) - Timestamp; }
		}
	}
}
