// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

/// <summary>The declared column types of every table and view, main database and backupschema.</summary>
internal sealed class Schema
{
    private readonly Dictionary<string, Dictionary<string, string>> tables = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> anyTable = new(StringComparer.OrdinalIgnoreCase);

    internal static Schema Read(SqliteConnection connection)
    {
        var schema = new Schema();
        foreach (string db in new[] { "main", "backupschema" })
        {
            using var command = connection.CreateCommand();
            command.CommandText = $"select m.name, p.name, p.type from {db}.sqlite_master m join pragma_table_info(m.name, '{db}') p where m.type in ('table', 'view')";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                string table = reader.GetString(0), column = reader.GetString(1), type = reader.GetString(2);
                if (!schema.tables.TryGetValue(table, out var columns)) schema.tables[table] = columns = new(StringComparer.OrdinalIgnoreCase);
                if (!columns.ContainsKey(column)) columns[column] = type;
                if (!schema.anyTable.ContainsKey(column)) schema.anyTable[column] = type;
            }
        }
        return schema;
    }

    /// <summary>The declared type of a column: of the given tables first, then of any table.</summary>
    internal string Find(string column, IEnumerable<string> inTables)
    {
        foreach (string table in inTables)
        {
            if (tables.TryGetValue(table, out var columns) && columns.TryGetValue(column, out var type)) return type;
        }
        return anyTable.TryGetValue(column, out var any) ? any : null;
    }
}

/// <summary>
/// Gives each result column the CLR type SQL Server would: from the column's declared type, or,
/// for a computed column, from its expression in the command text (count → int, sum(x) → type of
/// x, cast(x as T) → T, and so on).
/// </summary>
internal sealed class ColumnTypes
{
    private const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    private static readonly HashSet<string> NotAliases = new(StringComparer.OrdinalIgnoreCase) { "end", "and", "or", "not", "null", "then", "else", "asc", "desc", "distinct", "all" };
    private readonly Schema schema;
    private readonly Dictionary<string, string> tableAliases = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<string>> columnAliases = new(StringComparer.OrdinalIgnoreCase);

    internal ColumnTypes(string code, Schema schema)
    {
        this.schema = schema;
        foreach (Match m in Regex.Matches(code, @"\b(?:from|join|into|update)\s+(?:\[?\w+\]?\s*\.\s*)?\[?(\w+)\]?(?:\s+(?:as\s+)?(?!(?:on|where|inner|left|right|full|cross|join|group|order|union|set|values|select|limit|having|returning)\b)(\w+))?", I))
        {
            tableAliases[m.Groups[1].Value] = m.Groups[1].Value;
            if (m.Groups[2].Success) tableAliases[m.Groups[2].Value] = m.Groups[1].Value;
        }
        foreach (Match m in Regex.Matches(code, @"\bselect\b", I))
        {
            foreach (string item in TSql.SplitTopLevel(SelectList(code, m.Index + 6), ','))
            {
                var alias = Regex.Match(Regex.Replace(item, @"^\s*(distinct|all)\s+", "", I), @"^\s*(.*?[^\s.])\s+(?:as\s+)?(\[[^\]]+\]|""[^""]+""|[A-Za-z_]\w*)\s*$", I);
                string name = alias.Groups[2].Value.Trim('[', ']', '"');
                if (!alias.Success || NotAliases.Contains(name)) continue;
                if (!columnAliases.TryGetValue(name, out var list)) columnAliases[name] = list = new List<string>();
                list.Add(alias.Groups[1].Value);
            }
        }
    }

    /// <summary>The type for a column that has no declared type, from its name (an alias or the expression itself).</summary>
    internal Type Guess(string columnName) => Alias(columnName, null, 0) ?? Expression(TSql.Mask(columnName), 0);

    private Type Alias(string name, string expression, int depth)
    {
        if (!columnAliases.TryGetValue(name, out var expressions)) return null;
        foreach (string aliased in expressions.Where(x => x.Trim() != expression))
            if (Expression(aliased, depth + 1) is Type type) return type;
        return null;
    }

    private static string SelectList(string code, int start)
    {
        int depth = 0, i = start;
        for (; i < code.Length; i++)
        {
            char c = code[i];
            if (c == '[') i = Math.Max(i, code.IndexOf(']', i));
            else if (c == '(') depth++;
            else if (c == ')' && depth-- == 0) break;
            else if (c == ';' && depth == 0) break;
            else if (depth == 0 && char.IsLetter(c) && !char.IsLetterOrDigit(code[i - 1]) && code[i - 1] != '_' &&
                Regex.IsMatch(code.Substring(i, Math.Min(12, code.Length - i)), @"^(from|union|except|intersect|where|order|group|limit)\b", RegexOptions.IgnoreCase)) break;
        }
        return code.Substring(start, i - start);
    }

    private Type Expression(string e, int depth)
    {
        e = e.Trim();
        if (e.Length == 0 || depth > 12) return null;
        if (e[0] == '(' && TSql.Close(e, 0) == e.Length - 1) return Expression(e.Substring(1, e.Length - 2), depth + 1);
        if (e[0] == '-' || e[0] == '+') return Expression(e.Substring(1), depth + 1);
        if (e[0] == '\'') return typeof(string);
        // An integer literal is always typed int here, even past the int range, where SQL Server
        // types such a literal as numeric and its client reads it as decimal.
        if (Regex.IsMatch(e, @"^\d+$")) return typeof(int);
        if (Regex.IsMatch(e, @"^\d*\.\d+$")) return typeof(decimal);

        var parts = Operands(e);
        if (parts.Count > 1)
        {
            var types = parts.Select(p => Expression(p, depth + 1)).ToList();
            if (e.Contains("||") || types.Contains(typeof(string))) return typeof(string);
            foreach (var t in new[] { typeof(DateTime), typeof(decimal), typeof(double), typeof(float), typeof(long), typeof(int) })
                if (types.Contains(t)) return t;
            return null;
        }

        var call = Regex.Match(e, @"^(\w+)\s*\(", I);
        if (call.Success)
        {
            int close = TSql.Close(e, call.Length - 1);
            string rest = close < 0 ? "" : e.Substring(close + 1);
            if (close < 0 || !Regex.IsMatch(rest, @"^\s*(over\s*\(.*\))?\s*$", I)) return null;
            var args = TSql.SplitTopLevel(e.Substring(call.Length, close - call.Length), ',');
            switch (call.Groups[1].Value.ToLowerInvariant())
            {
                case "count": return typeof(int);
                case "tsql_bit": return typeof(bool);
                case "tsql_decimal": return typeof(decimal);
                case "count_big": case "row_number": case "rank": case "dense_rank": case "ntile": return typeof(long);
                case "sum": case "min": case "max": case "avg": case "abs": case "round":
                case "ifnull": case "coalesce": case "nullif": case "lag": case "lead": case "first_value": case "last_value":
                    return Expression(Regex.Replace(args[0], @"^\s*distinct\s+", "", I), depth + 1);
                case "iif": return args.Count == 3 ? Expression(args[1], depth + 1) ?? Expression(args[2], depth + 1) : null;
                case "cast":
                    var target = Regex.Match(args[0], @"\bas\s+([a-z]+)\s*(\(.*\))?\s*$", I);
                    return target.Success ? FromDeclared(target.Groups[1].Value) : null;
                case "concat": case "upper": case "lower": case "ltrim": case "rtrim": case "trim": case "replace": case "substr": return typeof(string);
                case "getdate": return typeof(DateTime);
                default: return null;
            }
        }

        var caseThen = Regex.Match(e, @"^case\b.*?\bthen\b(.*?)\b(when|else|end)\b", I);
        if (caseThen.Success) return Expression(caseThen.Groups[1].Value, depth + 1);

        var column = Regex.Match(e, @"^(?:(\[[^\]]+\]|\w+)\s*\.\s*)?(\[[^\]]+\]|\w+)$");
        if (!column.Success) return null;
        string name = column.Groups[2].Value.Trim('[', ']');
        string qualifier = column.Groups[1].Value.Trim('[', ']');
        if (qualifier.Length > 0 && tableAliases.TryGetValue(qualifier, out var table))
            return FromDeclared(schema.Find(name, new[] { table }));
        return Alias(name, e, depth) ?? FromDeclared(schema.Find(name, tableAliases.Values));
    }

    /// <summary>Splits at the binary arithmetic operators outside parentheses.</summary>
    private static List<string> Operands(string e)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        char previous = ' ';
        for (int i = 0; i < e.Length; i++)
        {
            char c = e[i];
            if (c == '(') depth++;
            else if (c == ')') depth--;
            if (depth == 0 && "+-*/%|".IndexOf(c) >= 0 && (char.IsLetterOrDigit(previous) || previous is '_' or ')' or ']' or '\''))
            {
                parts.Add(e.Substring(start, i - start));
                start = i + (c == '|' && i + 1 < e.Length && e[i + 1] == '|' ? 2 : 1);
            }
            if (!char.IsWhiteSpace(c)) previous = c;
        }
        parts.Add(e.Substring(start));
        return parts;
    }

    /// <summary>The CLR type SQL Server gives a column of the declared type, or null when unknown.</summary>
    internal static Type FromDeclared(string declared)
    {
        if (declared == null) return null;
        string t = declared.ToLowerInvariant();
        if (t.IndexOf('(') is int p && p >= 0) t = t.Substring(0, p);
        t = t.Trim();
        if (t.StartsWith("decimal") || t.StartsWith("numeric") || t.StartsWith("money") || t.StartsWith("smallmoney")) return typeof(decimal);
        if (t == "bigint") return typeof(long);
        if (t == "smallint") return typeof(short);
        if (t == "tinyint") return typeof(byte);
        if (t.Contains("int")) return typeof(int);
        if (t == "bit") return typeof(bool);
        if (t == "real") return typeof(float);
        if (t.StartsWith("float") || t.StartsWith("double")) return typeof(double);
        // A declared datetimeoffset starts with date and so comes back as DateTime here, where SQL
        // Server's client gives DateTimeOffset; a declared time matches nothing and gives no type,
        // where that client gives TimeSpan.
        if (t.StartsWith("date") || t.EndsWith("datetime")) return typeof(DateTime);
        if (t.Contains("char") || t.Contains("text") || t == "sysname") return typeof(string);
        if (t.Contains("binary") || t == "blob") return typeof(byte[]);
        // A declared uniqueidentifier also falls through to null here, so its value comes back as
        // SQLite stored it, where SQL Server's client reads such a column as Guid.
        return null;
    }

    /// <summary>A value as SQLite stored it, converted to the column's CLR type.</summary>
    internal static object Convert(object raw, Type type)
    {
        if (raw == null || raw is DBNull) return DBNull.Value;
        if (type == null || raw.GetType() == type || type == typeof(object)) return raw;
        try
        {
            if (raw is string s)
            {
                if (type == typeof(bool))
                {
                    string b = s.Trim().ToLowerInvariant();
                    return b is "1" or "true" ? true : b is "0" or "false" ? false : throw new FormatException();
                }
                if (type == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
                if (type == typeof(decimal)) return decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool)) return System.Convert.ToDouble(raw, CultureInfo.InvariantCulture) != 0;
            if (type == typeof(string) && raw is byte[] bytes) return System.Text.Encoding.UTF8.GetString(bytes);
            return System.Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            throw new SqlException($"Conversion failed when converting the value '{raw}' to data type {Name(type)}.", ex);
        }
    }

    /// <summary>The SQL Server name of the type a column comes back as.</summary>
    internal static string Name(Type type) =>
        type == typeof(int) ? "int" : type == typeof(long) ? "bigint" : type == typeof(short) ? "smallint" : type == typeof(byte) ? "tinyint" :
        type == typeof(bool) ? "bit" : type == typeof(decimal) ? "decimal" : type == typeof(double) ? "float" : type == typeof(float) ? "real" :
        type == typeof(DateTime) ? "datetime" : type == typeof(byte[]) ? "varbinary" : type == typeof(string) ? "nvarchar" : "sql_variant";
}
