// Stand-in for the Oracle client library (Oracle.ManagedDataAccess.Core), for running without a
// PRIME Oracle server: it opens the SQLite file named by the connection string's Data Source and
// hands the queries on to Microsoft.Data.Sqlite. User Id and Password are ignored.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client;

public class OracleConnection : SqliteConnection
{
    public OracleConnection(string connectionString)
        : base("Data Source=" + new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"])
    {
    }

    public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
}

public class OracleCommand : SqliteCommand
{
    /// <summary>
    /// SQLite binds parameters by name either way.
    /// </summary>
    public bool BindByName { get; set; }
}
