// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Data.SqlClient;

/// <summary>
/// A command's text as SQLite runs it. Code is the same text with string literals replaced by
/// markers and comments removed; it is what the type guessing reads.
/// </summary>
internal sealed record Translated(string Sql, string Code, string[] Parameters);

/// <summary>
/// Rewrites the T-SQL forms SQLite does not take as written. Everything else passes unchanged.
/// Functions the rewritten text relies on (getdate, concat, tsql_bit, tsql_decimal) are registered
/// on each connection.
/// </summary>
internal static class TSql
{
    private const RegexOptions I = RegexOptions.IgnoreCase;
    private static readonly ConcurrentDictionary<string, Translated> cache = new();

    internal static Translated Translate(string tsql) => cache.GetOrAdd(tsql ?? "", text =>
    {
        var literals = new List<string>();
        string code = Rewrite(Mask(text, literals));
        string[] parameters = Regex.Matches(code, @"@\w+").Cast<Match>().Select(m => m.Value).Distinct().ToArray();
        return new Translated(Unmask(code, literals), code, parameters);
    });

    /// <summary>Splits a schema script at its GO lines and translates each batch, DDL included.</summary>
    internal static IEnumerable<string> ScriptBatches(string script)
    {
        foreach (string batch in Regex.Split(script, @"^[ \t]*go[ \t]*\d*[ \t]*;?[ \t]*\r?$", RegexOptions.Multiline | I))
        {
            var literals = new List<string>();
            string code = Mask(batch, literals);
            // T-SQL needs no semicolons between statements; SQLite does.
            code = Regex.Replace(code, @"^(?=[ \t]*(insert|create|alter|drop|delete|declare|exec|print|use|set[ \t]+(identity_insert|ansi_\w+|quoted_identifier|nocount|xact_abort))\b)", ";", RegexOptions.Multiline | I);
            var statements = code.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).Select(Ddl).Where(s => s.Length > 0);
            string sql = Unmask(Rewrite(string.Join(";\n", statements)), literals);
            if (sql.Trim().Length > 0) yield return sql;
        }
    }

    /// <summary>Replaces string literals with markers and drops comments, so rewrites never touch text.</summary>
    private static string Mask(string sql, List<string> literals)
    {
        var sb = new StringBuilder(sql.Length);
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            char next = i + 1 < sql.Length ? sql[i + 1] : '\0';
            if (c == '\'')
            {
                int end = i + 1;
                while (end < sql.Length && !(sql[end] == '\'' && (end + 1 == sql.Length || sql[end + 1] != '\''))) end += sql[end] == '\'' ? 2 : 1;
                end = Math.Min(end, sql.Length - 1);
                literals.Add(sql.Substring(i, end - i + 1));
                sb.Append("'\u0001").Append(literals.Count - 1).Append("\u0001'");
                i = end;
            }
            else if (c == '-' && next == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                sb.Append('\n');
            }
            else if (c == '/' && next == '*')
            {
                int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? sql.Length : end + 1;
                sb.Append(' ');
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    internal static string Mask(string sql) => Mask(sql, new List<string>());

    private static string Unmask(string code, List<string> literals) =>
        Regex.Replace(code, "'\u0001(\\d+)\u0001'", m => literals[int.Parse(m.Groups[1].Value)]);

    /// <summary>The rewrites shared by queries and the schema script.</summary>
    private static string Rewrite(string code)
    {
        code = Regex.Replace(code, "\\bN'(?=\u0001)", "'");
        code = Regex.Replace(code, @"(?:\[dbo\]|\bdbo)\s*\.\s*", "", I);
        code = Regex.Replace(code, @"\binsert\s+(?!into\b)", "insert into ", I);
        code = Regex.Replace(code, @"\bisnull\s*\(", "ifnull(", I);
        code = Regex.Replace(code, @"\bset\s+identity_insert\s+[\w.\[\]]+\s+(?:on|off)\b\s*;?", "", I);
        code = Regex.Replace(code, @"\boffset\s+(@\w+|\d+)\s+rows?\s+fetch\s+(?:next|first)\s+(@\w+|\d+)\s+rows?\s+only\b", "limit $2 offset $1", I);
        code = Regex.Replace(code, @"\(\s*max\s*\)", "", I);

        // cast(x as bit) → tsql_bit(x), cast(x as decimal(p, s)) → tsql_decimal(x, s): SQLite's casts
        // turn 'true' into 0 and keep fractions that SQL Server rounds away
        var cast = new Regex(@"\bcast\s*\(", I);
        for (var m = cast.Match(code); m.Success; m = cast.Match(code, m.Index + 1))
        {
            int close = Close(code, m.Index + m.Length - 1);
            var target = Regex.Match(code.Substring(m.Index + m.Length, Math.Max(0, close - m.Index - m.Length)),
                @"^(.*)\bas\s+(bit|decimal|numeric)\s*(?:\(\s*\d+\s*(?:,\s*(\d+)\s*)?\))?\s*$", I | RegexOptions.Singleline);
            if (close < 0 || !target.Success) continue;
            string call = target.Groups[2].Value.ToLowerInvariant() == "bit" ? $"tsql_bit({target.Groups[1].Value})"
                : $"tsql_decimal({target.Groups[1].Value}, {(target.Groups[3].Success ? target.Groups[3].Value : "0")})";
            code = code.Substring(0, m.Index) + call + code.Substring(close + 1);
        }

        // insert into t (a, b) output inserted.x, inserted.y values (...) → ... values (...) returning x, y
        var output = new Regex(@"\boutput\s+(inserted\.[\w\[\]]+(?:\s*,\s*inserted\.[\w\[\]]+)*)", I);
        for (var m = output.Match(code); m.Success; m = output.Match(code))
        {
            string columns = Regex.Replace(m.Groups[1].Value, @"inserted\.", "", I);
            code = code.Remove(m.Index, m.Length);
            int end = code.IndexOf(';', m.Index);
            code = code.Insert(end < 0 ? code.Length : end, " returning " + columns);
        }
        return code;
    }

    /// <summary>One statement of the schema script, made fit for SQLite (or dropped).</summary>
    private static string Ddl(string statement)
    {
        if (Regex.IsMatch(statement, @"^(create\s+schema|use|print|set|alter\s+table\s+\S+\s+(with\s+(no)?check\s+)?(add\s+constraint|(no)?check\s+constraint))\b", I)) return "";
        statement = Regex.Replace(statement, @"\b(?:non)?clustered\b", "", I);
        statement = Regex.Replace(statement, @"\bwith\s*\(\s*(?:pad_index|statistics_norecompute|ignore_dup_key|allow_row_locks|allow_page_locks|optimize_for_sequential_key|fillfactor|data_compression)\b[^)]*\)", "", I);
        statement = Regex.Replace(statement, @"\b(?:textimage_)?on\s+\[primary\]", "", I);
        statement = Regex.Replace(statement, @"\bdefault\s+(getdate\s*\(\s*\))", "default ($1)", I);
        if (!Regex.IsMatch(statement, @"^create\s+table\b", I)) return statement;

        int open = statement.IndexOf('(');
        int close = statement.LastIndexOf(')');
        if (open < 0 || close < open) return statement;
        var items = SplitTopLevel(statement.Substring(open + 1, close - open - 1), ',').Select(s => s.Trim()).ToList();
        string identity = null;
        for (int i = 0; i < items.Count; i++)
        {
            if (Regex.IsMatch(items[i], @"^(constraint\s+\S+\s+)?(primary\s+key|unique|foreign\s+key|check)\b", I)) continue;
            var m = Regex.Match(items[i], @"^(\[[^\]]+\]|""[^""]+""|\w+)\s+(\[\w+\]|\w+)(\s*\([^)]*\))?(.*)$", RegexOptions.Singleline);
            if (!m.Success) continue;
            string name = m.Groups[1].Value;
            string type = m.Groups[2].Value.Trim('[', ']').ToLowerInvariant();
            string rest = m.Groups[4].Value;
            if (Regex.IsMatch(rest, @"\bidentity\b", I))
            {
                identity = name.Trim('[', ']', '"');
                items[i] = name + " integer primary key autoincrement";
                continue;
            }
            if (type is "decimal" or "numeric" or "money" or "smallmoney") type += " real"; // stored as REAL, so arithmetic stays decimal-like
            if (type.Contains("char") || type.Contains("text") || type == "sysname")
                rest = " collate nocase" + Regex.Replace(rest, @"\bcollate\s+\w+", "", I);
            items[i] = name + " " + type + m.Groups[3].Value + rest;
        }
        if (identity != null)
            items.RemoveAll(s => Regex.IsMatch(s, @"^(constraint\s+\S+\s+)?primary\s+key\s*\(\s*[\[""]?" + Regex.Escape(identity) + @"[\]""]?\s*(asc|desc)?\s*\)$", I));
        return statement.Substring(0, open + 1) + "\n  " + string.Join(",\n  ", items) + "\n)";
    }

    /// <summary>The index of the parenthesis closing the one at start, or -1.</summary>
    internal static int Close(string text, int start)
    {
        int depth = 0;
        for (int i = start; i < text.Length; i++)
        {
            if (text[i] == '(') depth++;
            else if (text[i] == ')' && --depth == 0) return i;
        }
        return -1;
    }

    /// <summary>Splits at separators outside parentheses.</summary>
    internal static List<string> SplitTopLevel(string text, char separator)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '(') depth++;
            else if (text[i] == ')') depth--;
            else if (text[i] == separator && depth == 0)
            {
                parts.Add(text.Substring(start, i - start));
                start = i + 1;
            }
        }
        parts.Add(text.Substring(start));
        return parts;
    }
}
