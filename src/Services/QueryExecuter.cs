/*
 * Runs one captured statement against a database chosen at run time and collects the results for
 * display. Execute loads the connection type by name, optionally from a given assembly file, and
 * opens the connection. It runs the statement's SQL inside a transaction that is rolled back,
 * copying each result set into a table of Data. Failures after the first checks are reported
 * through the Error event rather than thrown, and the connection is disposed on every path.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Services
{
    public class QueryExecuter
    {
        /// <summary>
        /// Receives a message and, where one is passed, the exception; Execute reports its failures
        /// here, so Data can come back empty without anything being thrown.
        /// </summary>
        public event Action<string, Exception> Error = delegate { };

        public DataSet Data { get; private set; }
        public IStatementSnapshot Statement { get; private set; }

        public QueryExecuter(IStatementSnapshot statement)
        {
            Statement = statement;
        }

        public void Execute(ConnectionInfo connectionInfo)
        {
            // Data is replaced at the start of each call, so a run that stops early leaves an
            // empty DataSet rather than the previous results.
            Data = new DataSet();

            if (Statement.CanExecuteQuery == false)
            {
                Error("Only select statements can be executed.", null);
                return;
            }

            IDbConnection connection = null;
            try
            {
                try
                {
                    if (string.IsNullOrEmpty(connectionInfo.ConnectionString))
                    {
                        Error("Can not execute query when connection string is not valid.", null);
                        return;
                    }

                    if (string.IsNullOrEmpty(connectionInfo.ConnectionTypeName))
                    {
                        Error("Can not execute query when the connection type is not specified.", null);
                        return;
                    }
                    Type connType = null;

                    try
                    {
                        connType = GetTypeForConnection(connectionInfo);
                    }
                    catch (Exception e)
                    {
                        // A load failure is folded into the message with a null exception, and
                        // connType stays null, so the next check also raises Error and returns.
                        Error(string.Format("Could not load connection type: {0}. {1}",
                                connectionInfo.ConnectionTypeName, e), null);
                    }
                    if (connType == null)
                    {
                        Error("Could not find connection type: " + connectionInfo.ConnectionTypeName, null);
                        return;
                    }

                    try
                    {
                        connection = (IDbConnection)Activator.CreateInstance(connType);
                    }
                    catch (Exception e)
                    {
                        Error("Could not create an instance of " + connectionInfo.ConnectionTypeName, e);
                        return;
                    }

                    try
                    {
                        connection.ConnectionString = connectionInfo.ConnectionString;
                        connection.Open();
                    }
                    catch (Exception e)
                    {
                        Error("Could not open connection", e);
                        return;
                    }
                    // The statement runs inside a transaction that is rolled back after reading,
                    // so any changes it makes are not committed.
                    using (var tx = connection.BeginTransaction())
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.Transaction = tx;
                        cmd.CommandText = Statement.FormattedSqlWithoutPrefix;
                        IDataReader reader;
                        try
                        {
                            reader = cmd.ExecuteReader();
                        }
                        catch (Exception e)
                        {
                            Error("Error when executing statement", e);
                            return;
                        }
                        using (reader)
                        {
                            try
                            {
                                do
                                {
                                    DataTable dt = Data.Tables.Add();
                                    DataTable schemaTable = reader.GetSchemaTable();
                                    foreach (DataRow columnSchema in schemaTable.Rows)
                                    {
                                        string name = (string)columnSchema["ColumnName"];
                                        // Duplicate column names get trailing spaces until they
                                        // are unique: two columns named Id become "Id" and "Id ".
                                        while(dt.Columns.Contains(name))
                                        {
                                            name += " ";
                                        }
                                        dt.Columns.Add(name);
                                    }
                                    // Each result set is capped at 500 rows. Read is evaluated
                                    // before the count check, so the 501st row is read and skipped
                                    // before NextResult moves on.
                                    while (reader.Read() && dt.Rows.Count < 500)
                                    {
                                        DataRow row = dt.NewRow();
                                        for (int i = 0; i < dt.Columns.Count; i++)
                                        {
                                            row[i] = FormatForDisplay(reader[i]);
                                        }
                                        dt.Rows.Add(row);
                                    }
                                } while (reader.NextResult());
                            }
                            catch (Exception e)
                            {
                                Error("Could not read data from statement", e);
                                return;
                            }

                        }
                        // Reached only after all result sets were read; the early returns above
                        // skip it and leave the transaction to its disposal.
                        tx.Rollback();
                    }
                }
                catch (Exception e)
                {
                    // Catches whatever the narrower handlers don't, such as a failure in
                    // BeginTransaction or CreateCommand.
                    Error("Error when executing statement", e);
                }
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }
        }

        /// <summary>
        /// Makes cell values printable. DBNull becomes "NULL" and a byte array becomes uppercase
        /// hex with a 0x prefix ({0x0A, 0xFF} gives "0x0AFF", an empty array gives "0x"). Anything
        /// else is returned unchanged.
        /// </summary>
        private static object FormatForDisplay(object o)
        {
            if (o == DBNull.Value)
                return "NULL";
            var bytes = o as byte[];
            if (bytes == null)
                return o;
            var sb = new StringBuilder("0x");
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// With no assembly path, the name goes to Type.GetType, which searches the calling
        /// assembly and mscorlib unless the name is assembly-qualified. Otherwise the file is
        /// loaded with LoadFrom and searched. Either lookup returns null when the type isn't found.
        /// </summary>
        private static Type GetTypeForConnection(ConnectionInfo connectionInfo)
        {
            if (string.IsNullOrEmpty(connectionInfo.FullPathToAssembly))
            {
                // this is mscorlib!
                return Type.GetType(connectionInfo.ConnectionTypeName);
            }
            Assembly assembly = Assembly.LoadFrom(connectionInfo.FullPathToAssembly);
            return assembly.GetType(connectionInfo.ConnectionTypeName);
        }
    }
}
