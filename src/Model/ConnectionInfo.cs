/*
 * Serializable record of one connection: its connection string, type name, assembly path and
 * whether it is selected.
 */
using System;

namespace SolsaVels.Profiler.Client.Model
{
	[Serializable]
	public class ConnectionInfo
	{
		public bool IsSelected { get; set; }

		public string ConnectionString { get; set; }

		public string ConnectionTypeName { get; set; }

		public string FullPathToAssembly { get; set; }
	}
}
