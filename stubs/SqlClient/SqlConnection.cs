// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite.
//
// The connection string's Server (Data Source) is a folder on this machine and its Database
// (Initial Catalog) a file name there: <Server>/<Database>.db, with schema backupschema in
// <Server>/<Database>.backupschema.db attached on every open. A missing database is created from
// the T-SQL schema script <Database>.sql beside the program (see DatabaseFiles).
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

/// <summary>A connection to the SQLite files that stand in for a SQL Server database.</summary>
public sealed class SqlConnection : DbConnection
{
    public SqlConnection() { }
    public SqlConnection(string connectionString) => ConnectionString = connectionString;
    public override string ConnectionString { get; set; } = "";
    public override string Database => new SqlConnectionStringBuilder(ConnectionString).InitialCatalog;
    public override string DataSource => new SqlConnectionStringBuilder(ConnectionString).DataSource;
    public override string ServerVersion => "SQLite " + Inner?.ServerVersion;
    public override ConnectionState State => Inner == null ? ConnectionState.Closed : ConnectionState.Open;
    internal SqliteConnection Inner { get; private set; }
    internal Schema Schema { get; private set; }

    public override void Open()
    {
        if (Inner != null) throw new InvalidOperationException("The connection was not closed.");
        Inner = DatabaseFiles.Open(ConnectionString, out var schema);
        Schema = schema;
    }

    public override void Close()
    {
        Inner?.Dispose();
        Inner = null;
    }

    public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
    public new SqlTransaction BeginTransaction() => (SqlTransaction)BeginDbTransaction(IsolationLevel.Unspecified);

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
        if (Inner == null) throw new InvalidOperationException("BeginTransaction requires an open connection.");
        return new SqlTransaction(this, SqlException.Wrap(() => Inner.BeginTransaction()));
    }

    public new SqlCommand CreateCommand() => new() { Connection = this };
    protected override DbCommand CreateDbCommand() => CreateCommand();

    protected override void Dispose(bool disposing)
    {
        if (disposing) Close();
        base.Dispose(disposing);
    }
}
