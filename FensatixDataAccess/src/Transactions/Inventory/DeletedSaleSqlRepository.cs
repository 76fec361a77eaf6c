/*
 * Moves sales between the live sales and salesline tables and their copies in backupschema. It can
 * restore a backed-up invoice, permanently remove one while logging it in deathregister, or load
 * every backed-up invoice with its lines. Each write method opens its own connection and runs all
 * of its statements through one command inside one transaction, so a single @id parameter is
 * shared across successive CommandText values. Restoring also reapplies the invoice's stock and
 * customer balance effects in the database and, only after commit, in the in-memory
 * InventorySqlRepository and ClientSqlRepository lookups. Loading resolves customers, locations,
 * items and services through the AllById lookups of the matching repositories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.Core.MyBin;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// Holds only static methods and keeps no state of its own; each call creates and disposes its own
/// connection and transaction.
/// </summary>
public class DeletedSaleSqlRepository
{
    /// <summary>
    /// Copies the backed-up sale with this id and its lines back into the live tables under the
    /// same id, reapplies its stock and balance effects, and then removes the backup copies, all in
    /// one transaction. A failure response is returned only when the final backup delete raises a
    /// SqlException; exceptions from earlier statements are not caught here and leave the method
    /// without a commit.
    /// </summary>
    public static async Task<FensatixResponse> RestoreAsync(int id)
    {
        await using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using (var command = newcon.CreateCommand())
            {
                await newcon.OpenAsync();

                var transaction = newcon.BeginTransaction();
                // Every later CommandText runs through this same command, so this transaction and
                // the @id parameter added below apply to each statement.
                command.Transaction = transaction;

                command.Parameters.AddWithValue("@id", id);

                // identity_insert is switched on so the sale goes back in with its original id,
                // which the copied salesline rows' txid still refers to, and it is switched off
                // again in the same batch.
                command.CommandText = @"set identity_insert sales on;
                INSERT INTO sales (id, transactiondate, created, userass, total, sessionID, custid, 
                note, othercharges, discount, duedate, iscredit_userass, dispensedsessionid, invoicestatus, 
                locationid, iscredit_sessionID, amountpaid) select id, transactiondate, created, userass, total, sessionID, custid, 
                note, othercharges, discount, duedate, iscredit_userass, dispensedsessionid, invoicestatus, 
                locationid, iscredit_sessionID, amountpaid from backupschema.sales where id = @id;
                set identity_insert sales off";

                await command.ExecuteNonQueryAsync();

                // The lines are copied after the header because the update batch below reads both
                // restored tables by @id.
                command.CommandText = @"insert into salesline (txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue, serviceid)
                SELECT txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue, serviceid from backupschema.salesline where txid = @id";
                await command.ExecuteNonQueryAsync();

                // The restored invoice takes its stock out and puts its unpaid part on the
                // customer again, as saving it did; the caches follow once it commits.
                command.CommandText = @"update inventory_balance_by_location set currentbalance = currentbalance - 
                    (select sum(qty) from salesline where txid = @id and serviceid is null and itmid = inventoryid) 
                    where locationid = (select locationid from sales where id = @id) 
                    and inventoryid in (select itmid from salesline where txid = @id and serviceid is null);
                update customer set currentbalance = currentbalance + (select total - amountpaid from sales where id = @id) 
                    where person_id = (select custid from sales where id = @id);
                select itmid, qty from salesline where txid = @id and serviceid is null;
                select custid, total - amountpaid from sales where id = @id";
                // The two trailing selects of the batch fill these: one entry per stock line, with
                // service lines excluded, and the customer with the unpaid amount. For example, a
                // total of 500 with 200 paid adds 300 to that customer.
                var stock = new List<(int item, decimal quantity)>();
                (int customer, decimal balance) owed = default;
                await using (var reader = await command.ExecuteReaderAsync())
                {
                    // An item may appear on several lines, and each row is kept separately and
                    // subtracted in turn. Lines of 2 and 3 for one item take 5 off the cache,
                    // matching the SQL sum.
                    while (await reader.ReadAsync())
                        stock.Add((reader.GetInt32(0), reader.GetDecimal(1)));
                    // Moves on to the customer result set; if it somehow held several rows, the
                    // last one read would be kept.
                    await reader.NextResultAsync();
                    while (await reader.ReadAsync())
                        owed = (reader.GetInt32(0), reader.GetDecimal(1));
                }

                // The backup lines are deleted before their backup header.
                command.CommandText = @"delete from backupschema.salesline where txid = @id";
                await command.ExecuteNonQueryAsync();

                command.CommandText = @"delete from backupschema.sales where id = @id";

                // Only this last delete is guarded. A SqlException here rolls back every step
                // above, including the restored rows and balance changes, and its message is
                // returned to the caller.
                try
                {
                    await command.ExecuteNonQueryAsync();
                }
                catch (SqlException e)
                {
                    await transaction.RollbackAsync();
                    return new FensatixResponse(false, "Failure; " + e.Message);
                }

                // The caches are changed only after the commit, so a rolled-back restore never
                // touches them.
                transaction.Commit();
                foreach (var (item, quantity) in stock)
                    InventorySqlRepository.AllById[item].QuantityOnHand -= quantity;
                ClientSqlRepository.AllById[owed.customer].CurrentBalance += owed.balance;

                return new FensatixResponse(true, "Success");
            }
        }
    }


    /// <summary>
    /// Permanently removes a backed-up sale and its lines, first recording it in deathregister with
    /// who deleted it initially and who is removing it now. No stock, customer balance or cache is
    /// changed here.
    /// </summary>
    public static async Task<FensatixResponse> DeleteAsync(DeletedSale sale)
    {
        // Only a principal in the Super role may continue. With no principal, or any other role,
        // nothing is written and a failure response is returned.
        if (System.Threading.Thread.CurrentPrincipal is null || System.Threading.Thread.CurrentPrincipal.IsInRole("Super") == false)
        {
            return new FensatixResponse(false, "Authorization Failed");
        }

        await using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using (var command = newcon.CreateCommand())
            {
                await newcon.OpenAsync();

                var transaction = newcon.BeginTransaction();
                command.Transaction = transaction;

                command.Parameters.AddWithValue("@transactiontype", sale.TypeName);
                command.Parameters.AddWithValue("@id", sale.ID);
                command.Parameters.AddWithValue("@party", sale.Party.Name);
                command.Parameters.AddWithValue("@totalamount", sale.TotalAmount);
                command.Parameters.AddWithValue("@initiallydeletedby", sale.DeletedByName);
                // The permanent deleter is taken from the host user of the current activity
                // session, not from the sale.
                command.Parameters.AddWithValue("@permanentlydeletedby", ActivitySession.CurrentSession.HostUser.Name);
                command.Parameters.AddWithValue("@initiallydeletedon", sale.DeletedOn);

                command.CommandText = @"INSERT INTO deathregister ( transactiontype, id, party, totalamount, initiallydeletedby, 
                permanentlydeletedby, initiallydeletedon) VALUES 
                ( @transactiontype, @id, @party, @totalamount, @initiallydeletedby, @permanentlydeletedby, 
                @initiallydeletedon)";

                // The deathregister row is written inside the transaction, so a rollback below
                // removes it together with the line delete.
                await command.ExecuteNonQueryAsync();

                command.CommandText = @"delete from backupschema.salesline where txid = @id";
                await command.ExecuteNonQueryAsync();

                command.CommandText = @"delete from backupschema.sales where id = @id";

                // As in RestoreAsync, only the final delete is caught; a failure there undoes the
                // audit row and the backup line delete.
                try
                {
                    await command.ExecuteNonQueryAsync();
                }
                catch (SqlException e)
                {
                    transaction.Rollback();
                    return new FensatixResponse(false, "Failure; " + e.Message);
                }

                transaction.Commit();

                return new FensatixResponse(true, "Success");
            }
        }
    }

    /// <summary>
    /// Loads every backed-up sale with its cart lines in two queries: headers first, then all
    /// lines, which are attached to their sale by txid. Referenced customers, locations, items and
    /// services come from the repositories' AllById lookups rather than from extra queries.
    /// </summary>
    public static async Task<List<DeletedSale>> GetAllAsync()
    {
        await using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await newcon.OpenAsync();
            var command = newcon.CreateCommand();
            command.CommandText = @"select id, transactiondate, userass, total, sessionID, custid, duedate,
                invoicestatus, locationid, created, note, othercharges, discount, backupdate, deletedbyname, deletedbyid from backupschema.sales";
            await using (var rd = await command.ExecuteReaderAsync())
            {
                var list = new List<DeletedSale>();

                // With no backed-up sales there is nothing to attach lines to, so the line query
                // is skipped and the empty list is returned.
                if (rd.HasRows == false)
                {
                    return list;
                }

                while (await rd.ReadAsync())
                {
                    list.Add(new DeletedSale(ClientSqlRepository.AllById[rd.GetInt32("custid")],
                        rd.GetInt32("userass"),
                        BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")],
                        rd.GetString("deletedbyname"),
                        rd.GetInt32("deletedbyid"),
                        rd.GetDateTime("backupdate"))
                    {
                        Created = rd.GetDateTime("created"),
                        sessionID = rd.GetInt32("sessionID"),
                        TransactionDate = rd.GetDateTime("transactiondate"),
                        DueDate = rd.GetDateTime("duedate"),
                        Note = rd[rd.GetOrdinal("note")] is System.DBNull ? null : rd.GetString("note"),
                        OtherCharges = rd[rd.GetOrdinal("otherCharges")] is System.DBNull ? 0 : rd.GetDecimal("otherCharges"),
                        Discount = rd[rd.GetOrdinal("discount")] is System.DBNull ? 0 : rd.GetDecimal("discount"),
                        Status = (InvoiceStatus)rd.GetInt32("invoicestatus"),
                        ID = rd.GetInt32("id"),
                    });
                }

                // The first reader is closed before the same connection runs the line query, since
                // SqlClient allows only one open reader per connection unless multiple active
                // result sets are enabled.
                await rd.CloseAsync();

                command.CommandText = @"select txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue, serviceid 
                    from backupschema.salesline";

                var rd2 = await command.ExecuteReaderAsync();
                while (await rd2.ReadAsync())
                {
                    // A line that has a serviceid is built from that service; otherwise it is a
                    // stock item looked up by itmid.
                    var c = new CartItem(rd2["serviceid"] is System.DBNull ? InventorySqlRepository.AllById[rd2.GetInt32("itmid")] : ServiceSqlRepository.AllById[rd2.GetInt32("serviceid")], rd2.GetDecimal("qty"),
                    (DiscountType)rd2.GetInt32("discounttype"), rd2.GetDecimal("discountvalue"))
                    {
                        UnitPrice = rd2.GetDecimal("unitprice"),
                        UnitCost = rd2.GetDecimal("unitcost"),
                    };

                    // Each line is attached to the first sale whose ID equals its txid, found by
                    // scanning the list; First throws if no such header was loaded.
                    list.Where(x => x.ID == rd2.GetInt32("txid")).First().CartItems.Add(c);
                }

                await rd2.CloseAsync();

                return list;
            }
        }
    }
}
