/*
 * Records, reverses and lists customer receipts in the receipt table. Saving and deleting each
 * open their own connection and transaction and run every statement through one command, so
 * parameters added at the start, such as @custid and @acctid, are still set when WriteSaleAsync
 * and MoveBalancesAsync run their updates later. WriteSaleAsync stores the linked sale's paid
 * amount and status as the object holds them. MoveBalancesAsync moves the amount between the
 * customer's balance and the cash account, both in the database and in the cached AllById entries.
 * GetManyAsync reads receipts back by creation time and attaches their sales afterwards.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Transactions.Inventory;

namespace Fensatix.DataAccess.Transactions.Monetary;

/// <summary>
/// Money received from customers, in the receipt table. A receipt pays its sale, comes off the
/// customer's balance and goes into the cash account, in one transaction with the caches following.
/// </summary>
public class ReceiptSqlRepository : ITransactionRepository<Receipt>
{
    public async Task<FensatixResponse> SaveAsync(Receipt receipt)
    {
        // Only an exact zero is refused here, and the sale check that follows is skipped when the
        // receipt has no sale.
        if (receipt.TotalAmount == 0) return new FensatixResponse(false, "Total Cannot Be Zero!");
        // The receipt has already credited its amount to the sale, so a negative balance means it
        // pays more than the invoice is owed.
        if (receipt.AssociatedSale is not null && receipt.AssociatedSale.Balance < 0)
            return new FensatixResponse(false, "Amount paid cannot be more than invoice total!");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        // The insert and the updates that follow are only committed by the CommitAsync call at the
        // end.
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@acctid", receipt.Account.ID);
        command.Parameters.AddWithValue("@explanation", receipt.Explanation ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@custid", receipt.Customer.ID);
        // A receipt without a sale stores NULL in salesid, and a null explanation is stored as
        // NULL too.
        command.Parameters.AddWithValue("@salesid", receipt.AssociatedSale is null ? DBNull.Value : receipt.AssociatedSale.ID);
        command.Parameters.AddWithValue("@amount", receipt.TotalAmount);
        command.Parameters.AddWithValue("@userass", receipt.AssociatedUser);
        command.Parameters.AddWithValue("@sessionID", receipt.sessionID);
        command.Parameters.AddWithValue("@transactiondate", receipt.TransactionDate);
        command.Parameters.AddWithValue("@locationid", receipt.Location.ID);
        // The output clause returns the new row's id and created time, which the reader below
        // writes back onto the receipt.
        command.CommandText = @"insert into receipt (acctid, explanation, custid, salesid, amount, userass, sessionID, 
                    transactiondate, locationid) output inserted.id, inserted.created values (@acctid, @explanation, @custid, 
                    @salesid, @amount, @userass, @sessionID, @transactiondate, @locationid)";
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                receipt.ID = reader.GetInt32(0);
                receipt.Created = reader.GetDateTime(1);
            }
        }

        // The sale is stored with the AmountPaid and Status it already has, and nothing is written
        // when there is no sale.
        await WriteSaleAsync(command, receipt.AssociatedSale);
        // With sign 1, an amount of 50 takes a customer balance of 200 down to 150 and a cash
        // account of 1000 up to 1050.
        await MoveBalancesAsync(command, receipt, 1);

        await transaction.CommitAsync();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Receipts cannot be edited; callers get a failed response and nothing changes.
    /// </summary>
    public Task<FensatixResponse> UpdateAsync(Receipt originalReceipt, Receipt newReceipt) =>
        Task.FromResult(new FensatixResponse(false, "Action does not apply"));

    /// <summary>
    /// Backs the receipt up into backupschema, takes its amount off the sale, back onto the
    /// customer's balance and out of the cash account, then removes it.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(Receipt receipt)
    {
        // SaveAsync sets the ID from the inserted row, so an ID of 0 means this receipt was never
        // saved.
        if (receipt.ID == 0) return new FensatixResponse(false, "A valid ID is required!");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        // The amount, customer and account reversed below come from this object, not from the
        // stored row, so they must match what was saved.
        command.Parameters.AddWithValue("@id", receipt.ID);
        command.Parameters.AddWithValue("@custid", receipt.Customer.ID);
        command.Parameters.AddWithValue("@acctid", receipt.Account.ID);
        command.Parameters.AddWithValue("@amount", receipt.TotalAmount);
        // The name falls back to an empty string when the thread has no principal or identity.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);
        command.CommandText = @"INSERT INTO backupschema.receipt (id, transactiondate, created, userass, amount, sessionID, locationid, custid, 
                acctid, explanation, salesid, deletedbyname, deletedbyid) select id, transactiondate, created, userass, amount, sessionID, locationid, custid, 
                acctid, explanation, salesid, @deletedbyname, @deletedbyid from receipt where id = @id";
        // No row copied means the receipt is no longer stored, so there is nothing to reverse.
        if (await command.ExecuteNonQueryAsync() != 1)
        {
            await transaction.RollbackAsync();
            return new FensatixResponse(false, "Failure; Receipt not Found");
        }

        // Example: a sale with AmountPaid 100 and a receipt of 40 drops to 60, and if that leaves
        // a positive balance on a Paid sale it goes back to Unpaid.
        if (receipt.AssociatedSale is not null)
        {
            receipt.AssociatedSale.AmountPaid -= receipt.TotalAmount;
            if (receipt.AssociatedSale.Balance > 0 && receipt.AssociatedSale.Status == InvoiceStatus.Paid)
                receipt.AssociatedSale.Status = InvoiceStatus.Unpaid;
            await WriteSaleAsync(command, receipt.AssociatedSale);
        }
        // Sign -1 reverses the save: the amount goes back onto the customer's balance and out of
        // the cash account.
        await MoveBalancesAsync(command, receipt, -1);

        // The row is removed last, after its backup copy and the reversals, all inside the same
        // transaction.
        command.CommandText = "delete from receipt where id = @id";
        try
        {
            await command.ExecuteNonQueryAsync();
        }
        catch (SqlException ex)
        {
            // A failed delete rolls back the backup copy and the sale, customer and account
            // updates, and the server's message goes back to the caller.
            await transaction.RollbackAsync();
            return new FensatixResponse(false, $"Failure; {ex.Message}");
        }
        transaction.Commit();
        return FensatixResponse.Success;
    }

    /// <summary>
    /// Receipts created between the two dates, both ends included, newest first.
    /// </summary>
    public static async Task<List<Receipt>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        List<Receipt> receipts = [];
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await connection.OpenAsync();
        await using SqlCommand command = connection.CreateCommand();
        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        // The filter is on created, not transactiondate, and between includes both ends.
        command.CommandText = @"select id, acctid, explanation, custid, salesid, amount, transactiondate, created, userass, 
                sessionID, locationid from receipt where created between @startdate and @enddate order by created desc";
        // This list is kept in step with receipts: index i holds the sale ID of receipts[i], or
        // null when it has none.
        List<int?> saleIDs = [];
        // The reader is closed before any sale is fetched, because the sales are loaded in the
        // loop after this block, with one RetrieveAsync call per receipt that has a sale.
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
            while (await reader.ReadAsync())
            {
                // Customer, account and location are looked up in the cached AllById collections
                // by their stored IDs, and the sale is passed as null here.
                receipts.Add(new Receipt(reader.GetInt32("userass"), ClientSqlRepository.AllById[reader.GetInt32("custid")],
                    CashAccountSqlRepository.AllById[reader.GetInt32("acctid")], BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")],
                    null, reader.GetDecimal("amount"))
                {
                    Explanation = reader["explanation"] is DBNull ? null : reader.GetString("explanation"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    ID = reader.GetInt32("id"),
                    Saved = true
                });
                saleIDs.Add(reader["salesid"] is DBNull ? null : reader.GetInt32("salesid"));
            }
        // The sale is attached after the amount, so loading does not credit it a second time.
        for (int i = 0; i < receipts.Count; i++)
            if (saleIDs[i] is int saleID)
                receipts[i].AssociatedSale = await SaleSqlRepository.RetrieveAsync(saleID);
        return receipts;
    }

    private static async Task WriteSaleAsync(SqlCommand command, ISale? sale)
    {
        if (sale is null) return;
        // These parameters are set on the shared command before its text is replaced, alongside
        // the ones the caller added earlier.
        CartLineSql.Parameter(command, "@saleid", SqlDbType.Int).Value = sale.ID;
        CartLineSql.Parameter(command, "@saleamountpaid", SqlDbType.Decimal).Value = sale.AmountPaid;
        // Status is an enum value written to the int invoicestatus column.
        CartLineSql.Parameter(command, "@salestatus", SqlDbType.Int).Value = sale.Status;
        command.CommandText = "Update sales set amountpaid = @saleamountpaid, invoicestatus = @salestatus where id = @saleid";
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Takes sign times the amount off the customer's balance and into the cash account.
    /// </summary>
    private static async Task MoveBalancesAsync(SqlCommand command, Receipt receipt, int sign)
    {
        // The same signed value serves both updates: it is subtracted from the customer and added
        // to the cash account.
        CartLineSql.Parameter(command, "@signedamount", SqlDbType.Decimal).Value = sign * receipt.TotalAmount;
        // This also stamps the customer's lastvisit with the server time, on deletes as well as
        // saves, and relies on the caller having added @custid.
        command.CommandText = "Update customer set lastvisit = getdate(), currentbalance = currentbalance - @signedamount where person_id = @custid";
        await command.ExecuteNonQueryAsync();
        // The cached customer is moved by the same signed amount as the database row.
        ClientSqlRepository.AllById[receipt.Customer.ID].CurrentBalance -= sign * receipt.TotalAmount;

        command.CommandText = "Update cashacct set currentbalance = currentbalance + @signedamount where id = @acctid";
        await command.ExecuteNonQueryAsync();
        // The cached cash account follows the same way, and the update above relies on the caller
        // having added @acctid.
        CashAccountSqlRepository.AllById[receipt.Account.ID].CurrentBalance += sign * receipt.TotalAmount;
    }
}
