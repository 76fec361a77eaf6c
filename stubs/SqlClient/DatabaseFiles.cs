// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

/// <summary>Finds, creates and opens the SQLite files of a database.</summary>
internal static class DatabaseFiles
{
    private static readonly object createLock = new();
    private static readonly ConcurrentDictionary<string, Schema> schemas = new();

    static DatabaseFiles() => SQLitePCL.Batteries_V2.Init();

    internal static SqliteConnection Open(string connectionString, out Schema schema)
    {
        var builder = new SqlConnectionStringBuilder(connectionString);
        string name = builder.InitialCatalog;
        // An empty Initial Catalog throws here, where SQL Server's client connects to the login's
        // default database.
        if (name.Length == 0) throw new SqlException("The connection string names no database (Initial Catalog).");
        // Data Source names a folder here, the current directory when empty, where SQL Server's
        // client takes a server name.
        string folder = Path.GetFullPath(builder.DataSource.Length == 0 ? "." : builder.DataSource);
        string main = Path.Combine(folder, name + ".db");
        string backup = Path.Combine(folder, name + ".backupschema.db");
        lock (createLock)
        {
            // A database with no file yet is built from its schema script here, where SQL Server
            // refuses to open a database that does not exist.
            if (!File.Exists(main)) Create(folder, main, backup, name);
        }
        var connection = Connect(main, backup);
        try
        {
            schema = schemas.GetOrAdd(main, _ => Schema.Read(connection));
        }
        catch
        {
            connection.Dispose();
            throw;
        }
        return connection;
    }

    /// <summary>Builds the database from the schema script into new files, then moves them into place.</summary>
    private static void Create(string folder, string main, string backup, string name)
    {
        string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".sql");
        if (!File.Exists(script))
            throw new SqlException($"Cannot open database \"{name}\": {main} does not exist and there is no schema script {script} to create it from.");
        Directory.CreateDirectory(folder);
        string newMain = main + ".new", newBackup = backup + ".new";
        foreach (string file in new[] { newMain, newBackup }.SelectMany(f => new[] { f, f + "-wal", f + "-shm", f + "-journal" }))
            File.Delete(file);
        using (var connection = Connect(newMain, newBackup))
        {
            Run(connection, "pragma journal_mode = wal; pragma backupschema.journal_mode = wal");
            foreach (string batch in TSql.ScriptBatches(File.ReadAllText(script)))
            {
                try
                {
                    Run(connection, batch);
                }
                catch (SqliteException ex)
                {
                    throw new SqlException($"{script}: {ex.Message}\nin this batch as translated for SQLite:\n{batch}", ex);
                }
            }
        }
        File.Delete(backup);
        File.Move(newBackup, backup);
        File.Move(newMain, main);
        schemas.TryRemove(main, out _);
    }

    /// <summary>Opens the main file with backupschema attached, the T-SQL functions SQLite lacks, and waits on locks.</summary>
    private static SqliteConnection Connect(string main, string backup)
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = main, Pooling = false, DefaultTimeout = 60 }.ToString());
        connection.CreateFunction("getdate", () => DateTime.Now, isDeterministic: false);
        connection.CreateFunction("concat", (object[] args) => string.Concat(args.Select(a => a is DBNull ? "" : Convert.ToString(a, CultureInfo.InvariantCulture))), isDeterministic: true);
        connection.CreateFunction("tsql_bit", (object value) => ColumnTypes.Convert(value, typeof(bool)) is bool b ? (b ? 1L : 0L) : (object)DBNull.Value, isDeterministic: true);
        connection.CreateFunction("tsql_decimal", (object value, long scale) =>
            ColumnTypes.Convert(value, typeof(decimal)) is decimal d ? (double)Math.Round(d, (int)scale, MidpointRounding.AwayFromZero) : (object)DBNull.Value, isDeterministic: true);
        try
        {
            SqlException.Wrap(() =>
            {
                connection.Open();
                Run(connection, $"pragma busy_timeout = 60000; pragma foreign_keys = on; attach database '{backup.Replace("'", "''")}' as backupschema");
                return 0;
            });
        }
        catch
        {
            connection.Dispose();
            throw;
        }
        return connection;
    }

    private static void Run(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}
