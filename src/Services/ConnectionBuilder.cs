/*
 * Creates a database connection object from a ConnectionInfo by resolving its type through
 * reflection, either from an assembly file or by type name alone. BuildConnectionFromInfo checks
 * the inputs, resolves the type and instantiates it, returning a Result with an error message
 * rather than throwing. Success is judged only by whether Result.Connection is set.
 */
using System;
using System.Data;
using System.Reflection;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Services
{
	public static class ConnectionBuilder
	{
		private static Type GetTypeForConnection(ConnectionInfo connectionInfo)
		{
			// Without an assembly path, Type.GetType resolves the name from the calling assembly
			// or mscorlib unless it is assembly-qualified, and returns null when nothing matches.
			if(string.IsNullOrEmpty(connectionInfo.FullPathToAssembly))
			{
				return Type.GetType(connectionInfo.ConnectionTypeName);
			}
			var assembly = Assembly.LoadFrom(connectionInfo.FullPathToAssembly);
			return assembly.GetType(connectionInfo.ConnectionTypeName);
		}

		public static Result BuildConnectionFromInfo(ConnectionInfo connectionInfo)
		{
			if(string.IsNullOrEmpty(connectionInfo.ConnectionString))
			{
				return new Result("Can not execute query when connection string is not valid.");
			}
			if(string.IsNullOrEmpty(connectionInfo.ConnectionTypeName))
			{
				return new Result("Can not execute query when the connection type is not specified.");
			}
			Type connectionDbType = null;
			try
			{
				connectionDbType = GetTypeForConnection(connectionInfo);
			}
			catch(Exception ex) 
			{
				// Load failures put the exception text into the message itself; only the
				// instantiation failure below keeps the exception object on the Result.
				return new Result(string.Format("Could not load connection type: {0}. {1}",
									connectionInfo.ConnectionTypeName, ex));
			}
			if (connectionDbType == null)
			{
				return new Result("Could not find connection type: " + connectionInfo.ConnectionTypeName);
			}
			try
			{
				// A type that does not implement IDbConnection fails the cast, and that lands in
				// the same catch as a constructor failure.
				return new Result((IDbConnection)Activator.CreateInstance(connectionDbType));
			}
			catch (Exception ex)
			{
				return new Result("Could not create an instance of " + connectionInfo.ConnectionTypeName)
				{
					Exception = ex
				};
			}
		}

		public class Result
		{
			public Result(string error)
			{
				Error = error;
			}

			public Result(IDbConnection connection)
			{
				Connection = connection;
			}

			public IDbConnection Connection { get; set; }

			public bool WasSuccessful
			{
				get { return Connection != null; }
			}

			public string Error { get; set; }

			public Exception Exception { get; set; }
		}
	}
}
