// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

/// <summary>
/// Runs T-SQL on SQLite: the text is translated (see TSql), the parameters it names are bound
/// (names match case-insensitively), and results come back with SQL Server's types.
/// </summary>
public sealed class SqlCommand : DbCommand
{
    public SqlCommand() { }

    public SqlCommand(string cmdText, SqlConnection connection)
    {
        CommandText = cmdText;
        Connection = connection;
    }

    public override string CommandText { get; set; } = "";
    public override int CommandTimeout { get; set; } = 30;
    public override CommandType CommandType { get; set; } = CommandType.Text;
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }
    public new SqlConnection Connection { get; set; }
    public new SqlTransaction Transaction { get; set; }
    public new SqlParameterCollection Parameters { get; } = new();
    protected override DbConnection DbConnection { get => Connection; set => Connection = (SqlConnection)value; }
    protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (SqlTransaction)value; }
    protected override DbParameterCollection DbParameterCollection => Parameters;

    public new SqlDataReader ExecuteReader() => (SqlDataReader)ExecuteDbDataReader(CommandBehavior.Default);
    public new async Task<SqlDataReader> ExecuteReaderAsync() => ExecuteReader();

    /// <summary>The number of rows the statements inserted, updated or deleted; -1 when none of them changes data.</summary>
    public override int ExecuteNonQuery()
    {
        using var command = CreateSqliteCommand(out _);
        return SqlException.Wrap(command.ExecuteNonQuery);
    }

    /// <summary>The first column of the first row of the first result, or null when there is no row.</summary>
    public override object ExecuteScalar()
    {
        using var reader = ExecuteReader();
        return reader.Read() ? reader.GetValue(0) : null;
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
        var command = CreateSqliteCommand(out var translated);
        try
        {
            var reader = SqlException.Wrap(command.ExecuteReader);
            return new SqlDataReader(reader, command, translated.Code, Connection.Schema);
        }
        catch
        {
            command.Dispose();
            throw;
        }
    }

    public override void Cancel() { }
    public override void Prepare() { }
    protected override DbParameter CreateDbParameter() => new SqlParameter();

    private SqliteCommand CreateSqliteCommand(out Translated translated)
    {
        if (Connection?.Inner == null) throw new InvalidOperationException("The command needs an open connection.");
        translated = TSql.Translate(CommandText);
        var command = Connection.Inner.CreateCommand();
        command.CommandText = translated.Sql;
        command.CommandTimeout = CommandTimeout;
        command.Transaction = Transaction?.Inner;
        foreach (string name in translated.Parameters)
        {
            int index = Parameters.IndexOf(name);
            if (index < 0)
            {
                command.Dispose();
                throw new SqlException($"Must declare the scalar variable \"{name}\".");
            }
            command.Parameters.AddWithValue(name, Parameters[index].SqliteValue());
        }
        return command;
    }
}
