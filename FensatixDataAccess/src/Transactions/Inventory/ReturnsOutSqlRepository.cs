/*
 * Records goods sent back to suppliers, with each write running inside one SQL transaction on a
 * single connection and command. SaveAsync inserts the header, then its lines, then moves stock
 * and the supplier balance with sign -1. DeleteAsync copies the rows into backupschema first, then
 * reverses the same moves with sign +1. UpdateAsync undoes the original version and applies the
 * current one. Parameters added in early steps stay on the command and are reused by later ones.
 * GetManyAsync reads the headers, then loads their lines through the same command.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// Goods sent back to suppliers, in returnsout and returnsoutline. The stock goes out at the
/// location and the goods' value comes off what is owed to the supplier. The cart screen lowers the
/// cached stock as items are added, so saving changes the stored balances only.
/// </summary>
public class ReturnsOutSqlRepository : ITransactionRepository<ReturnsOut>
{
    public async Task<FensatixResponse> SaveAsync(ReturnsOut returnsOut)
    {
        // Both checks return before any connection opens, so a rejected return writes nothing. A
        // supplier whose ID is 0 counts the same as no supplier.
        if (returnsOut.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        if (returnsOut.Supplier is null || returnsOut.Supplier.ID == 0) return new FensatixResponse(false, "A Valid Supplier is Required");

        // The connection and command are disposed when the method ends. If an exception leaves the
        // transaction uncommitted, closing the connection rolls it back, so the header, lines,
        // stock and balance change together or not at all.
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        AddHeaderParameters(command, returnsOut);
        // @userass and @sessionID are added here and not in AddHeaderParameters, because the
        // update statement never changes who made the return or in which session.
        command.Parameters.AddWithValue("@userass", returnsOut.AssociatedUser);
        command.Parameters.AddWithValue("@sessionID", returnsOut.sessionID);
        // OUTPUT hands back the new identity and the server-set created time in the same round
        // trip, so no second query is needed.
        command.CommandText = @"INSERT INTO returnsout (userass, sessionID, locationid, transactiondate, note, total, purchaseid, 
                suppid, refundstatus) OUTPUT inserted.id, inserted.created VALUES (@userass, @sessionID, @locationid, 
                @transactiondate, @note, @total, @purchaseid, @suppid, @refundstatus)";
        // The reader must be disposed before the next step, because the command and connection are
        // reused and a connection can hold only one open reader.
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                // The insert yields a single row. Its id becomes the txid that the lines below are
                // written under.
                returnsOut.ID = reader.GetInt32(0);
                returnsOut.Created = reader.GetDateTime(1);
            }
        }

        // @id can only be added once ID is known from the OUTPUT row.
        command.Parameters.AddWithValue("@id", returnsOut.ID);
        await CartLineSql.InsertAsync(command, "returnsoutline", "@id", returnsOut.CartItems);
        // Stock and supplier balance both move with sign -1 here. DeleteAsync and UpdateAsync pass
        // +1 with the same items and total to cancel exactly this step.
        await CartLineSql.MoveStockAsync(command, returnsOut.CartItems, -1);
        await MoveSupplierBalanceAsync(command, returnsOut, -1);

        await transaction.CommitAsync();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Undoes the original return's stock and balance, then applies the current one.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(ReturnsOut originalReturnsOut, ReturnsOut currentReturnsOut)
    {
        // Only the current version is validated; the original is used as it was saved.
        if (currentReturnsOut.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        if (currentReturnsOut.Supplier is null || currentReturnsOut.Supplier.ID == 0) return new FensatixResponse(false, "A Valid Supplier is Required");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        // Only the editable header columns are set, so userass, sessionID and created keep their
        // saved values.
        AddHeaderParameters(command, currentReturnsOut);
        command.Parameters.AddWithValue("@id", currentReturnsOut.ID);
        command.CommandText = @"Update returnsout set transactiondate = @transactiondate, note = @note, total = @total, 
                purchaseid = @purchaseid, suppid = @suppid, refundstatus = @refundstatus where id = @id";
        // An affected count other than 1 means no row has this id. Rolling back here leaves the
        // lines, stock and balances untouched.
        if (await command.ExecuteNonQueryAsync() != 1)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; Return not Found");
        }

        // The old lines are cleared wholesale and rewritten from the current cart, with no
        // diffing.
        command.CommandText = "delete from returnsoutline where txid = @id";
        await command.ExecuteNonQueryAsync();
        // The undo must use the original return. For example, an original total of 300 and a
        // current total of 200 give +300 then -200, a net +100 on the supplier. If the supplier
        // changed, the old one gets +300 and the new one gets -200.
        await CartLineSql.MoveStockAsync(command, originalReturnsOut.CartItems, 1);
        await MoveSupplierBalanceAsync(command, originalReturnsOut, 1);
        await CartLineSql.InsertAsync(command, "returnsoutline", "@id", currentReturnsOut.CartItems);
        await CartLineSql.MoveStockAsync(command, currentReturnsOut.CartItems, -1);
        await MoveSupplierBalanceAsync(command, currentReturnsOut, -1);

        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Backs the return and its lines up into backupschema, brings the stock back and restores the
    /// supplier's balance, then removes the return.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(ReturnsOut returnsOut)
    {
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@id", returnsOut.ID);
        command.Parameters.AddWithValue("@locationid", returnsOut.Location.ID);
        // Falls back to an empty string when the thread has no principal or identity name.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);
        // The backups are copied first, because the deletes that follow remove the rows these
        // selects read. They keep the original id and created value, plus who deleted the return.
        command.CommandText = @"INSERT INTO backupschema.returnsout (id, created, userass, sessionID, locationid, transactiondate, note, 
                total, purchaseid, suppid, refundstatus, deletedbyname, deletedbyid) select id, created, userass, sessionID, locationid, 
                transactiondate, note, total, purchaseid, suppid, refundstatus, @deletedbyname, @deletedbyid from returnsout where id = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = @"INSERT INTO backupschema.returnsoutline (txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice)
                select txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice from returnsoutline where txid = @id";
        await command.ExecuteNonQueryAsync();
        // The lines are removed before the header row they belong to.
        command.CommandText = "delete from returnsoutline where txid = @id";
        await command.ExecuteNonQueryAsync();

        await CartLineSql.MoveStockAsync(command, returnsOut.CartItems, 1);
        // The cached QuantityOnHand is raised only for lines whose item is an Inventory object, so
        // service lines leave the cache alone.
        foreach (ICartItem ct in returnsOut.CartItems.Where(x => x.Item is Core.Inventory))
            Fensatix.DataAccess.Inventory.InventorySqlRepository.AllById[ct.Item.ID].QuantityOnHand += ct.Quantity;
        await MoveSupplierBalanceAsync(command, returnsOut, 1);

        // A SqlException from this delete rolls back the backups, line delete, stock and balance
        // writes, since all of them ran on this transaction.
        command.CommandText = "delete from returnsout where id = @id";
        try
        {
            await command.ExecuteNonQueryAsync();
        }
        catch (SqlException ex)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; " + ex.Message);
        }
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Returns created between the two dates, both ends included, newest first.
    /// </summary>
    public static async Task<List<ReturnsOut>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        // Both bounds are inclusive, so an end date at midnight covers only that instant of its
        // day.
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = connection.CreateCommand();
        await connection.OpenAsync();
        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        command.CommandText = "SELECT * FROM returnsout where created between @startdate and @enddate order by created desc";

        List<ReturnsOut> returns = [];
        // Supplier and location objects come from the AllById caches, keyed by the stored ids. A
        // NULL purchaseid reads back as 0, the value AddHeaderParameters writes as NULL.
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
            while (await reader.ReadAsync())
                returns.Add(new ReturnsOut(SupplierSqlRepository.AllById[reader.GetInt32("suppid")], reader.GetInt32("userass"),
                    BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                    ReferencePurchase = reader["purchaseid"] is DBNull ? 0 : reader.GetInt32("purchaseid"),
                    Status = (RefundStatus)reader.GetInt32("refundstatus"),
                    Saved = true
                });
        // The lines load after the reader is disposed, through the same command, for all returns
        // at once.
        await CartLineSql.LoadAsync(command, "returnsoutline", returns.Cast<InventoryTransaction>().ToList());
        return returns;
    }

    /// <summary>
    /// Shared by SaveAsync and UpdateAsync so both write the header columns the same way. A null
    /// note and a ReferencePurchase of 0 become DBNull, since a plain null value would leave the
    /// parameter unsupplied. RefundStatus is sent as its underlying int, and GetManyAsync casts it
    /// back.
    /// </summary>
    private static void AddHeaderParameters(SqlCommand command, ReturnsOut returnsOut)
    {
        command.Parameters.AddWithValue("@locationid", returnsOut.Location.ID);
        command.Parameters.AddWithValue("@transactiondate", returnsOut.TransactionDate);
        command.Parameters.AddWithValue("@note", returnsOut.Note ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@total", returnsOut.TotalAmount);
        command.Parameters.AddWithValue("@purchaseid", returnsOut.ReferencePurchase == 0 ? DBNull.Value : returnsOut.ReferencePurchase);
        command.Parameters.AddWithValue("@suppid", returnsOut.Supplier.ID);
        command.Parameters.AddWithValue("@refundstatus", returnsOut.Status);
    }

    /// <summary>
    /// Adds sign times the returned goods' value to the supplier's balance, in the database and
    /// cache.
    /// </summary>
    private static async Task MoveSupplierBalanceAsync(SqlCommand command, ReturnsOut returnsOut, int sign)
    {
        // UpdateAsync calls this twice on one command, undo first, with both calls setting the
        // same two parameter names. For example, TotalAmount 250 with sign -1 takes 250 off
        // currentbalance, and the cached supplier then moves by the same amount.
        CartLineSql.Parameter(command, "@balancesuppid", SqlDbType.Int).Value = returnsOut.Supplier.ID;
        CartLineSql.Parameter(command, "@balanceamount", SqlDbType.Decimal).Value = sign * returnsOut.TotalAmount;
        command.CommandText = "Update supplier set currentbalance = currentbalance + @balanceamount where id = @balancesuppid";
        await command.ExecuteNonQueryAsync();
        SupplierSqlRepository.AllById[returnsOut.Supplier.ID].CurrentBalance += sign * returnsOut.TotalAmount;
    }
}
