using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;

namespace Fensatix.DataAccess.Transactions.Inventory;

public static class SivExtension
{
    /// <summary>
    /// Fills a voucher's header from the current row of a siv select and returns the voucher.
    /// </summary>
    public static SIV TakeData(this SIV siv, SqlDataReader reader)
    {
        siv.TransactionDate = reader.GetDateTime("transactiondate");
        siv.Created = reader.GetDateTime("created");
        siv.sessionID = reader.GetInt32("sessionID");
        siv.Note = reader["note"] is DBNull ? null : reader.GetString("note");
        siv.OtherCharges = reader["othercharges"] is DBNull ? 0 : reader.GetDecimal("othercharges");
        siv.Discount = reader["discount"] is DBNull ? 0 : reader.GetDecimal("discount");
        siv.Status = (InvoiceStatus)reader.GetInt32("invoicestatus");
        siv.TotalAmount = reader.GetDecimal("total");
        return siv;
    }
}
