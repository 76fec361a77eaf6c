// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

/// <summary>A SQLite transaction (BEGIN IMMEDIATE, so writers queue up front). Disposing it uncommitted rolls it back.</summary>
public sealed class SqlTransaction : DbTransaction
{
    private readonly SqlConnection connection;

    internal SqlTransaction(SqlConnection connection, SqliteTransaction inner)
    {
        this.connection = connection;
        Inner = inner;
    }

    internal SqliteTransaction Inner { get; }
    public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
    protected override DbConnection DbConnection => connection;
    public override void Commit() => SqlException.Wrap(() => { Inner.Commit(); return 0; });
    public override void Rollback() => SqlException.Wrap(() => { Inner.Rollback(); return 0; });

    protected override void Dispose(bool disposing)
    {
        if (disposing) Inner.Dispose();
        base.Dispose(disposing);
    }
}
