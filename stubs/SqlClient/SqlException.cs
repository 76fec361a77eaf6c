// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

/// <summary>An error from the database; the message is SQLite's, or SQL Server's wording where the stand-in checks itself.</summary>
public sealed class SqlException : DbException
{
    internal SqlException(string message, Exception inner = null) : base(message, inner) { }

    /// <summary>Runs an action and turns SQLite's errors into SqlException.</summary>
    internal static T Wrap<T>(Func<T> action)
    {
        try
        {
            return action();
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex)
        {
            throw new SqlException(ex.Message, ex);
        }
    }
}
