/*
 * Stores inventory write-offs in SQL Server as a writeoff header row plus one writeoffline row per
 * item, and moves per-location item balances in inventory_balance_by_location and an expense
 * balance in expenseitems alongside them. SaveAsync inserts the rows and applies those movements.
 * UpdateAsync reverses the original's movements and applies the current one's. DeleteAsync copies
 * the rows into backupschema, reverses the movements and removes the rows; each of these three
 * runs in one transaction on its own connection. RetrieveAsync and GetManyAsync rebuild Adjustment
 * objects, resolving accounts, locations and items through other repositories' static AllById
 * caches, which DeleteAsync also adjusts in memory.
 */
using System.Data;

using Microsoft.Data.SqlClient;

using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// The write methods are instance members for the repository interface, while the readers and
/// RestoreAsync are static, so callers can load without an instance.
/// </summary>
public class AdjustmentSqlRepository : ITransactionRepository<Adjustment>
{
    /// <summary>
    /// Backs up the header and lines, then for each cart item deletes its line, bumps usage, and
    /// lowers both the location balance and the cached quantity. It then returns the total to the
    /// expense account and deletes the header last. Only that final delete sits inside the try: a
    /// SqlException there rolls back and returns a failure response carrying its message.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(Adjustment adjustment)
    {
        using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = newcon.CreateCommand();

        await newcon.OpenAsync();

        // Every command below runs on this transaction, so the backup copies and balance changes
        // commit or roll back together with the header delete.
        var transaction = newcon.BeginTransaction();

        command.Transaction = transaction;

        command.Parameters.AddWithValue("@id", adjustment.ID);
        command.Parameters.AddWithValue("@locationid", adjustment.Location!.ID);
        // Records the current thread principal's name with the backup rows, or an empty string
        // when there is no principal or identity.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser!.ID);

        // The backup copy is taken before any delete so the rows still exist to be selected.
        command.CommandText = """
                INSERT INTO backupschema.writeoff (id, created, userass, sessionID, locationid, 
                transactiondate, total, explanation, expenseid, writeoffstatus, deletedbyname, deletedbyid) select id, created, userass, 
                sessionID, locationid, transactiondate, total, explanation, expenseid, writeoffstatus, @deletedbyname, @deletedbyid 
                from writeoff where id = @id
                """;

        await command.ExecuteNonQueryAsync();

        command.CommandText = """
                insert into backupschema.writeoffline (txid, itmid, qty, unitcost, unitprice) 
                select txid, itmid, qty, unitcost, unitprice from writeoffline where txid = @id
                """;

        await command.ExecuteNonQueryAsync();

        // These are added once and reassigned on each loop turn; @id and @locationid stay on the
        // command from above, and each statement uses only the parameters it names.
        var itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        var qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);

        // The loop works from the in-memory CartItems, so only writeoffline rows whose itmid
        // matches a cart item are deleted, and only those items' balances move.
        foreach (var ct in adjustment.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;

            command.CommandText = "delete from writeoffline where txid = @id and itmid = @itmid";

            await command.ExecuteNonQueryAsync();

            command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";

            await command.ExecuteNonQueryAsync();

            // Subtracting @qty undoes SaveAsync, which added it: a line of 4 units saved onto a
            // balance of 10 gives 14, and deleting it brings the balance back to 10.
            command.CommandText =
                "update inventory_balance_by_location set currentbalance = currentbalance - @qty " +
                "where inventoryid = @itmid and locationid = @locationid";

            await command.ExecuteNonQueryAsync();

            // The cached item in InventorySqlRepository.AllById follows the balance here, before
            // the transaction commits. A later rollback restores only the database, not this value.
            InventorySqlRepository.AllById[ct.Item.ID].QuantityOnHand -= ct.Quantity;
        }

        command.Parameters.AddWithValue("@expenseid", adjustment.ExpenseAccount!.ID);
        command.Parameters.AddWithValue("@amount", adjustment.TotalAmount);

        // This gives back the amount SaveAsync took off the expense balance.
        command.CommandText = "Update expenseitems set currentbalance = currentbalance + @amount where id = @expenseid";
        await command.ExecuteNonQueryAsync();

        // Like the item cache above, the cached expense balance changes before the commit.
        ExpenseSqlRepository.AllById[adjustment.ExpenseAccount.ID].CurrentBalance += adjustment.TotalAmount;

        // The header goes last, after its lines and the balance changes have run.
        command.CommandText = "delete from writeoff where id = @id";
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
    /// Loads one adjustment with its lines and throws when no writeoff row has the id. The header
    /// reader is closed before the second query runs on the same command and connection.
    /// </summary>
    public static async Task<Adjustment?> RetrieveAsync(int id)
    {
        Adjustment? writeOff = null;
        using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        using (var command = newcon.CreateCommand())
        {
            await newcon.OpenAsync();

            command.Parameters.AddWithValue("@id", id);

            command.CommandText = "SELECT created, userass, sessionID, locationid, transactiondate, explanation, expenseid, writeoffstatus FROM writeoff where id = @id";
            var rd = await command.ExecuteReaderAsync();

            if (!rd.HasRows) throw new Exception("Item not Found in Db");

            // If more than one row came back, the last one read would be the one kept.
            while (await rd.ReadAsync())
            {
                // The expense account, location and each item come from in-memory caches keyed by
                // ID, not from joins. A NULL explanation becomes an empty string, and TypeInfo is
                // set here though GetManyAsync leaves it unset.
                writeOff = new Adjustment(ExpenseSqlRepository.AllById[rd.GetInt32("expenseid")], rd.GetInt32("userass"), BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")])
                {
                    Created = rd.GetDateTime("created"),
                    TransactionDate = rd.GetDateTime("transactiondate"),
                    sessionID = rd.GetInt32("sessionID"),
                    Explanation = rd["explanation"] is DBNull ? string.Empty : rd.GetString("explanation"),
                    Status = (RefundStatus)rd.GetInt32("writeoffstatus"),
                    ID = id,
                    TypeInfo = new TransactionTypeInfo("Inventory Write Off", "Write Off", "WOF")
                };
            }
            await rd.CloseAsync();

            command.CommandText = "SELECT txid, itmid, qty, unitcost, unitprice FROM writeoffline where txid = @id";
            var rd2 = await command.ExecuteReaderAsync();

            while (await rd2.ReadAsync())
            {
                // Each line becomes a CartItem with a zero percentage discount, and its unit price
                // and cost are then set from the stored columns.
                writeOff?.CartItems.Add(new CartItem(
                        InventorySqlRepository.AllById[rd2.GetInt32("itmid")],
                        rd2.GetDecimal("qty"), DiscountType.Percentage, 0
                    )
                {
                        UnitPrice = rd2.GetDecimal("unitprice"),
                        UnitCost = rd2.GetDecimal("unitcost")
                });
            }
        }
        return writeOff;
    }

    /// <summary>
    /// Returns a failure response without touching the database when there are no cart items or the
    /// total is zero. Otherwise it inserts the header and learns its generated id. For each item it
    /// then inserts a line, bumps usage and raises the location balance, lowers the expense balance
    /// by the total, and commits everything at once. Unlike DeleteAsync, it changes neither
    /// in-memory cache.
    /// </summary>
    public async Task<FensatixResponse> SaveAsync(Adjustment adjustment)
    {
        if (adjustment.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");

        if (adjustment.TotalAmount == 0) return new FensatixResponse(false, "A Valid Account is Required");

        using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        using (var command = newcon.CreateCommand())
        {
            await newcon.OpenAsync();

            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            command.Parameters.AddWithValue("@userass", adjustment.AssociatedUser);
            command.Parameters.AddWithValue("@sessionID", adjustment.sessionID);
            command.Parameters.AddWithValue("@locationid", adjustment.Location!.ID);
            command.Parameters.AddWithValue("@transactiondate", adjustment.TransactionDate);
            command.Parameters.AddWithValue("@total", adjustment.TotalAmount);
            // A null explanation is stored as SQL NULL, which the readers turn back into an empty
            // string.
            command.Parameters.AddWithValue("@explanation", (object?)adjustment.Explanation ?? DBNull.Value);
            command.Parameters.AddWithValue("@expenseid", adjustment.ExpenseAccount!.ID);
            command.Parameters.AddWithValue("@writeoffstatus", adjustment.Status);

            // OUTPUT returns the generated id and created values, which are copied onto the
            // adjustment before the lines need @txid.
            command.CommandText = """
                INSERT INTO writeoff (userass, sessionID, locationid, transactiondate, total, 
                explanation, expenseid, writeoffstatus) OUTPUT inserted.id, inserted.created 
                VALUES (@userass, @sessionID, @locationid, @transactiondate, @total, 
                @explanation, @expenseid, @writeoffstatus)
                """;

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                adjustment.ID = reader.GetInt32(0);
                adjustment.Created = reader.GetDateTime(1);
            }
            // The reader must be closed before the same command runs again.
            await reader.CloseAsync();

            command.Parameters.AddWithValue("@txid", adjustment.ID);

            var itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
            var qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
            var priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
            var costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);

            foreach (var ct in adjustment.CartItems)
            {
                itemParameter.Value = ct.Item.ID;
                qtyParameter.Value = ct.Quantity;
                priceParameter.Value = ct.UnitPrice;
                costParameter.Value = ct.UnitCost;

                command.CommandText = """
                    Insert into writeoffline (txid, itmid, qty, unitcost, unitprice)
                    values (@txid, @itmid, @qty, @unitcost, @unitprice)
                    """;

                await command.ExecuteNonQueryAsync();

                command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";

                await command.ExecuteNonQueryAsync();

                // Here the location balance grows by the line quantity; DeleteAsync and
                // UpdateAsync subtract the same amount to undo it.
                command.CommandText = """
                    update inventory_balance_by_location set currentbalance = currentbalance + @qty 
                            where inventoryid = @itmid and locationid = @locationid
                    """;

                await command.ExecuteNonQueryAsync();
            }

            command.Parameters.AddWithValue("@amount", adjustment.TotalAmount);

            // For example, a total of 150 taken from an expense balance of 1,000 leaves 850, and
            // DeleteAsync adds the 150 back.
            command.CommandText = "Update expenseitems set currentbalance = currentbalance - @amount where id = @expenseid";
            await command.ExecuteNonQueryAsync();

            await transaction.CommitAsync();
            return new FensatixResponse(true, "Success");
        }
    }

    /// <summary>
    /// Rewrites an adjustment from two snapshots in one transaction. It updates the header, deletes
    /// all its lines, reverses the original's quantities and total, then applies the current's and
    /// reinserts its lines. Only the database changes; the in-memory caches are left as they are.
    /// It fails early when the current expense account id is 0 or there are no cart items.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(Adjustment originalAdjustment, Adjustment currentAdjustment)
    {
        if (currentAdjustment.ExpenseAccount!.ID == 0) return new FensatixResponse(false, "A Valid Account is Required");

        if (currentAdjustment.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");

        using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        using (var command = newcon.CreateCommand())
        {
            await newcon.OpenAsync();

            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            command.Parameters.AddWithValue("@expenseid", currentAdjustment.ExpenseAccount!.ID);
            command.Parameters.AddWithValue("@explanation", (object?)currentAdjustment.Explanation ?? DBNull.Value);
            command.Parameters.AddWithValue("@transactiondate", currentAdjustment.TransactionDate);
            command.Parameters.AddWithValue("@total", currentAdjustment.TotalAmount);
            command.Parameters.AddWithValue("@writeoffstatus", currentAdjustment.Status);
            command.Parameters.AddWithValue("@id", currentAdjustment.ID);
            command.Parameters.AddWithValue("@locationid", currentAdjustment.Location!.ID);

            // Location, user and session are not changed by an update, and usage counts are left
            // as they are.
            command.CommandText = "Update writeoff set expenseid = @expenseid, transactiondate = @transactiondate, " +
                "total = @total, explanation = @explanation, " +
                "writeoffstatus = @writeoffstatus where id = @id";

            await command.ExecuteNonQueryAsync();

            // All lines are removed at once, unlike in DeleteAsync, since every current line is
            // inserted again below.
            command.CommandText = "delete from writeoffline where txid = @id";
            await command.ExecuteNonQueryAsync();

            // What SaveAsync did for the original lines and total is undone first, then done for
            // the current ones below.
            var originalItemParameter = command.Parameters.Add("@original_itmid", SqlDbType.Int);
            var originalQtyParameter = command.Parameters.Add("@original_qty", SqlDbType.Decimal);

            // The original names are kept apart from @itmid and @qty, which are added to this same
            // command further down. Balances are reversed at @locationid, the current adjustment's
            // location, because the header's location is not rewritten.
            foreach (var ct in originalAdjustment.CartItems)
            {
                originalItemParameter.Value = ct.Item.ID;
                originalQtyParameter.Value = ct.Quantity;

                // For example, an original line of 5 on a balance of 20 gives 15; a current line
                // of 3 for that item then gives 18, a net change of -2.
                command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance - @original_qty " +
                    "where inventoryid = @original_itmid and locationid = @locationid";

                await command.ExecuteNonQueryAsync();
            }

            command.Parameters.AddWithValue("@original_expenseid", originalAdjustment.ExpenseAccount!.ID);
            command.Parameters.AddWithValue("@original_amount", originalAdjustment.TotalAmount);

            // The original and current accounts may differ. With original account 7 at 100 and
            // current account 9 at 120, account 7 gains 100 and account 9 loses 120; with a single
            // account the change nets to -20.
            command.CommandText = "Update expenseitems set currentbalance = currentbalance + @original_amount where id = @original_expenseid";
            await command.ExecuteNonQueryAsync();

            command.CommandText = "Update expenseitems set currentbalance = currentbalance - @total where id = @expenseid";
            await command.ExecuteNonQueryAsync();

            var itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
            var qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
            var priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
            var costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);

            foreach (var ct in currentAdjustment.CartItems)
            {
                itemParameter.Value = ct.Item.ID;
                qtyParameter.Value = ct.Quantity;
                priceParameter.Value = ct.UnitPrice;
                costParameter.Value = ct.UnitCost;

                // Lines are reinserted under the existing id through @id rather than @txid.
                command.CommandText = """
                    Insert into writeoffline (txid, itmid, qty, unitcost, unitprice)
                    values (@id, @itmid, @qty, @unitcost, @unitprice)
                    """;

                await command.ExecuteNonQueryAsync();

                command.CommandText = """
                    update inventory_balance_by_location set currentbalance = currentbalance + @qty 
                            where inventoryid = @itmid and locationid = @locationid
                    """;

                await command.ExecuteNonQueryAsync();
            }

            transaction.Commit();
            return new FensatixResponse(true, "Success");
        }
    }

    public static async Task RestoreAsync(int id)
    {
        using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await newcon.OpenAsync();

            var transaction = newcon.BeginTransaction();

            SqlCommand command = newcon.CreateCommand();
            command.Connection = newcon;
            command.Transaction = transaction;

            command.Parameters.AddWithValue("@par1", id);

            command.CommandText = "";
            await command.ExecuteNonQueryAsync();

            command.CommandText = "";
            await command.ExecuteNonQueryAsync();

            command.CommandText = "";
            await command.ExecuteNonQueryAsync();

            command.CommandText = "";
            await command.ExecuteNonQueryAsync();

            transaction.Commit();
        }
    }

    /// <summary>
    /// Loads every adjustment whose created time lies between the two dates, both ends included by
    /// BETWEEN, then fetches the lines with one query per adjustment, so three headers make four
    /// queries. The filter is on created, not transactiondate.
    /// </summary>
    public static async Task<List<Adjustment>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        var writeOffs = new List<Adjustment>();
        using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        using (var command = newcon.CreateCommand())
        {
            await newcon.OpenAsync();

            command.Parameters.AddWithValue("@startdate", startDate);
            command.Parameters.AddWithValue("@enddate", endDate);

            command.CommandText = """
                SELECT id, created, userass, sessionID, locationid, transactiondate, 
                    explanation, expenseid, writeoffstatus FROM writeoff where created between @startdate and @enddate
                """;
            // The headers are read in full and the reader is disposed before the line queries
            // reuse the command.
            using (var rd = await command.ExecuteReaderAsync())
            {
                while (await rd.ReadAsync())
                {
                    writeOffs.Add(new Adjustment(ExpenseSqlRepository.AllById[rd.GetInt32("expenseid")], rd.GetInt32("userass"), BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")])
                    {
                        Created = rd.GetDateTime("created"),
                        TransactionDate = rd.GetDateTime("transactiondate"),
                        sessionID = rd.GetInt32("sessionID"),
                        Explanation = rd["explanation"] is DBNull ? string.Empty : rd.GetString("explanation"),
                        Status = (RefundStatus)rd.GetInt32("writeoffstatus"),
                        ID = rd.GetInt32("id")
                    });
                }
                await rd.CloseAsync();
            }

            // One parameter whose value changes for each adjustment; @startdate and @enddate stay
            // attached but the line query does not use them.
            var IDPar = command.Parameters.Add("@id", SqlDbType.Int);
            foreach (var writeOff in writeOffs)
            {
                command.CommandText = "SELECT txid, itmid, qty, unitcost, unitprice FROM writeoffline where txid = @id";
                IDPar.Value = writeOff.ID;
                using (var rd = await command.ExecuteReaderAsync())
                {
                    while (await rd.ReadAsync())
                    {
                        writeOff.CartItems.Add(new CartItem(
                            InventorySqlRepository.AllById[rd.GetInt32("itmid")],
                            rd.GetDecimal("qty"), DiscountType.Percentage, 0
                        )
                        {
                            UnitPrice = rd.GetDecimal("unitprice"),
                            UnitCost = rd.GetDecimal("unitcost")
                        });
                    }
                    await rd.CloseAsync();
                }
            }

            return writeOffs;
        }
    }


}
