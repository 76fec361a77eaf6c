/*
 * Reads a SqlDataReader column and returns a caller-supplied default when it holds DBNull; the
 * column-name overload looks up the ordinal and hands off to the index overload.
 */
using Microsoft.Data.SqlClient;

namespace Fensatix.DataAccess.Base.Base;
public static class ReaderExtension
{
    public static T GetValueOrDefault<T>(this SqlDataReader reader, string columnName, T defaultValue = default!)
    {
        int ordinal = reader.GetOrdinal(columnName);
        return reader.GetValueOrDefault(ordinal, defaultValue);
    }

    public static T GetValueOrDefault<T>(this SqlDataReader reader, int columnIndex, T defaultValue = default!)
    {
        return reader.IsDBNull(columnIndex) ? defaultValue : reader.GetFieldValue<T>(columnIndex);
    }
}
