/*
 * Manages purchase invoices kept in backupschema after a first deletion. It can list them, restore
 * them into the live purchase tables, or remove them for good. Restore and permanent delete each
 * run on one connection under one SqlTransaction, with a single command whose @id parameter stays
 * in place while its text changes. Restore also reapplies the invoice's stock and supplier effects
 * in SQL, then mirrors them into the InventorySqlRepository.AllById and
 * SupplierSqlRepository.AllById caches after the commit. Listing uses those caches and
 * BusinessLocationSqlRepository.AllById to turn stored ids into objects, so an id missing from a
 * cache throws.
 */
#nullable disable annotations
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.Core.MyBin;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

public class DeletedPurchaseSqlRepository
{
    /// <summary>
    /// Moves the backup rows for id back into the live tables. Only the final delete is guarded: a
    /// SqlException there rolls everything back and is returned as a failure carrying its message.
    /// </summary>
    public static async Task<FensatixResponse> RestoreAsync(int id)
    {
        using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();

        SqlTransaction transaction;

        transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", id);
        // identity_insert lets the header come back with its original id, which the backed-up
        // lines' txid still refer to. It is switched off in the same batch because only one table
        // per session may have it on.
        command.CommandText = @"set identity_insert purchase on;
                INSERT INTO purchase (id, created, userass, sessionID, locationid, transactiondate, discount, 
                othercharges, amountpaid, extreference, suppid, duedate, invoicestatus, total) select 
                id, created, userass, sessionID, locationid, transactiondate, discount, 
                othercharges, amountpaid, extreference, suppid, duedate, invoicestatus, total from backupschema.purchase where id = @id;
                set identity_insert purchase off;";

        await command.ExecuteNonQueryAsync();

        // Lines are copied after the header so that each txid points at a purchase row that exists
        // again.
        command.CommandText = @"INSERT INTO purchaseline (txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue)
                select txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue from backupschema.purchaseline where txid = @id";
        await command.ExecuteNonQueryAsync();

        // The restored invoice brings its stock in and puts its unpaid part on the supplier again,
        // as saving it did; the caches follow once it commits.
        command.CommandText = @"update inventory_balance_by_location set currentbalance = currentbalance + 
                (select sum(qty) from purchaseline where txid = @id and itmid = inventoryid) 
                where locationid = (select locationid from purchase where id = @id) 
                and inventoryid in (select itmid from purchaseline where txid = @id);
                update supplier set currentbalance = currentbalance + (select total - discount - amountpaid from purchase where id = @id) 
                where id = (select suppid from purchase where id = @id);
                select itmid, qty from purchaseline where txid = @id;
                select suppid, total - discount - amountpaid from purchase where id = @id";
        // The batch's last two selects fill these values. The first gives one row per line for the
        // stock cache. The second gives the supplier and the amount still owed.
        var stock = new List<(int item, decimal quantity)>();
        (int supplier, decimal balance) owed = default;
        // If one item sits on two lines with qty 3 and 2, sum(qty) adds 5 in SQL. The reader
        // returns two rows, so the cache also gains 3 and then 2.
        await using (var reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
                stock.Add((reader.GetInt32(0), reader.GetDecimal(1)));
            // The two updates return no rows, so the reader starts on the line select, and this
            // call moves it on to the supplier select.
            await reader.NextResultAsync();
            // With total 1000, discount 50 and amountpaid 300, the supplier owes 650 again. If
            // several rows came back, the last one read would be kept.
            while (await reader.ReadAsync())
                owed = (reader.GetInt32(0), reader.GetDecimal(1));
        }

        // Backup lines are removed before their header row, the same order DeleteAsync uses.
        command.CommandText = "delete from backupschema.purchaseline where txid = @id";
        await command.ExecuteNonQueryAsync();

        command.CommandText = "delete from backupschema.purchase where id = @id";
        try
        {
            await command.ExecuteNonQueryAsync();
        }
        catch (SqlException sqlex)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; " + sqlex.Message);
        }
        // The caches change only after Commit, so a rollback leaves them matching the database.
        transaction.Commit();
        foreach (var (item, quantity) in stock)
            InventorySqlRepository.AllById[item].QuantityOnHand += quantity;
        SupplierSqlRepository.AllById[owed.supplier].CurrentBalance += owed.balance;
        return new FensatixResponse(true, "Success");
    }

    public static async Task<FensatixResponse> DeleteAsync(DeletedPurchase purchase)
    {
        // Only a principal in the role "Super" may purge a purchase. Anyone else gets a failure
        // before a connection is opened.
        if (Thread.CurrentPrincipal == null || ! Thread.CurrentPrincipal.IsInRole("Super"))
            { return new FensatixResponse(false, "Authorization Failed"); }

        using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();

        SqlTransaction transaction;

        transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        // The deathregister row records who first deleted the purchase and when, plus the current
        // session's host user, who is purging it now.
        command.Parameters.AddWithValue("@transactiontype", purchase.TypeName);
        command.Parameters.AddWithValue("@id", purchase.ID);
        command.Parameters.AddWithValue("@party", purchase.Party.Name);
        command.Parameters.AddWithValue("@totalamount", purchase.TotalAmount);
        command.Parameters.AddWithValue("@initiallydeletedby", purchase.DeletedByName);
        command.Parameters.AddWithValue("@permanentlydeletedby", ActivitySession.CurrentSession.HostUser.Name);
        command.Parameters.AddWithValue("@initiallydeletedon", purchase.DeletedOn);

        // The register row is written in the same transaction as the deletes, so a rollback
        // removes it as well.
        command.CommandText = @"INSERT INTO deathregister ( transactiontype, id, party, totalamount, initiallydeletedby, 
                permanentlydeletedby, initiallydeletedon) VALUES 
                ( @transactiontype, @id, @party, @totalamount, @initiallydeletedby, @permanentlydeletedby, 
                @initiallydeletedon)";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "delete from backupschema.purchaseline where txid = @id";
        await command.ExecuteNonQueryAsync();

        command.CommandText = "delete from backupschema.purchase where id = @id";
        try
        {
            await command.ExecuteNonQueryAsync();
        }
        catch (SqlException sqlex)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; " + sqlex.Message);
        }
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Builds one DeletedPurchase per backup header and then attaches that header's backup lines.
    /// Returns an empty list when there are no headers.
    /// </summary>
    public static async Task<List<DeletedPurchase>> GetAllAsync()
    {
        SqlConnection connection;
        SqlCommand command;
        SqlDataReader rd;
        List<DeletedPurchase> records = new();
        connection = new SqlConnection(FensatixSettings.ConnectionString);

        try
        {
            await connection.OpenAsync();
            command = connection.CreateCommand();
            command.CommandText = @"SELECT id, created, userass, sessionID, locationid, transactiondate, discount, 
                    othercharges, amountpaid, extreference, suppid, duedate, invoicestatus, backupdate, 
                    deletedbyname, deletedbyid FROM backupschema.purchase";
            rd = await command.ExecuteReaderAsync();

            if (!rd.HasRows)
                {return new List<DeletedPurchase>();}

            while (await rd.ReadAsync())
            {
                // Supplier and location objects come from the caches by stored id. The deleter's
                // name and id and the backup date go into the constructor, and the remaining
                // columns are set as properties.
                records.Add(new DeletedPurchase(SupplierSqlRepository.AllById[rd.GetInt32("suppid")],
                    rd.GetInt32("userass"), BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")],
                    rd.GetString("deletedbyname"), rd.GetInt32("deletedbyid"), rd.GetDateTime("backupdate"))
                {
                    Created = rd.GetDateTime("created"),
                    sessionID = rd.GetInt32("sessionID"),
                    TransactionDate = rd.GetDateTime("transactiondate"),
                    Discount = rd.GetDecimal("discount"),
                    OtherCharges = rd.GetDecimal("othercharges"),
                    AmountPaid = rd.GetDecimal("amountpaid"),
                    DueDate = rd.GetDateTime("duedate"),
                    Status = (InvoiceStatus)rd.GetInt32("invoicestatus"),
                    ExternalReference =
                    rd["extreference"] is DBNull ? null : rd.GetString("extreference"),
                    ID = rd.GetInt32("id")
                });
            }
            // The first reader is closed before the same command runs the line query, because a
            // connection allows only one open reader unless multiple active result sets are
            // enabled.
            await rd.CloseAsync();
            command.CommandText = @"select txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from backupschema.purchaseline";
            var rd2 = await command.ExecuteReaderAsync();
            while (await rd2.ReadAsync())
            {
                CartItem li = new(InventorySqlRepository.AllById[rd2.GetInt32("itmid")],
                    rd2.GetDecimal("qty"), (DiscountType)rd2.GetInt32("discounttype"),
                    rd2.GetDecimal("discountvalue")) 
                        { UnitPrice = rd2.GetDecimal("unitprice"), UnitCost = rd2.GetDecimal("unitcost") };
                // Each line is matched to its header by txid with a linear search. First throws
                // InvalidOperationException if no loaded header has that id.
                records.Where(x => x.ID == rd2.GetInt32("txid")).First().CartItems.Add(li);
            }
            await rd2.CloseAsync();
        }
        finally
        {
            // The connection is disposed even when reading throws.
            await connection.DisposeAsync();
        }
        return records;
    }
}
