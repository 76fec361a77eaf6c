/*
 * Saves, edits, deletes and reads sales invoices against SQL Server, and deletes sales that exist
 * only in a local SQLite file. Each SQL Server write opens its own connection and transaction and
 * runs every step on one command, whose parameters accumulate as it goes. The steps run in order:
 * the header row, then the lines, then stock moves, then the customer's balance in the table and
 * cache. UpdateAsync reverses the original invoice's stock and balance before applying the current
 * one. DeleteAsync reverses them after copying the rows to backupschema. Reads build Sale objects
 * through ReadSalesAsync, which then loads their lines.
 */
using System.Data;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// Sales invoices in the sales and salesline tables. A service line keeps its id in serviceid as
/// well as itmid, and only inventory lines move stock. The cart screen lowers the cached stock as
/// items are added, so saving changes the stored balances only; the customer's balance follows the
/// unpaid part of the invoice, as a supplier's follows a purchase.
/// </summary>
public class SaleSqlRepository : ITransactionRepository<Sale>
{
    public async Task<FensatixResponse> SaveAsync(Sale sale)
    {
        // All three checks run before a connection opens. The amount paid may equal the total but
        // not exceed it, so a total of 100 with 120 paid is rejected.
        if (sale.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        if (sale.Customer is null || sale.Customer.ID == 0) return new FensatixResponse(false, "A Valid Customer is Required");
        if (sale.AmountPaid > sale.TotalAmount)
            return new FensatixResponse(false, "Amount paid cannot be more than invoice total!");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        // Every header parameter is added up front; @custid is used again by the customer update
        // after the lines.
        command.Parameters.AddWithValue("@userass", sale.AssociatedUser);
        command.Parameters.AddWithValue("@sessionID", sale.sessionID);
        command.Parameters.AddWithValue("@locationid", sale.Location.ID);
        command.Parameters.AddWithValue("@transactiondate", sale.TransactionDate);
        command.Parameters.AddWithValue("@total", sale.TotalAmount);
        command.Parameters.AddWithValue("@custid", sale.Customer.ID);
        command.Parameters.AddWithValue("@note", sale.Note ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@othercharges", sale.OtherCharges);
        command.Parameters.AddWithValue("@discount", sale.Discount);
        command.Parameters.AddWithValue("@duedate", sale.DueDate);
        command.Parameters.AddWithValue("@invoicestatus", sale.Status);
        command.Parameters.AddWithValue("@amountpaid", sale.AmountPaid);

        // OUTPUT returns the new id and the server-set created time in the same round trip.
        command.CommandText = @"INSERT INTO sales (transactiondate, userass, total, sessionID, custid, note, othercharges, 
                discount, duedate, invoicestatus, locationid, amountpaid) OUTPUT inserted.id, inserted.created 
                VALUES (@transactiondate, @userass, @total, @sessionID, @custid, @note, @othercharges, 
                @discount, @duedate, @invoicestatus, @locationid, @amountpaid)";

        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                sale.ID = reader.GetInt32(0);
                sale.Created = reader.GetDateTime(1);
            }
            // The reader is closed before the command is reused, since a connection can hold only
            // one open reader.
            await reader.CloseAsync();
        }

        // @txid can only be added once the id is known. The extra true argument is passed for
        // sales lines, here and in UpdateAsync.
        command.Parameters.AddWithValue("@txid", sale.ID);
        await CartLineSql.InsertAsync(command, "salesline", "@txid", sale.CartItems, true);
        await CartLineSql.MoveStockAsync(command, sale.CartItems, -1);

        // Balance is added as the unpaid part, so a total of 100 with 60 paid raises
        // currentbalance by 40. The same statement stamps lastvisit with the server's time.
        command.Parameters.AddWithValue("@balance", sale.Balance);
        command.CommandText = "Update customer set lastvisit = getdate(), currentbalance = currentbalance + @balance where person_id = @custid";
        await command.ExecuteNonQueryAsync();
        // The cached customer is moved by the same amount.
        ClientSqlRepository.AllById[sale.Customer.ID].CurrentBalance += sale.Balance;

        await transaction.CommitAsync();
        // Saved is set only after the commit succeeds.
        sale.Saved = true;
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Undoes everything the original invoice did, then applies the current one under the same id.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(Sale originalSale, Sale currentSale)
    {
        // Only the current version is validated; the original is used as saved.
        if (currentSale.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        if (currentSale.Customer is null || currentSale.Customer.ID == 0) return new FensatixResponse(false, "A Valid Customer is Required");
        if (currentSale.AmountPaid > currentSale.TotalAmount)
            return new FensatixResponse(false, "Amount paid cannot be more than invoice total!");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@id", currentSale.ID);
        command.Parameters.AddWithValue("@locationid", currentSale.Location.ID);
        command.Parameters.AddWithValue("@custid", currentSale.Customer.ID);
        command.Parameters.AddWithValue("@transactiondate", currentSale.TransactionDate);
        command.Parameters.AddWithValue("@duedate", currentSale.DueDate);
        command.Parameters.AddWithValue("@total", currentSale.TotalAmount);
        command.Parameters.AddWithValue("@discount", currentSale.Discount);
        command.Parameters.AddWithValue("@othercharges", currentSale.OtherCharges);
        command.Parameters.AddWithValue("@note", currentSale.Note ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@amountpaid", currentSale.AmountPaid);
        command.Parameters.AddWithValue("@invoicestatus", currentSale.Status);

        // userass, sessionID, locationid and created keep their saved values; the customer may
        // change.
        command.CommandText = @"Update sales set custid = @custid, transactiondate = @transactiondate, duedate = @duedate, 
                total = @total, discount = @discount, othercharges = @othercharges, note = @note, 
                amountpaid = @amountpaid, invoicestatus = @invoicestatus where id = @id";

        // An affected count other than 1 means no sale has this id. Rolling back leaves lines,
        // stock and balances as they were.
        if (await command.ExecuteNonQueryAsync() != 1)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; Sale not Found");
        }

        // The old lines are cleared and rewritten from the current cart, not diffed.
        command.CommandText = "delete from salesline where txid = @id";
        await command.ExecuteNonQueryAsync();
        // The original stock goes back (+1) before the current cart's is taken (-1), so an
        // unchanged line nets to zero.
        await CartLineSql.MoveStockAsync(command, originalSale.CartItems, 1);
        await CartLineSql.InsertAsync(command, "salesline", "@id", currentSale.CartItems, true);
        await CartLineSql.MoveStockAsync(command, currentSale.CartItems, -1);

        // The original balance comes off the original customer and the current balance goes onto
        // the current one. With the same customer, an original Balance of 40 and a current Balance
        // of 25 net to -15. Separate parameter names let both customers sit on one command.
        command.Parameters.AddWithValue("@originalcustid", originalSale.Customer.ID);
        command.Parameters.AddWithValue("@originalbalance", originalSale.Balance);
        command.CommandText = "Update customer set currentbalance = currentbalance - @originalbalance where person_id = @originalcustid";
        await command.ExecuteNonQueryAsync();
        ClientSqlRepository.AllById[originalSale.Customer.ID].CurrentBalance -= originalSale.Balance;

        // Only the current customer gets a new lastvisit.
        command.Parameters.AddWithValue("@balance", currentSale.Balance);
        command.CommandText = "Update customer set lastvisit = getdate(), currentbalance = currentbalance + @balance where person_id = @custid";
        await command.ExecuteNonQueryAsync();
        ClientSqlRepository.AllById[currentSale.Customer.ID].CurrentBalance += currentSale.Balance;

        transaction.Commit();
        // Saved is set only after the commit.
        currentSale.Saved = true;
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Copies the invoice and its lines into backupschema, puts the stock back and takes the
    /// unpaid part off the customer's balance, then removes the invoice.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(Sale sale)
    {
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@id", sale.ID);
        command.Parameters.AddWithValue("@locationid", sale.Location.ID);
        // Falls back to an empty string when the thread has no principal or identity name.
        command.Parameters.AddWithValue("@deletedbyname", System.Threading.Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);

        // The header is backed up before the delete removes it. The copy includes every sales
        // column, even ones this class never writes, plus who deleted it.
        command.CommandText = @"INSERT INTO backupschema.sales (id, transactiondate, created, userass, total, sessionID, custid, 
                note, othercharges, discount, duedate, iscredit_userass, dispensedsessionid, invoicestatus, 
                locationid, iscredit_sessionID, amountpaid, deletedbyname, deletedbyid) select id, transactiondate, created, userass, total, 
                sessionID, custid, note, othercharges, discount, duedate, iscredit_userass, dispensedsessionid, invoicestatus, 
                locationid, iscredit_sessionID, amountpaid, @deletedbyname, @deletedbyid from sales where id = @id";
        await command.ExecuteNonQueryAsync();

        // The lines are copied with their serviceid before they are deleted.
        command.CommandText = @"INSERT INTO backupschema.salesline (txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue, serviceid)
                select txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue, serviceid from salesline where txid = @id";
        await command.ExecuteNonQueryAsync();

        // The lines go before their header row.
        command.CommandText = "delete from salesline where txid = @id";
        await command.ExecuteNonQueryAsync();
        await CartLineSql.MoveStockAsync(command, sale.CartItems, 1);
        // The cached QuantityOnHand is raised only for Inventory items, so service lines leave the
        // cache alone.
        foreach (ICartItem ct in sale.CartItems.Where(x => x.Item is Core.Inventory))
            InventorySqlRepository.AllById[ct.Item.ID].QuantityOnHand += ct.Quantity;

        // The unpaid part comes off, so a Balance of 40 lowers currentbalance by 40 in the table
        // and in the cache.
        command.Parameters.AddWithValue("@custid", sale.Customer.ID);
        command.Parameters.AddWithValue("@balance", sale.Balance);
        command.CommandText = "Update customer set currentbalance = currentbalance - @balance where person_id = @custid";
        await command.ExecuteNonQueryAsync();
        ClientSqlRepository.AllById[sale.Customer.ID].CurrentBalance -= sale.Balance;

        // A SqlException here rolls back the backups, line delete, stock and balance writes made
        // on this transaction.
        command.CommandText = "delete from sales where id = @id";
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
    /// Removes a sale the till holds only in its local file, found by LocalID.
    /// </summary>
    public async Task<FensatixResponse> DeleteLocalAsync(Sale sale)
    {
        // The SQLite file sits under the user's application data folder and has its own connection
        // and transaction, apart from SQL Server. The rows are keyed by LocalID, not ID.
        string dbpath = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db");
        using var newcon = new SqliteConnection(dbpath);
        using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", sale.LocalID);
        // The lines are deleted before their header, and both deletes commit together.
        command.CommandText = "delete from unsaved_salesline where txid = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "delete from unsaved_sales where id = @id";
        await command.ExecuteNonQueryAsync();
        await transaction.CommitAsync();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Loads one sale with its lines; null when no row has the id.
    /// </summary>
    public static async Task<Sale> RetrieveAsync(int id)
    {
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = connection.CreateCommand();
        await connection.OpenAsync();

        command.Parameters.AddWithValue("@id", id);
        // Uses the same column list as GetManyAsync's page query, so ReadSalesAsync can read
        // either.
        command.CommandText = @"select id, transactiondate, userass, sessionID, custid, duedate, invoicestatus, locationid, 
                created, note, othercharges, discount, amountpaid from sales where id = @id";

        var sales = await ReadSalesAsync(command);
        // FirstOrDefault gives null when the id matches no row.
        return sales.FirstOrDefault();
    }

    /// <summary>
    /// One page of the sales created between the two dates, newest first, with the count, total and
    /// profit of the whole range. Pages start at 1.
    /// </summary>
    public static async Task<SaleTransactionReport> GetManyAsync(DateTime startDate, DateTime endDate, int pageNumber, int pageSize, IProgress<int>? progress = null)
    {
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = connection.CreateCommand();
        await connection.OpenAsync();

        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        // Two result sets come back in one batch: the count and total of the headers, then the
        // cost of all their lines. isnull turns an empty range's NULL sums into 0, so GetDecimal
        // never meets DBNull.
        command.CommandText = @"select count(*), isnull(sum(total), 0) from sales where created between @startdate and @enddate;
                select isnull(sum(b.qty * b.unitcost), 0) from sales a inner join salesline b on a.id = b.txid 
                where a.created between @startdate and @enddate";

        int count;
        decimal total, cost;
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
        {
            // Aggregate selects return exactly one row, so these reads are not checked.
            await reader.ReadAsync();
            count = reader.GetInt32(0);
            total = reader.GetDecimal(1);
            await reader.NextResultAsync();
            await reader.ReadAsync();
            cost = reader.GetDecimal(0);
        }

        // Pages start at 1, so page 3 of size 20 gives offset 40, which is rows 41 to 60 in
        // newest-first order. @startdate and @enddate stay on the command from the totals query.
        command.Parameters.AddWithValue("@offset", (pageNumber - 1) * pageSize);
        command.Parameters.AddWithValue("@pagesize", pageSize);
        command.CommandText = @"select id, transactiondate, userass, sessionID, custid, duedate, invoicestatus, locationid, 
                created, note, othercharges, discount, amountpaid from sales where created between @startdate and @enddate 
                order by created desc offset @offset rows fetch next @pagesize rows only";

        var sales = await ReadSalesAsync(command, progress);
        // Profit covers the whole range, not only the page, so a total of 500 and a cost of 320
        // give 180.
        return new SaleTransactionReport(count, total, total - cost, sales);
    }

    /// <summary>
    /// Puts a sale on the customer's credit: status 1 is stored and mirrored on the object.
    /// </summary>
    public static Task<FensatixResponse> MarkAsCreditAsync(Sale sale) => SetStatusAsync(sale, InvoiceStatus.Credit);

    /// <summary>
    /// Settles a sale from the customer's wallet: it becomes Paid with no receipt, which is how the
    /// sessions find wallet sales again.
    /// </summary>
    public static Task<FensatixResponse> ChargeClientWallet(Sale sale) => SetStatusAsync(sale, InvoiceStatus.Paid);

    /// <summary>
    /// Writes only invoicestatus, in a single statement with no transaction, and leaves stock and
    /// balances alone. The object's Status changes only after a row is updated.
    /// </summary>
    private static async Task<FensatixResponse> SetStatusAsync(Sale sale, InvoiceStatus status)
    {
        if (sale.Customer is null || sale.Customer.ID == 0) return new FensatixResponse(false, "A Valid Customer is Required");
        if (sale.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();

        command.Parameters.AddWithValue("@id", sale.ID);
        command.Parameters.AddWithValue("@invoicestatus", status);
        command.CommandText = "Update sales set invoicestatus = @invoicestatus where id = @id";
        if (await command.ExecuteNonQueryAsync() != 1)
            return new FensatixResponse(false, "Failure; Sale not Found");

        sale.Status = status;
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Runs a sales select and loads each sale's lines.
    /// </summary>
    private static async Task<List<Sale>> ReadSalesAsync(SqlCommand command, IProgress<int>? progress = null)
    {
        List<Sale> sales = [];
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
        {
            // Null othercharges, discount and amountpaid read as 0, and a null note reads as null.
            // Customer and location objects come from the AllById caches, keyed by the stored ids.
            while (await reader.ReadAsync())
                sales.Add(new Sale(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"),
                    BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    DueDate = reader.GetDateTime("duedate"),
                    Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                    OtherCharges = reader["othercharges"] is DBNull ? 0 : reader.GetDecimal("othercharges"),
                    Discount = reader["discount"] is DBNull ? 0 : reader.GetDecimal("discount"),
                    AmountPaid = reader["amountpaid"] is DBNull ? 0 : reader.GetDecimal("amountpaid"),
                    Status = (InvoiceStatus)reader.GetInt32("invoicestatus"),
                    Saved = true
                });
        }

        // The lines load after the reader is disposed, through the same command, with progress
        // passed on.
        await CartLineSql.LoadAsync(command, "salesline", sales.Cast<InventoryTransaction>().ToList(), progress);
        return sales;
    }
}
