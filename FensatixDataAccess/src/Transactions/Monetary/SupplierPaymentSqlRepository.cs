/*
 * Stores, loads, lists and deletes supplier payments in the SQL payment table, keeping supplier
 * and cash account balances in step both in the database and in the AllById caches of
 * SupplierSqlRepository and CashAccountSqlRepository. SaveAsync inserts the payment, writes the
 * linked purchase's paid amount and status, and subtracts the amount from both balances inside one
 * transaction. DeleteAsync first copies the row to backupschema.payment, then adds the amount back
 * to both balances and takes it off the purchase, in one transaction. RetrieveAsync and
 * GetManyAsync rebuild payments by resolving supplier, account and location from those caches and
 * loading any purchase through PurchaseSqlRepository.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Transactions.Inventory;
using System.Threading;

namespace Fensatix.DataAccess.Transactions.Monetary;
public class SupplierPaymentSqlRepository : ITransactionRepository<SupplierPayment>
{
    public static async Task<SupplierPayment> RetrieveAsync(int id)
    {
        // An id of 0 is treated as no id and throws instead of querying.
        if (id == 0)
            throw new ArgumentNullException(nameof(id));
        SupplierPayment? supplierPayment = null;
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        command.CommandText = @"select acctid, explanation, suppid, purchid, amount, created, userass, returnid, locationID from payment
                    where id = @par1";
        command.Parameters.AddWithValue("@par1", id);
        SqlDataReader reader = await command.ExecuteReaderAsync();
        // With no matching row this throws rather than returning null.
        if (!reader.HasRows)
            throw new Exception("Item not Found in Db");
        while (await reader.ReadAsync())
        {
            // Ordinals follow the select list: 6 is userass, 2 suppid, 0 acctid, 8 locationID, 3
            // purchid, 4 amount, 5 created.
            int userid = reader.GetInt32(6);
            ISupplier supplier = SupplierSqlRepository.AllById[reader.GetInt32(2)];
            CashAccount account = CashAccountSqlRepository.AllById[reader.GetInt32(0)];
            IBusinessLocation location = BusinessLocationSqlRepository.AllById[reader.GetInt32(8)];
            // A payment saved without a purchase has a null purchid and is loaded with no purchase.
            Purchase? purchase = reader[3] is DBNull ? null : await PurchaseSqlRepository.RetrieveAsync(reader.GetInt32(3));
            supplierPayment = new(userid,supplier, account, location, purchase,reader.GetDecimal(4), "Reprint");
            // A null explanation in the database stays null, even though the nullable warning is
            // suppressed.
            supplierPayment.Explanation = reader[1] is DBNull ? null! : reader.GetString(1);
            supplierPayment.Created = reader.GetDateTime(5);
            // ID comes from the argument and TypeInfo is fixed here, since neither is read from
            // the row.
            supplierPayment.ID = id;
            supplierPayment.TypeInfo = new("Supplier Payment", "Payment", "PAY");
        }
        await reader.CloseAsync();
        // With one row per id the loop runs once, so the single payment built there is returned.
        return supplierPayment;
    }
    public async Task<FensatixResponse> DeleteAsync(SupplierPayment payment)
    {
        if (payment.ID == 0)
            return new(false, "A valid ID is required!");
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        // Every statement below runs in this one transaction and shares one parameter collection,
        // so parameters added earlier stay available to later statements.
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@id", payment.ID);
        // Falls back to an empty string when the thread has no principal or identity name.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);
        command.CommandText = @"INSERT INTO backupschema.payment (id, acctid, explanation, suppid, purchid, amount, created, 
                userass, sessionid, locationid, transactiondate, deletedbyname, deletedbyid) select id, acctid, explanation, suppid, purchid, amount, created, 
                userass, sessionid, locationid, transactiondate, @deletedbyname, @deletedbyid from payment where id = @id";
        // No row copied means the payment is no longer stored, so there is nothing to reverse.
        if (await command.ExecuteNonQueryAsync() != 1)
        {
            // Rolls back before returning so nothing written in this transaction is kept.
            transaction.Rollback();
            return new(false, "Failure; Payment not Found");
        }

        // Deleting reverses the save: supplier and cash account balances go back up by the payment
        // amount, and the amount comes off the purchase it paid, which is then no longer Paid.
        command.Parameters.AddWithValue("@suppid", payment.Supplier.ID);
        command.Parameters.AddWithValue("@amount", payment.TotalAmount);
        // With no purchase @purchid is NULL, and under standard SQL comparison "where id = NULL"
        // matches no row, so the purchase update changes nothing. Example: a 200 payment on a
        // purchase with amountpaid 500 and status Paid leaves amountpaid 300 and status Unpaid;
        // any other status is kept.
        command.Parameters.AddWithValue("@purchid", payment.Purchase == null ? DBNull.Value : payment.Purchase.ID);
        command.Parameters.AddWithValue("@paid", InvoiceStatus.Paid);
        command.Parameters.AddWithValue("@unpaid", InvoiceStatus.Unpaid);
        command.CommandText = @"Update purchase set amountpaid = amountpaid - @amount, 
                invoicestatus = case when invoicestatus = @paid then @unpaid else invoicestatus end where id = @purchid";
        await command.ExecuteNonQueryAsync();
        command.CommandText = @"Update supplier set currentbalance = currentbalance + @amount where id = @suppid";
        await command.ExecuteNonQueryAsync();
        // The cached supplier is adjusted after its database update but before the transaction
        // commits.
        SupplierSqlRepository.AllById[payment.Supplier.ID].CurrentBalance += payment.TotalAmount;

        command.Parameters.AddWithValue("@acctid", payment.Account.ID);
        command.CommandText = @"Update cashacct set currentbalance = currentbalance + @amount where id = @acctid";
        await command.ExecuteNonQueryAsync();
        CashAccountSqlRepository.AllById[payment.Account.ID].CurrentBalance += payment.TotalAmount;

        // The payment row is removed last, after its backup copy and the balance reversals.
        command.CommandText = @"delete from payment where id = @id";
        await command.ExecuteNonQueryAsync();
        transaction.Commit();
        return new(true, "Success");
    }
    public async Task<FensatixResponse> SaveAsync(SupplierPayment payment)
    {
        // Only a zero total is refused here.
        if (payment.TotalAmount == 0)
            return new(false, "Total Cannot Be Zero!");
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@suppid", payment.Supplier.ID);
        command.Parameters.AddWithValue("@purchid", payment.Purchase == null ? DBNull.Value : payment.Purchase.ID);
        command.Parameters.AddWithValue("@acctid", payment.Account.ID);
        command.Parameters.AddWithValue("@explanation", payment.Explanation == null ? DBNull.Value : payment.Explanation);
        command.Parameters.AddWithValue("@amount", payment.TotalAmount);
        command.Parameters.AddWithValue("@userass", payment.AssociatedUser);
        command.Parameters.AddWithValue("@sessionID", payment.sessionID);
        command.Parameters.AddWithValue("@transactiondate", payment.TransactionDate);
        command.Parameters.AddWithValue("@locationid", payment.Location.ID);
        // The output clause returns the generated id and the database-set created value in the
        // same round trip.
        command.CommandText = @"insert into payment(acctid, explanation, suppid, 
                    purchid, amount, userass, sessionID, transactiondate, locationid) 
                    output inserted.id, inserted.created values (@acctid, @explanation, @suppid, 
                    @purchid, @amount, @userass, @sessionID, @transactiondate, @locationid)";

        await using SqlDataReader reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            payment.ID = reader.GetInt32(0);
            payment.Created = reader.GetDateTime(1);
        }
        // The reader is closed before the command runs again on this connection, since a
        // connection normally allows only one open reader.
        await reader.CloseAsync();

        // Amount paid and status are written as absolute values taken from the Purchase object, so
        // they must already include this payment; if the caller set AmountPaid to 700 and Status
        // to Paid, those exact values are stored.
        if (payment.Purchase != null)
        {
            command.Parameters.AddWithValue("@par15", payment.Purchase.AmountPaid);
            command.Parameters.AddWithValue("@par18", payment.Purchase.Status);
            command.Parameters.AddWithValue("@par17", payment.Purchase.ID);
            command.CommandText = "Update purchase set amountpaid = @par15, invoicestatus = @par18 where id = @par17";
            await command.ExecuteNonQueryAsync();
        }

        // Example: a supplier balance of 1000 and a payment of 250 leave 750; the cash account
        // below drops by the same 250.
        command.CommandText = @"Update supplier set currentbalance = currentbalance - @amount where id = @suppid";
        await command.ExecuteNonQueryAsync();
        SupplierSqlRepository.AllById[payment.Supplier.ID].CurrentBalance -= payment.TotalAmount;

        command.CommandText = @"Update cashacct set currentbalance = currentbalance - @amount where id = @acctid";
        await command.ExecuteNonQueryAsync();
        CashAccountSqlRepository.AllById[payment.Account.ID].CurrentBalance -= payment.TotalAmount;

        // Balances and purchase changes become visible together only at this commit.
        await transaction.CommitAsync();
        return new(true, "Success");
    }
    /// <summary>
    /// Payments cannot be edited; this always reports failure without touching the database.
    /// </summary>
    public Task<FensatixResponse> UpdateAsync(SupplierPayment originalEntity, SupplierPayment newEntity) => Task.FromResult<FensatixResponse>(new(false, "Action does not apply"));

    /// <summary>
    /// Filters on created, not transactiondate, and between includes both ends, so an endDate at
    /// midnight leaves out payments created later that day. Only rows with a supplier are returned.
    /// Each linked purchase is loaded by a separate RetrieveAsync call while this reader is still
    /// open.
    /// </summary>
    public static async Task<List<SupplierPayment>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        List<SupplierPayment> payments = [];

        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await connection.OpenAsync();
        await using SqlCommand command = connection.CreateCommand();
        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        command.CommandText = @"select id, acctid, explanation, suppid, amount, created, userass, purchid, 
                            sessionid, transactiondate, locationid from payment where suppid is not null and created between @startdate and @enddate;";
        await using SqlDataReader reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // Columns are read by name here, so the select list order does not matter; these
            // payments carry the "Original" label, while RetrieveAsync passes "Reprint".
            payments.Add(new(reader.GetInt32("userass"),
                 SupplierSqlRepository.AllById[reader.GetInt32("suppid")],
                 CashAccountSqlRepository.AllById[reader.GetInt32("acctid")],
                 BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")],
                 reader["purchid"] is DBNull ? null : await PurchaseSqlRepository.RetrieveAsync(reader.GetInt32("purchid")),
                 reader.GetDecimal("amount"),
                 "Original")
            {
                Explanation = reader["explanation"] is DBNull ? null! : reader.GetString("explanation"),
                TransactionDate = reader.GetDateTime("transactiondate"),
                Created = reader.GetDateTime("created"),
                sessionID = reader.GetInt32("sessionid"),
                ID = reader.GetInt32("id"),
            });
        }
        await reader.CloseAsync();
        // Sorting happens in memory, newest created first, since the query has no order by.
        return payments.OrderByDescending(x => x.Created).ToList();
    }
}
