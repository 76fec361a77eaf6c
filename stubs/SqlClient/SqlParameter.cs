// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

/// <summary>A named value sent with a command. SqlDbType is kept but SQLite binds by the value's own type.</summary>
public sealed class SqlParameter : DbParameter
{
    private string name = "";

    public SqlParameter() { }

    public SqlParameter(string parameterName, object value)
    {
        ParameterName = parameterName;
        Value = value;
    }

    public SqlParameter(string parameterName, SqlDbType dbType)
    {
        ParameterName = parameterName;
        SqlDbType = dbType;
    }

    /// <summary>
    /// SqlDbType and DbType are stored separately and neither follows Value, unlike SqlClient,
    /// where setting one also sets the other and an unset type is inferred from Value.
    /// </summary>
    public SqlDbType SqlDbType { get; set; } = SqlDbType.NVarChar;
    public override DbType DbType { get; set; } = DbType.String;
    /// <summary>
    /// Direction is kept but ignored: SqlCommand binds only the value, and nothing is written back
    /// after a run, unlike SqlClient's Output and ReturnValue parameters.
    /// </summary>
    public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    public override bool IsNullable { get; set; }
    public override string ParameterName { get => name; set => name = value ?? ""; }
    public override int Size { get; set; }
    public override string SourceColumn { get; set; } = "";
    public override bool SourceColumnNullMapping { get; set; }
    public override object Value { get; set; }
    public override void ResetDbType() => DbType = DbType.String;

    /// <summary>The value as SQLite should store it: decimals as REAL, flags as 0/1, enums as their number, null as NULL.</summary>
    internal object SqliteValue() => Value switch
    {
        null or DBNull => DBNull.Value,
        Enum e => Convert.ToInt64(e),
        decimal d => (double)d,
        bool b => b ? 1L : 0L,
        float f => (double)f,
        char c => c.ToString(),
        _ => Value,
    };
}

/// <summary>The parameters of a command. Names match case-insensitively, with or without the leading @.</summary>
public sealed class SqlParameterCollection : DbParameterCollection
{
    private readonly List<SqlParameter> items = new();

    public override int Count => items.Count;
    public override object SyncRoot => items;
    public new SqlParameter this[int index] { get => items[index]; set => items[index] = value; }

    public new SqlParameter this[string parameterName]
    {
        get => items[IndexOfOrThrow(parameterName)];
        set => items[IndexOfOrThrow(parameterName)] = value;
    }

    /// <summary>
    /// Added without checks, so a null goes in as is, where SqlClient throws ArgumentNullException.
    /// </summary>
    public SqlParameter Add(SqlParameter value)
    {
        items.Add(value);
        return value;
    }

    public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));
    public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, value));

    public override int Add(object value)
    {
        items.Add((SqlParameter)value);
        return items.Count - 1;
    }

    public override void AddRange(Array values)
    {
        foreach (object value in values) Add(value);
    }

    public override void Clear() => items.Clear();
    public override bool Contains(object value) => items.Contains(value as SqlParameter);
    public override bool Contains(string value) => IndexOf(value) >= 0;
    public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    public override IEnumerator GetEnumerator() => items.GetEnumerator();
    public override int IndexOf(object value) => items.IndexOf(value as SqlParameter);

    public override int IndexOf(string parameterName) =>
        items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), parameterName?.TrimStart('@'), StringComparison.OrdinalIgnoreCase));

    public override void Insert(int index, object value) => items.Insert(index, (SqlParameter)value);
    public override void Remove(object value) => items.Remove(value as SqlParameter);
    public override void RemoveAt(int index) => items.RemoveAt(index);
    public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOfOrThrow(parameterName));
    protected override DbParameter GetParameter(int index) => items[index];
    protected override DbParameter GetParameter(string parameterName) => items[IndexOfOrThrow(parameterName)];
    protected override void SetParameter(int index, DbParameter value) => items[index] = (SqlParameter)value;
    protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOfOrThrow(parameterName)] = (SqlParameter)value;

    private int IndexOfOrThrow(string parameterName)
    {
        int index = IndexOf(parameterName);
        return index >= 0 ? index : throw new IndexOutOfRangeException($"An SqlParameter with ParameterName '{parameterName}' is not contained by this SqlParameterCollection.");
    }
}
