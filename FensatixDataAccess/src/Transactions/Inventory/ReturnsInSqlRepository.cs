/*
 * Saves, updates, deletes and reads customer returns, with each write running in one SQL
 * transaction on one command. A save inserts the header, reads back its new ID, then writes the
 * lines, raises stock at the location and takes the refund still owed off the customer's balance.
 * An update reverses the original's stock and balance before applying the edited return. A delete
 * copies the rows into backupschema before reversing and removing them. Balance changes are
 * mirrored into the ClientSqlRepository cache as they are made.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// Goods customers bring back, in returnsin and returnsinline. The stock comes back in at the
/// location and the refund still owed comes off the customer's balance. The cart screen raises the
/// cached stock as items are added, so saving changes the stored balances only.
/// </summary>
public class ReturnsInSqlRepository : ITransactionRepository<ReturnsIn>
{
    public async Task<FensatixResponse> SaveAsync(ReturnsIn returnsIn)
    {
        // Both checks run before any connection opens, so a rejected return touches nothing.
        if (returnsIn.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        if (returnsIn.Customer is null || returnsIn.Customer.ID == 0) return new FensatixResponse(false, "A Valid Customer is Required");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        // Every statement below shares this transaction through the one command, so the return,
        // its lines, the stock and the balance commit together.
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        // AddHeaderParameters supplies @locationid, which MoveStockAsync later needs on the same
        // command.
        AddHeaderParameters(command, returnsIn);
        command.Parameters.AddWithValue("@userass", returnsIn.AssociatedUser);
        command.Parameters.AddWithValue("@sessionID", returnsIn.sessionID);
        command.CommandText = @"INSERT INTO returnsin (userass, sessionID, locationid, transactiondate, note, discount, othercharges, 
                total, amountpaid, salesid, custid, refundstatus) OUTPUT inserted.id, inserted.created 
                VALUES (@userass, @sessionID, @locationid, @transactiondate, @note, @discount, @othercharges, 
                @total, @amountpaid, @salesid, @custid, @refundstatus)";
        // OUTPUT returns one row with the new identity and the server's created time, and both are
        // copied onto the object.
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                returnsIn.ID = reader.GetInt32(0);
                returnsIn.Created = reader.GetDateTime(1);
            }
        }

        // @id is added only now because the ID exists only after the insert; the line inserts use
        // it as their txid.
        command.Parameters.AddWithValue("@id", returnsIn.ID);
        await CartLineSql.InsertAsync(command, "returnsinline", "@id", returnsIn.CartItems);
        await CartLineSql.MoveStockAsync(command, returnsIn.CartItems, 1);
        // A sign of -1 takes the refund still owed off the customer's balance, in the database and
        // in the cached client.
        await MoveCustomerBalanceAsync(command, returnsIn, -1);

        await transaction.CommitAsync();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Undoes the original return's stock and balance, then applies the current one.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(ReturnsIn originalReturnsIn, ReturnsIn currentReturnsIn)
    {
        if (currentReturnsIn.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        if (currentReturnsIn.Customer is null || currentReturnsIn.Customer.ID == 0) return new FensatixResponse(false, "A Valid Customer is Required");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        AddHeaderParameters(command, currentReturnsIn);
        command.Parameters.AddWithValue("@id", currentReturnsIn.ID);
        command.CommandText = @"Update returnsin set transactiondate = @transactiondate, note = @note, discount = @discount, 
                othercharges = @othercharges, total = @total, amountpaid = @amountpaid, salesid = @salesid, custid = @custid, 
                refundstatus = @refundstatus where id = @id";
        // Unless exactly one row was updated, the transaction is rolled back before any lines,
        // stock or balances are touched, and a failure is returned.
        if (await command.ExecuteNonQueryAsync() != 1)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; Return not Found");
        }

        // Lines are replaced wholesale rather than matched, so added, removed and edited lines are
        // all handled the same way.
        command.CommandText = "delete from returnsinline where txid = @id";
        await command.ExecuteNonQueryAsync();
        // The original is reversed first, then the edited return is applied. If the original
        // refund owed was 50 and the edited one is 30, the balance gets +50 and then -30, a net
        // +20. Stock likewise comes out by the old quantities and goes back in by the new ones.
        await CartLineSql.MoveStockAsync(command, originalReturnsIn.CartItems, -1);
        await MoveCustomerBalanceAsync(command, originalReturnsIn, 1);
        await CartLineSql.InsertAsync(command, "returnsinline", "@id", currentReturnsIn.CartItems);
        await CartLineSql.MoveStockAsync(command, currentReturnsIn.CartItems, 1);
        await MoveCustomerBalanceAsync(command, currentReturnsIn, -1);

        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Backs the return and its lines up into backupschema, takes the stock back out and restores
    /// the customer's balance, then removes the return.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(ReturnsIn returnsIn)
    {
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        // @locationid is added here by hand because this path does not call AddHeaderParameters,
        // and MoveStockAsync needs it.
        command.Parameters.AddWithValue("@id", returnsIn.ID);
        command.Parameters.AddWithValue("@locationid", returnsIn.Location.ID);
        // The deleter's name comes from the thread's principal, or is empty when none is set; the
        // ID comes from the current session's user.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);
        // The backups are copied before any delete so the copies hold the rows as they stood.
        command.CommandText = @"INSERT INTO backupschema.returnsin (id, created, userass, sessionID, locationid, transactiondate, note, discount, 
                othercharges, total, amountpaid, salesid, custid, refundstatus, deletedbyname, deletedbyid) select id, created, userass, 
                sessionID, locationid, transactiondate, note, discount, othercharges, total, amountpaid, salesid, custid, refundstatus, 
                @deletedbyname, @deletedbyid from returnsin where id = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = @"INSERT INTO backupschema.returnsinline (txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice)
                select txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice from returnsinline where txid = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "delete from returnsinline where txid = @id";
        await command.ExecuteNonQueryAsync();

        await CartLineSql.MoveStockAsync(command, returnsIn.CartItems, -1);
        // Unlike save and update, delete also lowers each cached inventory batch by its line
        // quantity, so every stocked item must be in InventorySqlRepository's cache.
        foreach (ICartItem ct in returnsIn.CartItems.Where(x => x.Item is Core.Inventory))
            Fensatix.DataAccess.Inventory.InventorySqlRepository.AllById[ct.Item.ID].QuantityOnHand -= ct.Quantity;
        await MoveCustomerBalanceAsync(command, returnsIn, 1);

        command.CommandText = "delete from returnsin where id = @id";
        // A SqlException on this last delete rolls back everything in the transaction, including
        // the backups and the stock and balance updates, and its message is returned.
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

    public static async Task<ReturnsIn> RetrieveAsync(int id)
    {
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = connection.CreateCommand();
        await connection.OpenAsync();
        command.Parameters.AddWithValue("@id", id);
        command.CommandText = "SELECT * FROM returnsin where id = @id";
        // The result is null when no return has that ID.
        return (await ReadAsync(command)).FirstOrDefault();
    }

    /// <summary>
    /// Returns created between the two dates, both ends included, newest first.
    /// </summary>
    public static async Task<List<ReturnsIn>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = connection.CreateCommand();
        await connection.OpenAsync();
        // BETWEEN includes both ends, and the filter is on created, not on transactiondate.
        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        command.CommandText = "SELECT * FROM returnsin where created between @startdate and @enddate order by created desc";
        return await ReadAsync(command);
    }

    private static void AddHeaderParameters(SqlCommand command, ReturnsIn returnsIn)
    {
        command.Parameters.AddWithValue("@locationid", returnsIn.Location.ID);
        command.Parameters.AddWithValue("@transactiondate", returnsIn.TransactionDate);
        command.Parameters.AddWithValue("@note", returnsIn.Note ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@discount", returnsIn.Discount);
        command.Parameters.AddWithValue("@othercharges", returnsIn.OtherCharges);
        command.Parameters.AddWithValue("@total", returnsIn.TotalAmount);
        command.Parameters.AddWithValue("@amountpaid", returnsIn.AmountPaid);
        // A ReferenceSale of 0 is stored as NULL, and ReadAsync turns NULL back into 0.
        command.Parameters.AddWithValue("@salesid", returnsIn.ReferenceSale == 0 ? DBNull.Value : returnsIn.ReferenceSale);
        command.Parameters.AddWithValue("@custid", returnsIn.Customer.ID);
        command.Parameters.AddWithValue("@refundstatus", returnsIn.Status);
    }

    /// <summary>
    /// Adds sign times the refund still owed to the customer's balance, in the database and cache.
    /// </summary>
    private static async Task MoveCustomerBalanceAsync(SqlCommand command, ReturnsIn returnsIn, int sign)
    {
        // Parameter reuses both parameters when they are present, so the undo-and-apply calls in
        // UpdateAsync can run on one command.
        CartLineSql.Parameter(command, "@balancecustid", SqlDbType.Int).Value = returnsIn.Customer.ID;
        CartLineSql.Parameter(command, "@balanceamount", SqlDbType.Decimal).Value = sign * returnsIn.Balance;
        command.CommandText = "Update customer set currentbalance = currentbalance + @balanceamount where person_id = @balancecustid";
        await command.ExecuteNonQueryAsync();
        // The customer must be in ClientSqlRepository's cache; the cached balance moves by the
        // same amount as the stored one.
        ClientSqlRepository.AllById[returnsIn.Customer.ID].CurrentBalance += sign * returnsIn.Balance;
    }

    private static async Task<List<ReturnsIn>> ReadAsync(SqlCommand command)
    {
        List<ReturnsIn> returns = [];
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
            while (await reader.ReadAsync())
                returns.Add(new ReturnsIn(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"),
                    BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                    Discount = reader.GetDecimal("discount"),
                    OtherCharges = reader.GetDecimal("othercharges"),
                    AmountPaid = reader.GetDecimal("amountpaid"),
                    ReferenceSale = reader["salesid"] is DBNull ? 0 : reader.GetInt32("salesid"),
                    Status = (RefundStatus)reader.GetInt32("refundstatus"),
                    Saved = true
                });
        // The reader is closed by now, so the same command can load the lines, and LoadAsync
        // reuses @id when the retrieve query has added it.
        await CartLineSql.LoadAsync(command, "returnsinline", returns.Cast<InventoryTransaction>().ToList());
        return returns;
    }
}
