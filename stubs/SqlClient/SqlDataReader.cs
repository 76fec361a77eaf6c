// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

/// <summary>
/// Reads SQLite's rows with the CLR types SQL Server would give them (see ColumnTypes). Names are
/// found case-insensitively; the typed getters are as strict as SQL Server's (GetInt32 on a
/// decimal column throws InvalidCastException, on NULL SqlNullValueException).
/// </summary>
public sealed class SqlDataReader : DbDataReader
{
    private static readonly HashSet<string> StorageClasses = new() { "INTEGER", "REAL", "TEXT", "BLOB" };
    private readonly SqliteDataReader inner;
    private readonly SqliteCommand command;
    private readonly string code;
    private readonly Schema schema;
    private ColumnTypes guesser;
    private Type[] types;
    private bool onRow;

    internal SqlDataReader(SqliteDataReader inner, SqliteCommand command, string code, Schema schema)
    {
        this.inner = inner;
        this.command = command;
        this.code = code;
        this.schema = schema;
    }

    public override int FieldCount => inner.FieldCount;
    public override bool HasRows => inner.HasRows;
    public override bool IsClosed => inner.IsClosed;
    public override int RecordsAffected => inner.RecordsAffected;
    public override int Depth => 0;
    public override object this[int ordinal] => GetValue(ordinal);
    public override object this[string name] => GetValue(GetOrdinal(name));
    public override bool Read() => onRow = SqlException.Wrap(inner.Read);

    public override bool NextResult()
    {
        types = null;
        onRow = false;
        return SqlException.Wrap(inner.NextResult);
    }

    public override string GetName(int ordinal) => inner.GetName(ordinal);

    public override int GetOrdinal(string name)
    {
        for (int i = 0; i < FieldCount; i++)
            if (GetName(i) == name) return i;
        for (int i = 0; i < FieldCount; i++)
            if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
        throw new IndexOutOfRangeException(name);
    }

    public override Type GetFieldType(int ordinal) => TypeOf(ordinal);
    public override string GetDataTypeName(int ordinal) => ColumnTypes.Name(TypeOf(ordinal));
    public override object GetValue(int ordinal) => ColumnTypes.Convert(inner.GetValue(ordinal), TypeOf(ordinal));

    public override int GetValues(object[] values)
    {
        int count = Math.Min(values.Length, FieldCount);
        for (int i = 0; i < count; i++) values[i] = GetValue(i);
        return count;
    }

    public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
    public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
    public override byte GetByte(int ordinal) => Get<byte>(ordinal);
    public override char GetChar(int ordinal) => Get<string>(ordinal)[0];
    public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
    public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
    public override double GetDouble(int ordinal) => Get<double>(ordinal);
    public override float GetFloat(int ordinal) => Get<float>(ordinal);
    public override Guid GetGuid(int ordinal) => Guid.Parse(Get<string>(ordinal));
    public override short GetInt16(int ordinal) => Get<short>(ordinal);
    public override int GetInt32(int ordinal) => Get<int>(ordinal);
    public override long GetInt64(int ordinal) => Get<long>(ordinal);
    public override string GetString(int ordinal) => Get<string>(ordinal);
    /// <summary>
    /// GetBytes and GetChars always throw NotSupportedException in this stub, unlike SqlClient,
    /// which copies the column's bytes or characters into the buffer and returns how many it
    /// copied.
    /// </summary>
    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
    public override IEnumerator GetEnumerator() => new DbEnumerator(this);

    /// <summary>None: DataTable.Load then takes the columns from GetName and GetFieldType.</summary>
    public override DataTable GetSchemaTable() => null;
    public override void Close() => inner.Close();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Disposing the reader also disposes the SqliteCommand that SqlCommand built for it,
            // which SqlClient's reader does not do.
            inner.Dispose();
            command.Dispose();
        }
        base.Dispose(disposing);
    }

    private T Get<T>(int ordinal)
    {
        object value = GetValue(ordinal);
        return value is DBNull ? throw new SqlNullValueException() : (T)value;
    }

    /// <summary>
    /// A column's type: its declared type, else the type its expression has on SQL Server, else
    /// (until a row is read, object) the storage class of the first row's value, REAL as decimal.
    /// </summary>
    private Type TypeOf(int ordinal)
    {
        types ??= new Type[FieldCount];
        if (types[ordinal] != null) return types[ordinal];
        string declared = inner.GetDataTypeName(ordinal);
        Type type = StorageClasses.Contains(declared) ? (guesser ??= new ColumnTypes(code, schema)).Guess(GetName(ordinal)) : ColumnTypes.FromDeclared(declared);
        if (type == null && !onRow) return typeof(object);
        if (type == null)
        {
            object raw = inner.GetValue(ordinal);
            type = raw is long l ? (l is >= int.MinValue and <= int.MaxValue ? typeof(int) : typeof(long)) : raw is double ? typeof(decimal) : raw is DBNull ? typeof(object) : raw.GetType();
            if (type == typeof(object)) return type;
        }
        return types[ordinal] = type;
    }
}
