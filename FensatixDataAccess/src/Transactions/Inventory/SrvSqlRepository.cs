/*
 * Stores SRV transactions and their srvline rows in SQL Server, and keeps location stock balances,
 * activeinventory usage data and the in-memory item quantities in step with them. SaveAsync first
 * writes a transaction to unsaved_srv and unsaved_srvline in a local SQLite file and then starts
 * SaveRemoteAsync on a separate thread. When that server insert commits, DeleteLocalAsync removes
 * the local copy, so rows still in the SQLite tables belong to transactions whose server save has
 * not completed. UpdateAsync and DeleteAsync work only on transactions that already have a server
 * ID, and both reverse stock from the cart items passed to them. RetrieveAsync and GetManyAsync
 * read headers first and then their lines, resolving locations and items through the AllById
 * lookups.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// Each write path opens its own connection and sends all its statements through one command inside
/// one transaction. Parameters are added once and then reused across loop iterations by changing
/// their Value, so the command's parameter collection only grows as a method runs.
/// </summary>
public class SrvSqlRepository : ITransactionRepository<SRV>
{
    /// <summary>
    /// Returns null when no srv row has this id. Otherwise it returns the header with every srvline
    /// row whose txid matches, with location and items looked up in the AllById collections by
    /// their stored ids.
    /// </summary>
    public static async Task<SRV> RetrieveAsync(int id)
    {
        SRV srv = null;
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        {
            await using SqlCommand command = connection.CreateCommand();
            command.Parameters.AddWithValue("@id", id);
            command.CommandText = @"SELECT id, transactiondate, userass, sessionID, sourceid,
                        invoicestatus, locationid, created, note, othercharges, discount FROM srv where id = @id";

            await connection.OpenAsync();
            await using SqlDataReader reader = await command.ExecuteReaderAsync();
            {
                // A missing row leaves srv null; if several rows matched, the last one read would
                // win.
                while (await reader.ReadAsync())
                {
                    srv = new(reader.GetString("sourceid"),
                    reader.GetInt32("userass"),
                    BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                    {
                        ID = reader.GetInt32("id"),
                        Created = reader.GetDateTime("created"),
                        sessionID = reader.GetInt32("sessionID"),
                        TransactionDate = reader.GetDateTime("transactiondate"),
                        Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                        OtherCharges = reader[reader.GetOrdinal("otherCharges")] is DBNull
                        ? 0
                        : reader.GetDecimal("otherCharges"),
                        Discount = reader[reader.GetOrdinal("discount")] is DBNull
                        ? 0
                        : reader.GetDecimal("discount"),
                        Status = (InvoiceStatus)reader.GetInt32("invoicestatus")
                    };
                }
                // The header reader must be closed before the same command runs its next query,
                // because a connection allows only one open reader by default.
                await reader.CloseAsync();

                // When the id is not found, the line query is skipped and null is returned.
                if (srv != null)
                {

                    // The existing @id parameter is reused rather than added again; srv.ID equals
                    // the requested id here.
                    command.Parameters["@id"].Value = srv.ID;
                    command.CommandText = @"select itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from srvline where txid = @id";
                    await using SqlDataReader reader1 = await command.ExecuteReaderAsync();
                    {
                        while (await reader1.ReadAsync())
                        {
                            // Quantity and discount go through the CartItem constructor. UnitPrice
                            // and UnitCost are then set from the stored line, so the figures are
                            // those saved with the transaction.
                            srv.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
                            reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"),
                            reader1.GetDecimal("discountvalue"))
                            {
                                UnitPrice = reader1.GetDecimal("unitprice"),
                                UnitCost = reader1.GetDecimal("unitcost"),
                            });
                        }
                    }
                    await reader1.CloseAsync();

                }
            }
        }
        return srv;
    }
    /// <summary>
    /// Copies the header and its lines into the backupschema tables, then deletes them and reverses
    /// their stock effect, all in one SQL transaction. ID 0 means SaveRemoteAsync has not yet given
    /// this SRV a server id, so the request is refused.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(SRV srv)
    {
        if (srv.ID == 0)
        {
            return new(false, "Transaction not saved yet!");
        }
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", srv.ID);
        command.Parameters.AddWithValue("@locationid", srv.Location.ID);
        // The deleting user's name comes from the current thread principal, or an empty string if
        // there is none; the id comes from the current session's host user.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);
        // INSERT ... SELECT copies the row as stored in srv, not the in-memory values, and adds
        // who deleted it.
        command.CommandText = @"INSERT INTO backupschema.srv (id, transactiondate, created, userass, total, sessionID, sourceid, 
                note, othercharges, discount, invoicestatus, 
                locationid, deletedbyname, deletedbyid) select id, transactiondate, created, userass, total, sessionID, sourceid, 
                note, othercharges, discount, invoicestatus, 
                locationid, @deletedbyname, @deletedbyid from srv where id = @id";

        await command.ExecuteNonQueryAsync();
        // Lines are copied before any deletion, so the backup holds the complete set.
        command.CommandText = @"insert into backupschema.srvline (txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue)
                SELECT txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue from srvline where txid = @id";
        await command.ExecuteNonQueryAsync();
        SqlParameter itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        SqlParameter qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);

        // The reversal uses srv.CartItems and srv.Location rather than the stored lines, so the
        // caller should pass the SRV as RetrieveAsync loaded it. For example, an item with
        // quantity 4 lowers its balance at srv.Location by 4 and its cached QuantityOnHand by 4.
        foreach (var ct in srv.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;
            // restore inventory, inventory house
            command.CommandText = @"delete from srvline where txid = @id and itmid = @itmid";
            await command.ExecuteNonQueryAsync();
            // Even a deletion counts as a use: usagecount goes up by one and lastused is set to
            // the server time.
            command.CommandText = @"update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
            await command.ExecuteNonQueryAsync();
            command.CommandText = @"update inventory_balance_by_location set currentbalance = currentbalance - @qty 
                            where inventoryid = @itmid and locationid = @locationid";

            await command.ExecuteNonQueryAsync();

            // The cached quantity changes as soon as its SQL statement runs, before the
            // transaction commits.
            InventorySqlRepository.AllById[ct.Item.ID].QuantityOnHand -= ct.Quantity;

        }

        // Removes any srvline rows the per-item deletes did not reach, such as items absent from
        // srv.CartItems, before the header itself is deleted.
        command.CommandText = @"delete from srvline where txid = @id";
        await command.ExecuteNonQueryAsync();

        command.CommandText = @"delete from srv where id = @id";

        await command.ExecuteNonQueryAsync();

        transaction.Commit();
        return new(true, "Success");
    }
    /// <summary>
    /// Validates the SRV, commits it to the local SQLite database, and hands the server insert to
    /// SaveRemoteAsync without waiting for it. The returned success covers only the local commit.
    /// The background thread later sets srv.ID and srv.Created and changes item quantities after
    /// this method has returned.
    /// </summary>
    public async Task<FensatixResponse> SaveAsync(SRV srv)
    {
        if (srv.CartItems.Any() == false)
        {
            return new(false, "There is no Item to Submit");
        }
        if (string.IsNullOrWhiteSpace(srv.Source))
        {
            return new(false, "A Valid Source is Required");
        }
        // The local database file lives in a fixed folder under the user's application-data
        // folder. DeleteLocalAsync builds the same string, so the two must stay identical.
        string connection = $"Data Source={Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @$"Galrirex Worxpace", "fensatix_local.db")}";
        using SqliteConnection newcon = new(connection);
        using SqliteCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        // The tables are created on every save if missing, so the first save on a machine works.
        // These statements run before the transaction begins.
        command.CommandText = @"CREATE TABLE IF NOT EXISTS unsaved_srv (
                        id                 INTEGER PRIMARY KEY AUTOINCREMENT,
                        transactiondate    TEXT,
                        userass            INETEGER NOT NULL,
                        total              REAL,
                        sessionID          INTEGER,
                        amountpaid         REAL,
                        sourceid      INTEGER NOT NULL,
                        note               TEXT,
                        othercharges       REAL,
                        discount           REAL,
                        duedate            TEXT,
                        iscredit_userass   INTEGER,
                        dispensedsessionid INTEGER,
                        invoicestatus      INTEGER,
                        locationid         INTEGER,
                        iscredit_sessionID INTEGER
                    );";
        await command.ExecuteNonQueryAsync();
        // Because of UNIQUE (txid, itmid), a cart holding the same item twice fails on the second
        // line insert, and nothing is committed.
        command.CommandText = @"CREATE TABLE IF NOT EXISTS unsaved_srvline (
                        txid             INTEGER NOT NULL,
                        itmid,
                        qty                   NOT NULL,
                        unitprice,
                        unitcost,
                        discounttype          DEFAULT 0,
                        discountvalue         DEFAULT 0,
                        UNIQUE (
                            txid,
                            itmid
                        )
                    );";
        await command.ExecuteNonQueryAsync();
        SqliteTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@sourceid", srv.Source);
        command.Parameters.AddWithValue("@transactiondate", srv.TransactionDate);
        command.Parameters.AddWithValue("@total", srv.TotalAmount);
        command.Parameters.AddWithValue("@othercharges", srv.OtherCharges);
        command.Parameters.AddWithValue("@discount", srv.Discount);
        command.Parameters.AddWithValue("@note", srv.Note ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@sessionID", srv.sessionID);
        command.Parameters.AddWithValue("@invoicestatus", srv.Status);
        command.Parameters.AddWithValue("@userass", srv.AssociatedUser);
        command.Parameters.AddWithValue("@locationid", srv.Location.ID);
        // RETURNING gives the new local id from the same statement.
        command.CommandText = @"insert into unsaved_srv (transactiondate, userass, total, sessionID, sourceid,
                invoicestatus, locationid, note) 
                values (@transactiondate, @userass, @total, @sessionID, 
                @sourceid, @invoicestatus, @locationid, @note) returning id";
        SqliteDataReader reader = await command.ExecuteReaderAsync();
        {
            while (await reader.ReadAsync())
            {
                // LocalID keys the local lines and is what DeleteLocalAsync deletes by.
                srv.LocalID = reader.GetInt32(0);
            }
        }
        // The reader is closed so the same command can execute the line inserts.
        await reader.CloseAsync();

        command.Parameters.AddWithValue("@txid", srv.LocalID);
        SqliteParameter itemParameter = command.Parameters.Add("@itmid", SqliteType.Integer);
        SqliteParameter qtyParameter = command.Parameters.Add("@qty", SqliteType.Real);
        SqliteParameter priceParameter = command.Parameters.Add("@unitprice", SqliteType.Real);
        SqliteParameter discountTypeParameter = command.Parameters.Add("@discounttype", SqliteType.Integer);
        SqliteParameter discountValueParameter = command.Parameters.Add("@discountvalue", SqliteType.Real);
        SqliteParameter costParameter = command.Parameters.Add("@unitcost", SqliteType.Real);
        // For each cart item, the shared parameters are loaded and one unsaved_srvline row is
        // inserted.
        foreach (var ct in srv.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;
            priceParameter.Value = ct.UnitPrice;
            discountTypeParameter.Value = ct.DiscountType;
            discountValueParameter.Value = ct.DiscountAmount;
            costParameter.Value = ct.UnitCost;
            command.CommandText = @"Insert into unsaved_srvline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)
                    values (@txid, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
            await command.ExecuteNonQueryAsync();
        }
        // The local commit happens before the remote save starts, so a copy exists even if the
        // server insert fails.
        await transaction.CommitAsync();
        // Thread takes a void delegate, so this async lambda's thread ends at its first incomplete
        // await. The FensatixResponse that SaveRemoteAsync returns is never read by SaveAsync.
        Thread remoteSaveThread = new(async () => await SaveRemoteAsync(srv));
        remoteSaveThread.Start();
        return new(true, "Success");
    }
    /// <summary>
    /// Rewrites a saved transaction in one SQL transaction. The header gets newSrv's values,
    /// originalSrv's lines are removed and their stock reversed, and newSrv's lines are inserted
    /// and their stock applied; transactiondate, userass and sessionID keep their stored values.
    /// For example, if the original has item 7 with quantity 5 at location 1 and the new version
    /// has item 7 with quantity 3 at location 2, location 1's balance drops by 5, location 2's
    /// rises by 3, and the item's in-memory quantity moves by −5 and then +3.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(SRV originalSrv, SRV newSrv)
    {
        if (newSrv.ID == 0)
        {
            return new(false, "Save transaction first!");
        }
        if (string.IsNullOrWhiteSpace(newSrv.Source))
        {
            return new(false, "A Valid Source is Required");
        }
        if (newSrv.CartItems.Count == 0)
        {
            return new(false, "There is no Item to Submit");
        }
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        // Only newSrv.ID is read, so both arguments must describe the same stored transaction.
        command.Parameters.AddWithValue("@id", newSrv.ID);
        command.Parameters.AddWithValue("@sourceid", newSrv.Source);
        // The original lines are reversed at originalSrv's location and the new ones applied at
        // newSrv's, which the UPDATE below stores.
        command.Parameters.AddWithValue("@locationid", newSrv.Location.ID);
        command.Parameters.AddWithValue("@original_locationid", originalSrv.Location.ID);
        command.Parameters.AddWithValue("@total", newSrv.TotalAmount);
        command.Parameters.AddWithValue("@othercharges", newSrv.OtherCharges);
        command.Parameters.AddWithValue("@discount", newSrv.Discount);
        command.Parameters.AddWithValue("@note", newSrv.Note ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@invoicestatus", newSrv.Status);
        command.CommandText = @"Update srv set sourceid = @sourceid, locationid = @locationid, discount = @discount, othercharges = @othercharges, 
                note = @note, total = @total, 
                invoicestatus = @invoicestatus where id = @id";
        await command.ExecuteNonQueryAsync();
        // The original_ names let the old and new item parameters sit in one collection without
        // clashing.
        SqlParameter originalItemParameter = command.Parameters.Add("@original_itmid", SqlDbType.Int);
        SqlParameter originalQtyParameter = command.Parameters.Add("@original_qty", SqlDbType.Decimal);
        foreach (var ct in originalSrv.CartItems)
        {
            originalItemParameter.Value = ct.Item.ID;
            originalQtyParameter.Value = ct.Quantity;
            // This deletes every srvline row of that item for this txid, even if the item appeared
            // more than once.
            command.CommandText = @"delete from srvline where txid = @id and itmid = @original_itmid";
            await command.ExecuteNonQueryAsync();
            command.CommandText = @"update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @original_itmid";
            await command.ExecuteNonQueryAsync();
            command.CommandText = @"update inventory_balance_by_location set currentbalance = currentbalance - @original_qty 
                            where inventoryid = @original_itmid and locationid = @original_locationid";
            await command.ExecuteNonQueryAsync();
            // The in-memory decrease happens per item, before commit.
            ct.Item.CutQuantityOnHand(ct.Quantity);
        }
        //add new cartitems
        SqlParameter itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        SqlParameter qtyParameter = command.Parameters.Add("@qty", SqlDbType.Real);
        SqlParameter priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
        SqlParameter discountTypeParameter = command.Parameters.Add("@discounttype", SqlDbType.Int);
        SqlParameter discountValueParameter = command.Parameters.Add("@discountvalue", SqlDbType.Decimal);
        SqlParameter costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);
        foreach (var ct in newSrv.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;
            priceParameter.Value = ct.UnitPrice;
            discountTypeParameter.Value = ct.DiscountType;
            discountValueParameter.Value = ct.DiscountAmount;
            costParameter.Value = ct.UnitCost;
            command.CommandText = @"Insert into srvline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)
                    values (@id, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
            await command.ExecuteNonQueryAsync();
            // The item's unit_cost is set to this line's cost; when several lines hold the same
            // item, the last one wins.
            command.CommandText = @"update activeinventory set usagecount = usagecount + 1, lastused = getdate(), unit_cost = @unitcost where id = @itmid";

            await command.ExecuteNonQueryAsync();
            command.CommandText = @"update inventory_balance_by_location set currentbalance = currentbalance + @qty 
                            where inventoryid = @itmid and locationid = @locationid";
            // An item with no balance row at the location yet gets one holding the quantity, as in
            // SaveRemoteAsync.
            if (await command.ExecuteNonQueryAsync() == 0)
            {
                command.CommandText = @"insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values 
                            (@itmid, @qty, @locationid)";
                await command.ExecuteNonQueryAsync();
            }
            // The in-memory increase mirrors the balance added at newSrv's location.
            ct.Item.RaiseQuantityOnHand(ct.Quantity);

        }
        transaction.Commit();

        return new(true, "Success");
    }

    /// <summary>
    /// Inserts the transaction and its lines into SQL Server, applies stock and usage changes, and
    /// on commit removes the local SQLite copy. Any exception inside the try returns the failure
    /// response; the uncommitted SQL transaction goes away with the connection, and the unsaved_srv
    /// rows remain. DeleteLocalAsync runs after the commit inside the same try, so an error there
    /// also returns failure even though the server rows are already stored.
    /// </summary>
    public static async Task<FensatixResponse> SaveRemoteAsync(SRV srv)
    {
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        try
        {
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@sourceid", srv.Source);
            command.Parameters.AddWithValue("@transactiondate", srv.TransactionDate);
            command.Parameters.AddWithValue("@total", srv.TotalAmount);
            command.Parameters.AddWithValue("@othercharges", srv.OtherCharges);
            command.Parameters.AddWithValue("@discount", srv.Discount);
            command.Parameters.AddWithValue("@note", srv.Note ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@sessionID", srv.sessionID);
            command.Parameters.AddWithValue("@invoicestatus", srv.Status);
            command.Parameters.AddWithValue("@userass", srv.AssociatedUser);
            command.Parameters.AddWithValue("@locationid", srv.Location.ID);
            // The created column is not supplied, so its value comes from the server, and OUTPUT
            // returns it together with the new identity.
            command.CommandText = @"insert into srv (transactiondate, userass, total, sessionID, sourceid,
                invoicestatus, locationid, note, othercharges, discount) 
                output inserted.id, inserted.created values (@transactiondate, @userass, @total, @sessionID, 
                @sourceid, @invoicestatus, @locationid, @note, @othercharges, @discount)";
            await using SqlDataReader reader = await command.ExecuteReaderAsync();
            {
                while (await reader.ReadAsync())
                {
                    // Once ID is nonzero, UpdateAsync and DeleteAsync will accept this SRV.
                    srv.ID = reader.GetInt32(0);
                    srv.Created = reader.GetDateTime(1);
                }
            }
            await reader.CloseAsync();

            // @txid holds the identity just returned and links each line to the new header.
            command.Parameters.AddWithValue("@txid", srv.ID);
            SqlParameter itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
            SqlParameter qtyParameter = command.Parameters.Add("@qty", SqlDbType.Real);
            SqlParameter priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
            SqlParameter discountTypeParameter = command.Parameters.Add("@discounttype", SqlDbType.Int);
            SqlParameter discountValueParameter = command.Parameters.Add("@discountvalue", SqlDbType.Decimal);
            SqlParameter costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);
            foreach (CartItem ct in srv.CartItems)
            {
                itemParameter.Value = ct.Item.ID;
                qtyParameter.Value = ct.Quantity;
                priceParameter.Value = ct.UnitPrice;
                discountTypeParameter.Value = ct.DiscountType;
                discountValueParameter.Value = ct.DiscountAmount;
                costParameter.Value = ct.UnitCost;
                command.CommandText = @"Insert into srvline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)
                    values (@txid, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
                await command.ExecuteNonQueryAsync();
                command.CommandText = @"update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";

                await command.ExecuteNonQueryAsync();
                // The row count decides whether the location balance is updated or created.
                command.CommandText = @"select count(*) from inventory_balance_by_location where inventoryid = @itmid and locationid = @locationid";
                int? result = await command.ExecuteScalarAsync() as int?;
                // When exactly one balance row exists, the quantity is added to it; only this
                // branch writes unit_cost.
                if (result == 1)
                {
                    command.CommandText = @"update activeinventory set usagecount = usagecount + 1, lastused = getdate(), unit_cost = @unitcost where id = @itmid";
                    await command.ExecuteNonQueryAsync();
                    command.CommandText = @"update inventory_balance_by_location set currentbalance = currentbalance + @qty 
                            where inventoryid = @itmid and locationid = @locationid";
                    await command.ExecuteNonQueryAsync();
                }
                else
                {
                    // Otherwise a new balance row starts with the line's quantity, e.g. 6 for a
                    // first delivery of 6.
                    command.CommandText = @"insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values 
                            (@itmid, @qty, @locationid)";
                    await command.ExecuteNonQueryAsync();
                    command.CommandText = @"update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
                    await command.ExecuteNonQueryAsync();
                }
                // The in-memory increase happens per item, before commit.
                ct.Item.RaiseQuantityOnHand(ct.Quantity);

            }
            await transaction.CommitAsync();
            // The local copy is removed only after the server commit, so a failed save leaves it
            // in place.
            await DeleteLocalAsync(srv);
            return new(true, "Success");
        }
        catch
        {
            return new(false, "Failed to Save!");
        }
    }
    /// <summary>
    /// Deletes the local lines, then the header, for srv.LocalID in one SQLite transaction. The
    /// database path must match the one SaveAsync writes to.
    /// </summary>
    public static async Task<FensatixResponse> DeleteLocalAsync(SRV srv)
    {
        string connection = $"Data Source={Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @$"Galrirex Worxpace", "fensatix_local.db")}";
        using SqliteConnection newcon = new(connection);
        using SqliteCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqliteTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", srv.LocalID);
        command.CommandText = @"delete from unsaved_srvline where txid = @id";

        await command.ExecuteNonQueryAsync();
        command.CommandText = @"delete from unsaved_srv where id = @id";

        await command.ExecuteNonQueryAsync();

        transaction.Commit();
        return new(true, "Success");
    }

    /// <summary>
    /// Loads headers whose created time falls within the range, then the lines of each header.
    /// BETWEEN includes both ends, so an endDate with a midnight time leaves out rows created later
    /// that day. The filter is on created, not transactiondate.
    /// </summary>
    public static async Task<List<SRV>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        List<SRV> srvs = [];
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await connection.OpenAsync();
        await using SqlCommand command = connection.CreateCommand();


        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        command.CommandText = @"SELECT id,  transactiondate, userass, sessionID, sourceid,
                        invoicestatus, locationid, created, note, othercharges, discount FROM srv where created between @startdate and @enddate order by created desc";

        await using SqlDataReader reader = await command.ExecuteReaderAsync();
        {
            while (await reader.ReadAsync())
            {
                srvs.Add(new(reader.GetString("sourceid"),
                reader.GetInt32("userass"),
                BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                    OtherCharges = reader[reader.GetOrdinal("otherCharges")] is DBNull
                    ? 0
                    : reader.GetDecimal("otherCharges"),
                    Discount = reader[reader.GetOrdinal("discount")] is DBNull
                    ? 0
                    : reader.GetDecimal("discount"),
                    Status = (InvoiceStatus)reader.GetInt32("invoicestatus")
                });

            }
            // The reader is closed before the per-header line queries run on the same connection.
            await reader.CloseAsync();

            // One @id parameter is reused; each header costs one more round trip to the server.
            SqlParameter IDPar = command.Parameters.Add("@id", SqlDbType.Int);
            foreach (var srv in srvs)
            {
                IDPar.Value = srv.ID;
                command.CommandText = @"select itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from srvline where txid = @id";
                // reader1 is closed at the end of each iteration so the next ExecuteReaderAsync
                // can run.
                SqlDataReader reader1 = await command.ExecuteReaderAsync();
                while (await reader1.ReadAsync())
                {
                    srv.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
                    reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"),
                    reader1.GetDecimal("discountvalue"))
                    {
                        UnitPrice = reader1.GetDecimal("unitprice"),
                        UnitCost = reader1.GetDecimal("unitcost"),
                        
                    });
                }
                await reader1.CloseAsync();
            }
            // The list is sorted again by Created, newest first, matching the SQL order, and a new
            // list is returned.
            return [.. srvs.OrderByDescending(x => x.Created)];

        }
    }

}
