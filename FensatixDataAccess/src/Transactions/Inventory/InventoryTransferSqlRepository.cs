/*
 * Stores inventory transfers, which move item quantities from one business location to another, in
 * SQL Server: a header table, a line table and per-location balances in
 * inventory_balance_by_location. Saving writes the header and lines and moves each line's quantity
 * from the source balance to the destination, creating a destination row when none exists.
 * Updating undoes the original transfer's moves and then applies the current ones. Deleting copies
 * the header and lines into backupschema, undoes the moves and adjusts the cached items. Each
 * method opens its own connection, and the writing methods run every statement through one command
 * inside one transaction. Reads resolve locations and items through the in-memory lookups of
 * BusinessLocationSqlRepository and InventorySqlRepository.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// Instance methods write transfers through ITransactionRepository; the static methods read them or
/// take a transaction id. No connection or command is shared between calls.
/// </summary>
public class InventoryTransferSqlRepository : ITransactionRepository<InventoryTransfer>
{
    /// <summary>
    /// Runs as one transaction in a fixed order: back up the header, back up the lines, then for
    /// each cart item delete its line row and reverse its balance moves, and delete the header
    /// last. The quantities reversed come from transfer.CartItems, not from the stored lines, so
    /// the caller's transfer must match what was saved.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(InventoryTransfer transfer)
    {
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        // Every statement must carry this transaction, since SqlClient refuses to run a command
        // without it on a connection that has a pending local transaction.
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", transfer.ID);
        // The deleter's name falls back to an empty string when there is no current principal or
        // identity.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);
        command.Parameters.AddWithValue("@fromlocation", transfer.FromLocation.ID);
        command.Parameters.AddWithValue("@tolocation", transfer.ToLocation.ID);
        // The backup keeps the original id and adds who deleted it. It must run before the deletes
        // below, while the rows still exist.
        command.CommandText = """
            INSERT INTO backupschema.inventorytransfer (id, total, transactiondate, created, userass, 
                sessionID, locationID, fromlocation, tolocation, deletedbyname, deletedbyid) select id, total, transactiondate, created, userass, sessionID, 
                locationID, fromlocation, tolocation, @deletedbyname, @deletedbyid from inventorytransfer where id = @id
            """;
        await command.ExecuteNonQueryAsync();
        command.CommandText = """
            insert into backupschema.inventorytransferline (txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice)
                SELECT txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice from inventorytransferline where txid = @id
            """;
        await command.ExecuteNonQueryAsync();
        // These two parameters join the ones added above and are re-valued on each pass, so one
        // command serves every line.
        var itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        var qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
        foreach (CartItem ct in transfer.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;
            // This removes every stored line of this transfer with the same item id, so an item
            // listed twice has both rows gone after the first pass. Its balances are still
            // reversed once per cart item.
            command.CommandText = "delete from inventorytransferline where txid = @id and itmid = @itmid";
            await command.ExecuteNonQueryAsync();
            // Moves each deleted quantity back from the destination's balance to the source's,
            // undoing the save. For example, balances of 7 and 7 after a line of 3 end at 10 and 4.
            command.CommandText =
                "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
            await command.ExecuteNonQueryAsync();
            command.CommandText =
                "update inventory_balance_by_location set currentbalance = currentbalance + @qty where inventoryid = @itmid and locationid = @fromlocation";
            await command.ExecuteNonQueryAsync();
            command.CommandText =
                "update inventory_balance_by_location set currentbalance = currentbalance - @qty where inventoryid = @itmid and locationid = @tolocation";
            await command.ExecuteNonQueryAsync();
            // Mirrors both balance changes on the cached items at the two locations.
            foreach (var cached in InventorySqlRepository.All.Where(x => x.ID == ct.Item.ID && x.Location.ID == transfer.FromLocation.ID))
                cached.RaiseQuantityOnHand(ct.Quantity);
            foreach (var cached in InventorySqlRepository.All.Where(x => x.ID == ct.Item.ID && x.Location.ID == transfer.ToLocation.ID))
                cached.CutQuantityOnHand(ct.Quantity);
        }
        // The header goes last, after all its lines have been removed.
        command.CommandText = "delete from inventorytransfer where id = @id";
        // Only this final delete is guarded. A SqlException rolls back everything done above and
        // returns a failure carrying the server message. An exception from any earlier statement
        // is not caught here and reaches the caller.
        try
        {
            await command.ExecuteNonQueryAsync();
        }
        catch (SqlException ex)
        {
            transaction.Rollback();
            return new FensatixResponse(false, $"Failure; {ex.Message}");
        }
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    public static async Task<InventoryTransfer?> RetrieveAsync(int id)
    {
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        command.Parameters.AddWithValue("@id", id);
        command.CommandText = """
            SELECT transactiondate, created, userass, sessionID, locationID, fromlocation, tolocation FROM inventorytransfer
             where id = @id
            """;
        var rd = await command.ExecuteReaderAsync();
        InventoryTransfer? transfer = null;
        // A missing id raises an exception rather than returning null.
        if (!rd.HasRows) throw new Exception("Item not Found in Db");
        // One row is expected. If several came back, the last one read would win.
        while (await rd.ReadAsync())
        {
            // The source location is found by scanning All with First, and the other two through
            // the AllById indexer. The issuing location is the locationID column, separate from
            // the source and destination.
            transfer = new InventoryTransfer(
                BusinessLocationSqlRepository.All.Where(x => x.ID == rd.GetInt32("fromlocation")).First(),
                BusinessLocationSqlRepository.AllById[rd.GetInt32("tolocation")],
                rd.GetInt32("userass"), BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")])
            {
                Created = rd.GetDateTime("created"),
                sessionID = rd.GetInt32("sessionID"),
                TransactionDate = rd.GetDateTime("transactiondate"),
                ID = id,
                TypeInfo = new TransactionTypeInfo("Inventory Transfer", "Transfer", "INT")
            };
        }

        // The reader has to be closed before the same command and connection run the line query.
        await rd.CloseAsync();
        command.CommandText = """
            select itmid, qty, unitcost, unitprice, discounttype, discountvalue 
            from inventorytransferline where txid = @id
            """;
        rd = await command.ExecuteReaderAsync();
        while (await rd.ReadAsync())
        {
            // Each line's item is looked up in the cached inventory by id. The stored int is cast
            // back to DiscountType, and the price and cost are then set from the row.
            transfer?.CartItems.Add(new CartItem(InventorySqlRepository.AllById[rd.GetInt32("itmid")],
                rd.GetDecimal("qty"), (DiscountType)rd.GetInt32("discounttype"), rd.GetDecimal("discountvalue"))
            {
                UnitPrice = rd.GetDecimal("unitprice"), UnitCost = rd.GetDecimal("unitcost")
            });
        }

        return transfer;
    }

    /// <summary>
    /// Rejects a transfer whose source and destination are equal or that has no lines, before
    /// opening any connection. On success the transfer's ID and Created are filled in from the
    /// database.
    /// </summary>
    public async Task<FensatixResponse> SaveAsync(InventoryTransfer transfer)
    {
        //If ToLocation = FromLocation all other validation becomes useless
        if (transfer.FromLocation.Equals(transfer.ToLocation))
            return new FensatixResponse(false, "Locations need to be different!");
        if (transfer.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@tolocation", transfer.ToLocation.ID);
        command.Parameters.AddWithValue("@fromlocation", transfer.FromLocation.ID);
        command.Parameters.AddWithValue("@transactiondate", transfer.TransactionDate);
        command.Parameters.AddWithValue("@total", transfer.TotalAmount);
        command.Parameters.AddWithValue("@userass", transfer.AssociatedUser);
        command.Parameters.AddWithValue("@sessionID", transfer.sessionID);
        command.Parameters.AddWithValue("@locationID", transfer.Location.ID);
        // OUTPUT returns the generated id and the server-set created value, which are copied onto
        // the transfer so the lines below can refer to it.
        command.CommandText = """
            INSERT INTO inventorytransfer (total, transactiondate, userass, sessionID, locationID, 
            fromlocation, tolocation) OUTPUT inserted.id, inserted.created VALUES (@total, @transactiondate, 
            @userass, @sessionID, @locationID, @fromlocation, @tolocation)
            """;
        // The reader is disposed before the next command runs on this connection.
        await using (var reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                transfer.ID = reader.GetInt32(0);
                transfer.Created = reader.GetDateTime(1);
            }

            await reader.CloseAsync();
        }

        // @txid carries the new header id into every line insert. The per-line parameters are
        // added once and only their values change in the loop.
        command.Parameters.AddWithValue("@txid", transfer.ID);
        var itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        var qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
        var priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
        var discountTypeParameter = command.Parameters.Add("@discounttype", SqlDbType.Int);
        var discountValueParameter = command.Parameters.Add("@discountvalue", SqlDbType.Decimal);
        var costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);
        foreach (ICartItem ct in transfer.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;
            priceParameter.Value = ct.UnitPrice;
            discountTypeParameter.Value = ct.DiscountType;
            discountValueParameter.Value = ct.DiscountAmount;
            costParameter.Value = ct.UnitCost;
            command.CommandText = """
                Insert into inventorytransferline (txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice) values 
                            (@txid, @itmid, @qty, @unitcost, @discounttype, @discountvalue, @unitprice)
                """;
            await command.ExecuteNonQueryAsync();
            // This counter is raised here and again in whichever branch below runs, so each saved
            // line adds two to the item's usagecount.
            command.CommandText =
                "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
            await command.ExecuteNonQueryAsync();
            // If the source has no balance row for the item, this update changes nothing and no
            // row is created, so no negative balance is recorded there.
            command.CommandText = """
                update inventory_balance_by_location set currentbalance = currentbalance - @qty 
                            where inventoryid = @itmid and locationid = @fromlocation
                """;
            await command.ExecuteNonQueryAsync();
            command.CommandText = """
                select count(*) from inventory_balance_by_location where inventoryid = @itmid and locationid = @tolocation
                """;
            // COUNT(*) comes back as a boxed int, so exactly one existing row picks the update
            // branch. For example, moving 5 of an item from a source at 20 to a destination with
            // no row leaves 15 at the source, and the else branch inserts a destination row
            // holding 5.
            if (await command.ExecuteScalarAsync() as int? == 1)
            {
                command.CommandText =
                    "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
                await command.ExecuteNonQueryAsync();
                command.CommandText = """
                    update inventory_balance_by_location set currentbalance = currentbalance + @qty 
                                where inventoryid = @itmid and locationid = @tolocation
                    """;
                await command.ExecuteNonQueryAsync();
            }
            else
            {
                // A new destination row starts at this line's quantity.
                command.CommandText = """
                    insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values 
                                (@itmid, @qty, @tolocation)
                    """;
                await command.ExecuteNonQueryAsync();
                command.CommandText =
                    "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
                await command.ExecuteNonQueryAsync();
            }
        }
        // Any exception before this point skips the commit, so nothing from the save is committed.
        await transaction.CommitAsync();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Only from/to location, date and total are rewritten on the header. All lines are deleted and
    /// reinserted from currentTransfer; originalTransfer's moves between its locations are undone
    /// first and currentTransfer's are then made between its own.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(InventoryTransfer originalTransfer, InventoryTransfer currentTransfer)
    {
        // Both checks run before any connection is opened. Unlike SaveAsync, a zero total is
        // refused here.
        if (currentTransfer.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        if (currentTransfer.TotalAmount == decimal.Zero) return new FensatixResponse(false, "Total Cannot be 0");
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@fromlocation", currentTransfer.FromLocation.ID);
        command.Parameters.AddWithValue("@tolocation", currentTransfer.ToLocation.ID);
        command.Parameters.AddWithValue("@transactiondate", currentTransfer.TransactionDate);
        command.Parameters.AddWithValue("@total", currentTransfer.TotalAmount);
        // The header and its lines are found by currentTransfer.ID.
        command.Parameters.AddWithValue("@id", currentTransfer.ID);
        command.CommandText = """
            Update inventorytransfer set fromlocation = @fromlocation, tolocation = @tolocation, transactiondate =
            @transactiondate, total = @total where id = @id
            """;
        await command.ExecuteNonQueryAsync();
        // The stored lines can be deleted before the reversal because the quantities to reverse
        // come from originalTransfer's cart items, not from the database.
        command.CommandText =
            "delete from inventorytransferline where txid=@id";
        await command.ExecuteNonQueryAsync();
        // The original locations, item and quantity get separate @original_ names so they can sit
        // on the same command beside the current transfer's @fromlocation, @tolocation, @itmid and
        // @qty.
        command.Parameters.AddWithValue("@original_fromlocation", originalTransfer.FromLocation.ID);
        command.Parameters.AddWithValue("@original_tolocation", originalTransfer.ToLocation.ID);
        var originalItemParameter = command.Parameters.Add("@original_itmid", SqlDbType.Int);
        var originalQtyParameter = command.Parameters.Add("@original_qty", SqlDbType.Decimal);
        // Reverses each original line: the quantity returns to the original source and leaves the
        // original destination. For example, if 3 went from A to B and the edit sends 5 from A to
        // C, A gains 3 and then loses 5 for a net of minus 2, B loses 3 and C gains 5.
        foreach (CartItem ct in originalTransfer.CartItems)
        {
            originalItemParameter.Value = ct.Item.ID;
            originalQtyParameter.Value = ct.Quantity;
            command.CommandText = """
                update inventory_balance_by_location set currentbalance = currentbalance + @original_qty 
                            where inventoryid = @original_itmid and locationid = @original_fromlocation
                """;
            await command.ExecuteNonQueryAsync();
            command.CommandText = """
                update inventory_balance_by_location set currentbalance = currentbalance - @original_qty 
                            where inventoryid = @original_itmid and locationid = @original_tolocation
                """;
            await command.ExecuteNonQueryAsync();
        }
        var itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        var qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
        var priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
        var discountTypeParameter = command.Parameters.Add("@discounttype", SqlDbType.Int);
        var discountValueParameter = command.Parameters.Add("@discountvalue", SqlDbType.Decimal);
        var costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);
        // Applies the current lines exactly as a save would, except that activeinventory usage is
        // not touched.
        foreach (CartItem ct in currentTransfer.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;
            priceParameter.Value = ct.UnitPrice;
            discountTypeParameter.Value = ct.DiscountType;
            discountValueParameter.Value = ct.DiscountAmount;
            costParameter.Value = ct.UnitCost;
            command.CommandText = """
                Insert into inventorytransferline (txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice) values 
                            (@id, @itmid, @qty, @unitcost, @discounttype, @discountvalue, @unitprice)
                """;
            await command.ExecuteNonQueryAsync();
            command.CommandText = """
                update inventory_balance_by_location set currentbalance = currentbalance - @qty 
                            where inventoryid = @itmid and locationid = @fromlocation
                """;
            await command.ExecuteNonQueryAsync();
            // As in SaveAsync, a destination with no balance row for the item gets one.
            command.CommandText = """
                update inventory_balance_by_location set currentbalance = currentbalance + @qty 
                            where inventoryid = @itmid and locationid = @tolocation
                """;
            // Unlike SaveAsync, the update runs first and its affected-row count decides. Zero
            // means the destination had no row, which the insert then creates with this line's
            // quantity.
            if (await command.ExecuteNonQueryAsync() == 0)
            {
                command.CommandText = """
                    insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values 
                                (@itmid, @qty, @tolocation)
                    """;
                await command.ExecuteNonQueryAsync();
            }
        }
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    public static async Task RestoreAsync(int transactionID)
    {
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        var command =  newcon.CreateCommand();
        command.Connection = newcon;
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@par1", transactionID);

        command.CommandText = "";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "";
        await command.ExecuteNonQueryAsync();
        transaction.Commit();
        return;
    }

    /// <summary>
    /// Loads every transfer whose created time lies in the range, then runs one line query per
    /// transfer.
    /// </summary>
    public static async Task<List<InventoryTransfer>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        var transfers = new List<InventoryTransfer>();
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await newcon.OpenAsync();
        var command = newcon.CreateCommand();
        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        // BETWEEN includes both ends. An endDate at midnight therefore leaves out transfers
        // created later on that day.
        command.CommandText = """
            SELECT id, transactiondate, created, userass, sessionID, locationID, 
                    fromlocation, tolocation FROM inventorytransfer where created between @startdate and @enddate
            """;
        var rd = await command.ExecuteReaderAsync();
        while (await rd.ReadAsync())
        {
            // Headers are built here without lines. The line readers cannot be opened until this
            // reader is closed.
            transfers.Add(new InventoryTransfer(BusinessLocationSqlRepository.AllById[rd.GetInt32("fromlocation")],
                BusinessLocationSqlRepository.AllById[rd.GetInt32("tolocation")],
                rd.GetInt32("userass"), BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")])
            {
                Created = rd.GetDateTime("created"),
                sessionID = rd.GetInt32("sessionID"),
                TransactionDate = rd.GetDateTime("transactiondate"),
                ID = rd.GetInt32("id")
            });
        }

        await rd.CloseAsync();
        // One @id parameter is re-valued for each transfer while the command text stays the same.
        var idParameter = command.Parameters.Add("@id", SqlDbType.Int);
        command.CommandText = """
            select itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from inventorytransferline where txid = @id
            """;
        foreach (var transfer in transfers)
        {
            idParameter.Value = transfer.ID;
            // Each line reader must be closed before the next transfer's query runs on this
            // connection.
            var rd2 = await command.ExecuteReaderAsync();
            while (await rd2.ReadAsync())
            {
                var ci = new CartItem(InventorySqlRepository.AllById[rd2.GetInt32("itmid")], rd2.GetDecimal("qty"),
                    (DiscountType)rd2.GetInt32("discounttype"), rd2.GetDecimal("discountvalue"))
                {
                    UnitPrice = rd2.GetDecimal("unitprice"), UnitCost = rd2.GetDecimal("unitcost")
                };
                transfer.CartItems.Add(ci);
            }

            await rd2.CloseAsync();
        }

        return transfers;
    }
}
