/*
 * Moves soft-deleted inventory transfers between the backupschema tables and the live
 * inventorytransfer tables in SQL Server. RestoreAsync copies a backed-up header and its lines
 * back into the live tables and then removes them from backup. DeleteAsync records the transfer in
 * deathregister and purges its backup rows. GetAllAsync reads every backed-up header and then
 * attaches every backed-up line to its header. Each method opens and disposes its own connection,
 * and the two write methods run all their statements on one command inside one transaction,
 * committing only after the final delete succeeds.
 */
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using System.Linq;
using System;
using System.Data;
using System.Collections.Generic;
using Fensatix.Core.MyBin;
using System.Threading;

namespace Fensatix.DataAccess.Transactions.Inventory;

public class DeletedInventoryTransferSqlRepository
{
    /// <summary>
    /// Returns a failure response only when the last delete raises a SqlException. Exceptions from
    /// the earlier statements propagate to the caller, and the transaction is never committed.
    /// </summary>
    public static async Task<FensatixResponse> RestoreAsync(int id)
    {
        SqlConnection newcon = new(FensatixSettings.ConnectionString);

        SqlCommand command = null;
        SqlTransaction transaction;

        try
        {
            command = newcon.CreateCommand();

            await newcon.OpenAsync();

            transaction = newcon.BeginTransaction();

            command.Transaction = transaction;
            // This single @id parameter serves all four statements below, because each one only
            // replaces CommandText on the same command.
            command.Parameters.AddWithValue("@id", id);

            // IDENTITY_INSERT lets the restored header keep its original id. Without it the line
            // rows copied next, whose txid equals that id, would point at a different header.
            command.CommandText = "SET IDENTITY_INSERT inventorytransfer ON; " +
                        "INSERT INTO inventorytransfer (id, total, transactiondate, created, userass, sessionID, locationID, fromlocation, tolocation) " +
                        "SELECT id, total, transactiondate, created, userass, sessionID, locationID, fromlocation, " +
                        "tolocation FROM backupschema.inventorytransfer WHERE id = @id; " +
                        "SET IDENTITY_INSERT inventorytransfer OFF;";
            await command.ExecuteNonQueryAsync();

            // The lines' txid values are copied unchanged, which is why the header must be
            // inserted with its original id first.
            command.CommandText = "INSERT INTO inventorytransferline (txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice) " +
                        "SELECT txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice FROM backupschema.inventorytransferline WHERE txid = @id";
            await command.ExecuteNonQueryAsync();

            // The backup lines are removed before their backup header, mirroring the order in
            // which they were inserted.
            command.CommandText = "DELETE FROM backupschema.inventorytransferline WHERE txid = @id";
            await command.ExecuteNonQueryAsync();

            command.CommandText = "DELETE FROM backupschema.inventorytransfer WHERE id = @id";


            // A SqlException here rolls back the whole transaction, so the live inserts and the
            // line delete above are undone along with it.
            try
            {
                await command.ExecuteNonQueryAsync();
            }
            catch (SqlException e)
            {
                await transaction.RollbackAsync();
                return new FensatixResponse(false, "Failure; " + e.Message);
            }

            transaction.Commit();
            return new FensatixResponse(true, "Success");
        }
        finally
        {
            if (command != null)
                await command.DisposeAsync();
            await newcon.DisposeAsync();
        }
    }

    /// <summary>
    /// Returns "Authorization Failed" without opening a connection unless the thread's current
    /// principal is in the "Super" role.
    /// </summary>
    public static async Task<FensatixResponse> DeleteAsync(DeletedInventoryTransfer transfer)
    {
        // Check for super role authorization
        if (Thread.CurrentPrincipal == null || !Thread.CurrentPrincipal.IsInRole("Super"))
            return new FensatixResponse(false, "Authorization Failed");

        SqlConnection newcon = new(FensatixSettings.ConnectionString);

        SqlCommand command = null;
        SqlTransaction transaction;

        try
        {
            command = newcon.CreateCommand();

            await newcon.OpenAsync();

            transaction = newcon.BeginTransaction();

            command.Transaction = transaction;
            command.Parameters.AddWithValue("@transactiontype", transfer.TypeName);
            command.Parameters.AddWithValue("@id", transfer.ID);
            command.Parameters.AddWithValue("@party", transfer.Party.Name);
            command.Parameters.AddWithValue("@totalamount", transfer.TotalAmount);
            command.Parameters.AddWithValue("@initiallydeletedby", transfer.DeletedByName);
            // The permanent deleter comes from the current session's host user, while the initial
            // deleter and date come from the transfer object.
            command.Parameters.AddWithValue("@permanentlydeletedby", ActivitySession.CurrentSession.HostUser.Name);
            command.Parameters.AddWithValue("@initiallydeletedon", transfer.DeletedOn);

            // The audit row is written inside the same transaction, so it disappears again if the
            // final delete fails and is rolled back.
            command.CommandText = @"INSERT INTO deathregister ( transactiontype, id, party, totalamount, initiallydeletedby, 
                permanentlydeletedby, initiallydeletedon) VALUES 
                ( @transactiontype, @id, @party, @totalamount, @initiallydeletedby, @permanentlydeletedby, 
                @initiallydeletedon)";
            await command.ExecuteNonQueryAsync();

            command.CommandText = "DELETE FROM backupschema.inventorytransferline WHERE txid = @id";
            await command.ExecuteNonQueryAsync();

            command.CommandText = "DELETE FROM backupschema.inventorytransfer WHERE id = @id";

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
        finally
        {
            if (command != null)
                await command.DisposeAsync();
            await newcon.DisposeAsync();
        }
    }

    /// <summary>
    /// Runs two queries in sequence on one command: all backup headers first, then all backup
    /// lines, matched to their headers in memory.
    /// </summary>
    public static async Task<List<DeletedInventoryTransfer>> GetAllAsync()
    {
        SqlConnection newcon = new(FensatixSettings.ConnectionString);

        SqlCommand command;
        List<DeletedInventoryTransfer> records;

        try
        {
            await newcon.OpenAsync();

            command = newcon.CreateCommand();
            records = new List<DeletedInventoryTransfer>();

            command.CommandText = @"SELECT id, transactiondate, created, userass, sessionID, locationID, 
            fromlocation, tolocation, backupdate, deletedbyname, deletedbyid  FROM backupschema.inventorytransfer";

            SqlDataReader rd = await command.ExecuteReaderAsync();
            // With no backed-up headers the method returns an empty list, and the line query is
            // never run.
            if (!rd.HasRows)
                return new List<DeletedInventoryTransfer>();

            while (await rd.ReadAsync())
            {
                // The from, to and owning locations are looked up by id in
                // BusinessLocationSqlRepository.AllById rather than read from the row.
                records.Add(new DeletedInventoryTransfer(BusinessLocationSqlRepository.AllById[rd.GetInt32("fromlocation")],
                    BusinessLocationSqlRepository.AllById[rd.GetInt32("tolocation")], rd.GetInt32("userass"),
                    BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")], rd.GetString("deletedbyname"), rd.GetInt32("deletedbyid"),
                    rd.GetDateTime("backupdate"))
                {
                    Created = rd.GetDateTime("created"),
                    sessionID = rd.GetInt32("sessionID"),
                    TransactionDate = rd.GetDateTime("transactiondate"),
                    ID = rd.GetInt32("id"),
                });
            }
            // The first reader must be closed before the same command on the same connection can
            // execute the second query.
            await rd.CloseAsync();

            command.CommandText = @"select txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from backupschema.inventorytransferline";

            SqlDataReader rd2 = await command.ExecuteReaderAsync();
            while (await rd2.ReadAsync())
            {
                // Each item is resolved through InventorySqlRepository.AllById. Discount type is
                // stored as an integer and cast to DiscountType.
                var cartItem = new CartItem(InventorySqlRepository.AllById[rd2.GetInt32("itmid")],
                    rd2.GetDecimal("qty"), (DiscountType)rd2.GetInt32("discounttype"), rd2.GetDecimal("discountvalue"))
                {
                    UnitPrice = rd2.GetDecimal("unitprice"),
                    UnitCost = rd2.GetDecimal("unitcost")
                };

                // Finds the header by a linear scan of the loaded records. First throws
                // InvalidOperationException if a line's txid matches no loaded header.
                records.Where(x => x.ID == rd2.GetInt32("txid")).First().CartItems.Add(cartItem);
            }
            await rd2.CloseAsync();

            return records;
        }
        finally
        {
            await newcon.DisposeAsync();
        }
    }
}
