using System;
using System.Collections.Generic;
using System.Net;
using SolsaVels.Profiler.BackEnd.InformationRequests;
using SolsaVels.Profiler.BackEnd.Reports;

namespace SolsaVels.Profiler.BackEnd.Bridge
{
	/// <summary>
	/// The client's view of the back end. Every member is thread-safe, and every getter answers
	/// with empty results before the bridge is started.
	/// </summary>
	public interface IBackendBridge : IDisposable
	{
		/// <summary>
		/// Listens on the TCP port for profiled applications. When another profiler owns the port,
		/// that one is brought to the front with contextFile and Guid.Empty is returned; otherwise
		/// a given contextFile comes back in the next notifications, as if handed over.
		/// </summary>
		Guid Start(int port, string contextFile);
		Guid StartLoadFromFile(string fileName);
		LoadFileStatus GetLoadFileStatus(Guid loadId);
		event Action ShutdownAndOutputReport;

		void Clear();
		void ClearExcept(Guid[] sessionIdsToKeep);
		void DeleteTempFile();
		void SaveToFile(string fileName);
		void DisposeOf(Guid id);
		Guid Connect(IPEndPoint endPoint);
		BackendNotifications GetBackendNotificationsSinceLastRequest();

		IEnumerable<IStatementSnapshot> GetRecentStatements();
		IEnumerable<IStatementSnapshot> GetStatementSnapshots(Guid sessionId);
		IEnumerable<IEntitySnapshot> GetEntitySnapshots(Guid sessionId);
		ISessionUsageSnapshot GetSessionUsageSnapshot(Guid sessionId);
		ISessionStatistics GetSessionStatistics(Guid sessionId);
		IEnumerable<ISessionStatistics> GetOpenSessionStatistics();

		IEnumerable<IQueryAggregationSnapshot> GetQueryAggregations();
		IEnumerable<IUrlQueriesSnapshot> GetUrlQueries();
		IEnumerable<IMethodQueriesSnapshot> GetMethodQueries();
		IEnumerable<IIsolationLevelQueriesSnapshot> GetIsolationLevelQueries();
		IOverallUsageSnapshot GetOverallUsage();
	}
}
