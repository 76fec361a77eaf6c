/*
 * Stores, reads, edits and deletes SIV vouchers and their lines, and moves item quantities out of
 * a source location's balance and into a destination's in inventory_balance_by_location on SQL
 * Server. A save first writes the voucher to tables in a local SQLite file and then hands it to
 * SaveRemoteAsync on a separate thread. Once the SQL Server insert commits, DeleteLocalAsync
 * removes the local copy by LocalID. Updates and deletes each run against SQL Server in one
 * transaction, and they reverse the lines of the voucher object passed in before rewriting or
 * removing them. RetrieveAsync and GetManyAsync rebuild vouchers from header and line rows,
 * resolving locations and items through BusinessLocationSqlRepository and InventorySqlRepository.
 */
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// Retrieval, remote save, local delete and range reads are static methods and need no instance;
/// save, update and delete are instance methods.
/// </summary>
public class SivSqlRepository : ITransactionRepository<SIV>
{
    public static async Task<SIV?> RetrieveAsync(int id)
    {
        SIV? siv = null;
        await using SqlConnection con = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = con.CreateCommand();
        await con.OpenAsync();

        command.Parameters.AddWithValue("@id", id);
        command.CommandText = "select transactiondate, created, userass, total, sessionID, destinationid, \r\n                    note, othercharges, discount, invoicestatus, locationid \r\n                from siv where id = @id";
        await using SqlDataReader reader = await command.ExecuteReaderAsync();
        // Each row read replaces siv, so if several rows matched, the last one would be kept.
        while (await reader.ReadAsync())
        {
            // The destination is found with First over BusinessLocationSqlRepository.All, which
            // throws InvalidOperationException if no location has that id; TakeData is then
            // applied to the same reader row.
            siv = new SIV(BusinessLocationSqlRepository.All.Where(x => x.ID == reader.GetInt32("destinationid")).First(),
            reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")]) { ID = id }.TakeData(reader);
        }
        // SqlClient allows one open reader per connection by default, so the header reader must be
        // closed before the same command runs the line query.
        await reader.CloseAsync();
        if (siv == null)
        {
            return siv;
        }
        
        SqlParameter IDPar = command.Parameters["@id"];


        command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                    from sivline where txid = @id";
        // The @id parameter from the header query is reused, and its value is set again from
        // siv.ID, which equals id here.
        IDPar.Value = siv.ID;
        await using SqlDataReader reader1 = await command.ExecuteReaderAsync();
        while (await reader1.ReadAsync())
        {
            // Each line row becomes a CartItem built from the InventorySqlRepository.AllById entry
            // for its itmid; UnitPrice and UnitCost are then set from the stored row.
            siv.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
            reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"),
            reader1.GetDecimal("discountvalue"))
            {
                UnitPrice  = reader1.GetDecimal("unitprice"),
                UnitCost = reader1.GetDecimal("unitcost"),
            });
        }
        await reader.CloseAsync();

        return siv;
    }

    /// <summary>
    /// Copies a saved voucher to backupschema and undoes its stock movement, all in one SQL Server
    /// transaction. A voucher with ID 0 has no server row, so it is refused before any connection
    /// opens.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(SIV siv)
    {
        if (siv.ID == 0)
        {
            return new FensatixResponse(false, "Transaction not saved yet!");
        }
        
        await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        
        await newcon.OpenAsync();
        
        // Every statement below is enlisted in this transaction, so the backup copies, balance
        // changes and deletes take effect together at the commit.
        SqlTransaction transaction = newcon.BeginTransaction();

        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", siv.ID);
        command.Parameters.AddWithValue("@locationid", siv.Location.ID);
        command.Parameters.AddWithValue("@destinationid", siv.Destination.ID);
        // The deleting user's name comes from the current thread principal, or an empty string
        // when there is none; the id comes from the active session's host user.
        command.Parameters.AddWithValue("@deletedbyname",
            System.Threading.Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);

        // Header and lines are copied to the backup tables before anything is deleted, so the
        // backup holds the stored rows, and the deleting user's name and id are added to the
        // header copy.
        command.CommandText = "INSERT INTO backupschema.siv (id, transactiondate, created, userass, total, sessionID, destinationid, \r\n                note, othercharges, discount, invoicestatus, \r\n                locationid, deletedbyname, deletedbyid) select id, transactiondate, created, userass, total, sessionID, destinationid, \r\n                note, othercharges, discount, invoicestatus, \r\n                locationid, @deletedbyname, @deletedbyid from siv where id = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText =
            "insert into backupschema.sivline (txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue)\r\n                " +
            "SELECT txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue " +
            "from sivline where txid = @id";
        await command.ExecuteNonQueryAsync();

        // These two parameters are added once, and only their values change from one item to the
        // next.
        SqlParameter itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        SqlParameter qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);

        // Balances are reversed from siv.CartItems in memory, not from the stored sivline rows.
        // Example: a line of 5 of item 7 issued from location 1 to location 2 adds 5 to item 7's
        // balance at location 1 and subtracts 5 at location 2.
        foreach (var item in siv.CartItems)
        {
            itemParameter.Value = item.Item.ID;
            qtyParameter.Value = item.Quantity;
            
            command.CommandText = "delete from sivline where txid = @id and itmid = @itmid";
            await command.ExecuteNonQueryAsync();
            
            
            command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance + @qty \r\n                            where inventoryid = @itmid and locationid = @locationid";
            await command.ExecuteNonQueryAsync();
            command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance - @qty \r\n                            where inventoryid = @itmid and locationid = @destinationid";
            await command.ExecuteNonQueryAsync();
        }
        
        // This removes any stored lines whose item was not in CartItems, and then the header, so
        // no line is left referring to a deleted header.
        command.CommandText = "delete from sivline where txid = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "delete from siv where id = @id";
        await command.ExecuteNonQueryAsync();
        // The commit is reached only when every statement above has succeeded; an exception before
        // this point leaves the transaction uncommitted.
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Writes the voucher to the local SQLite store and returns success as soon as that local write
    /// commits. The SQL Server write happens afterwards on another thread, and its result is not
    /// returned to the caller.
    /// </summary>
    public async Task<FensatixResponse> SaveAsync(SIV siv)
    {
        // A voucher needs at least one cart item and a destination with a non-zero ID; either
        // check fails before the local database is touched.
        if (!siv.CartItems.Any())
        {
            return new FensatixResponse(false, "There is no Item to Submit");
        }

        if (siv.Destination.ID == 0)
        {
            return new FensatixResponse(false, "A Valid Destination is Required");
        }
        // The local database file sits under the user's application data folder. DeleteLocalAsync
        // builds the same path, and both paths must match for the local copy to be removed.
        var cs = "Data Source=" +
                 (Path.Combine(
                     Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                     "Galrirex Worxpace",
                     "fensatix_local.db"));
        using SqliteConnection newcon = new SqliteConnection(cs);
        
        using SqliteCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        
        // Create tables if they dont exist
        command.CommandText = @"CREATE TABLE IF NOT EXISTS unsaved_siv (
                        id                 INTEGER PRIMARY KEY AUTOINCREMENT,
                        transactiondate    TEXT,
                        userass            INETEGER NOT NULL,
                        total              REAL,
                        sessionID          INTEGER,
                        amountpaid         REAL,
                        destinationid      INTEGER NOT NULL,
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
        // Table creation runs before the transaction starts, so the schema stays in place even
        // when a later insert fails.
        await command.ExecuteNonQueryAsync();
        // Because of the UNIQUE constraint on (txid, itmid), a cart that holds the same item twice
        // fails the line insert, and CommitAsync is never reached.
        command.CommandText = @"CREATE TABLE IF NOT EXISTS unsaved_sivline (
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
        command.Parameters.AddWithValue("@destinationid", siv.Destination.ID);
        command.Parameters.AddWithValue("@transactiondate", siv.TransactionDate);
        command.Parameters.AddWithValue("@total", siv.TotalAmount);
        command.Parameters.AddWithValue("@othercharges", siv.OtherCharges);
        command.Parameters.AddWithValue("@discount", siv.Discount);
        command.Parameters.AddWithValue("@note", (object?)siv.Note ?? DBNull.Value);
        command.Parameters.AddWithValue("@sessionID", siv.sessionID);
        command.Parameters.AddWithValue("@invoicestatus", siv.Status);
        command.Parameters.AddWithValue("@userass", siv.AssociatedUser);
        command.Parameters.AddWithValue("@locationid", siv.Location.ID);

        command.CommandText =
            "insert into unsaved_siv (transactiondate, userass, total, sessionID, destinationid,\r\n                invoicestatus, locationid, note) " +
            "values (@transactiondate, @userass, @total, @sessionID, " +
            "@destinationid, @invoicestatus, @locationid, @note) returning id";
        // RETURNING id yields the autoincrement key of the new local header. It is kept in
        // siv.LocalID so the lines can point to it and DeleteLocalAsync can find it later.
        SqliteDataReader reader = await command.ExecuteReaderAsync();
        while(await reader.ReadAsync())
        {
            siv.LocalID = reader.GetInt32(0);
        }

        await reader.CloseAsync();
        // @txid can be added only after the header insert, once LocalID is known.
        command.Parameters.AddWithValue("@txid", siv.LocalID);
        SqliteParameter itemParameter = command.Parameters.Add("@itmid", SqliteType.Integer);
        SqliteParameter qtyParameter = command.Parameters.Add("@qty", SqliteType.Real);
        SqliteParameter priceParameter = command.Parameters.Add("@unitprice", SqliteType.Real);
        SqliteParameter discountTypeParameter = command.Parameters.Add("@discounttype", SqliteType.Integer);
        SqliteParameter discountValueParameter = command.Parameters.Add("@discountvalue", SqliteType.Real);
        SqliteParameter costParameter = command.Parameters.Add("@unitcost", SqliteType.Real);

        // The six line parameters are reassigned for each item while the command text stays the
        // same insert.
        foreach (var item in siv.CartItems)
        {
            itemParameter.Value = item.Item.ID;
            qtyParameter.Value = item.Quantity;
            priceParameter.Value = item.UnitPrice;
            discountTypeParameter.Value = item.DiscountType;
            discountValueParameter.Value = item.DiscountAmount;
            costParameter.Value = item.UnitCost;
            
            command.CommandText =
                "Insert into unsaved_sivline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)\r\n                    values (@txid, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
            await command.ExecuteNonQueryAsync();

        }

        await transaction.CommitAsync();

        // The new thread only starts SaveRemoteAsync: the async lambda returns at its first await,
        // and the rest continues on whatever thread completes that await. The returned response is
        // discarded, so after a failed remote save the voucher stays in the local tables.
        Thread thread = new Thread(async () => await SaveRemoteAsync(siv));
        thread.Start();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Rewrites a saved voucher on SQL Server in one transaction. The header fields are
    /// overwritten, the stock movement of originalSiv is undone, and newSiv's lines are inserted
    /// and moved again, possibly between different locations.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(SIV originalSiv, SIV newSiv)
    {
        // Validation order: the voucher must already have a server ID, then a destination with a
        // non-zero ID, then at least one cart item.
        if (newSiv.ID == 0)
        {
            return new FensatixResponse(false, "Save transaction first!");
        }
        if (newSiv.Destination.ID == 0)
        {
            return new FensatixResponse(false, "A Valid Destination is Required");
        }
        if (newSiv.CartItems.Count == 0)
        {
            return new FensatixResponse(false, "There is no Item to Submit");
        }
        await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        
        await newcon.OpenAsync();
        
        SqlTransaction transaction = newcon.BeginTransaction();

        command.Transaction = transaction;

        
        command.Parameters.AddWithValue("@id", newSiv.ID);
        command.Parameters.AddWithValue("@destinationid", newSiv.Destination.ID);
        command.Parameters.AddWithValue("@locationid", newSiv.Location.ID);
        command.Parameters.AddWithValue("@original_destinationid", originalSiv.Destination.ID);
        command.Parameters.AddWithValue("@original_locationid", originalSiv.Location.ID);
        command.Parameters.AddWithValue("@total", newSiv.TotalAmount);
        command.Parameters.AddWithValue("@othercharges", newSiv.OtherCharges);
        command.Parameters.AddWithValue("@discount", newSiv.Discount);
        command.Parameters.AddWithValue("@note", (object?)newSiv.Note ?? DBNull.Value);
        command.Parameters.AddWithValue("@invoicestatus", newSiv.Status);

        // Only these header columns change. The transaction date, user and session keep their
        // stored values.
        command.CommandText = "Update siv set destinationid = @destinationid, locationid = @locationid, discount = @discount, othercharges = @othercharges, \r\n                note = @note, total = @total, \r\n                invoicestatus = @invoicestatus where id = @id";
        await command.ExecuteNonQueryAsync();
        
        // Separate @original_ parameters let the reversal use the old item, quantity and locations
        // while the new values are already on the command.
        SqlParameter originalItemParameter = command.Parameters.Add("@original_itmid", SqlDbType.Int);
        SqlParameter originalQtyParameter = command.Parameters.Add("@original_qty", SqlDbType.Decimal);
        
        // Lines are reversed from originalSiv, which the caller must supply as the voucher's state
        // before editing, at its own source and destination. Any stored line whose item is not in
        // that list is neither deleted nor reversed.
        foreach (var item in originalSiv.CartItems)
        {
            originalItemParameter.Value = item.Item.ID;
            originalQtyParameter.Value = item.Quantity;
            
            command.CommandText = "delete from sivline where txid = @id and itmid = @original_itmid";
            await command.ExecuteNonQueryAsync();
            
            
            // Example: if 4 of item 3 originally went from location 1 to location 2, this step
            // returns 4 to location 1 and the next takes 4 from location 2, even when newSiv uses
            // other locations.
            command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance + @original_qty \r\n                            where inventoryid = @original_itmid and locationid = @original_locationid";
            await command.ExecuteNonQueryAsync();
            command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance - @original_qty \r\n                            where inventoryid = @original_itmid and locationid = @original_destinationid";
            await command.ExecuteNonQueryAsync();
        }
        
        // These parameters carry newSiv's lines and are added only after the reversal loop has
        // finished.
        SqlParameter itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        SqlParameter qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
        SqlParameter priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
        SqlParameter discountTypeParameter = command.Parameters.Add("@discounttype", SqlDbType.Int);
        SqlParameter discountValueParameter = command.Parameters.Add("@discountvalue", SqlDbType.Decimal);
        SqlParameter costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);

        foreach (var item in newSiv.CartItems)
        {
            itemParameter.Value = item.Item.ID;
            qtyParameter.Value = item.Quantity;
            priceParameter.Value = item.UnitPrice;
            discountTypeParameter.Value = item.DiscountType;
            discountValueParameter.Value = item.DiscountAmount;
            costParameter.Value = item.UnitCost;
            
            command.CommandText =
                "Insert into sivline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)\r\n                    values (@id, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
            await command.ExecuteNonQueryAsync();
            
            command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
            await command.ExecuteNonQueryAsync();

            // The new quantity leaves the new source location's balance; the destination side
            // follows below.
            command.CommandText =
                "update inventory_balance_by_location set currentbalance = currentbalance - @qty \r\n                            where inventoryid = @itmid and locationid = @locationid";
            await command.ExecuteNonQueryAsync();
            
            // The count decides between adding to an existing destination balance row and creating
            // one. Any result other than exactly 1, including 0, takes the insert path, which
            // starts the new row at the line quantity.
            command.CommandText = "select count(*) from inventory_balance_by_location where inventoryid = @itmid and locationid = @destinationid";
            var balanceCount = await command.ExecuteScalarAsync() as int?;
            if (balanceCount == 1)
            {
                command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
                await command.ExecuteNonQueryAsync();
                command.CommandText =
                    "update inventory_balance_by_location set currentbalance = currentbalance + @qty \r\n                            where inventoryid = @itmid and locationid = @destinationid";
                await command.ExecuteNonQueryAsync();

            }
            else
            {
                command.CommandText =
                    "insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values \r\n                            (@itmid, @qty, @destinationid)";
                await command.ExecuteNonQueryAsync();
                command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
                await command.ExecuteNonQueryAsync();
            }

            
        }

        // The header change, the reversal and the new lines are committed together here.
        transaction.Commit();

        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Inserts the voucher and its lines on SQL Server and applies the stock movement, then removes
    /// the local copy and adjusts the in-memory items. Any exception, including one raised while
    /// opening the connection, is caught and turned into a failure response, so callers never
    /// receive an exception.
    /// </summary>
    public static async Task<FensatixResponse> SaveRemoteAsync(SIV siv)
    {
        await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        
        try
        {
            await newcon.OpenAsync();
        
            // Nothing inside this transaction is kept unless the commit below is reached.
            SqlTransaction transaction = newcon.BeginTransaction();

            command.Transaction = transaction;
            command.Parameters.AddWithValue("@destinationid", siv.Destination.ID);
            command.Parameters.AddWithValue("@transactiondate", siv.TransactionDate);
            command.Parameters.AddWithValue("@total", siv.TotalAmount);
            command.Parameters.AddWithValue("@othercharges", siv.OtherCharges);
            command.Parameters.AddWithValue("@discount", siv.Discount);
            command.Parameters.AddWithValue("@note", (object?)siv.Note ?? DBNull.Value);
            command.Parameters.AddWithValue("@sessionID", siv.sessionID);
            command.Parameters.AddWithValue("@invoicestatus", siv.Status);
            command.Parameters.AddWithValue("@userass", siv.AssociatedUser);
            command.Parameters.AddWithValue("@locationid", siv.Location.ID);

            // OUTPUT inserted.id, inserted.created returns the server-assigned key and creation
            // time. Both are written back to siv so later updates and deletes can address this
            // row.
            command.CommandText =
                "insert into siv (transactiondate, userass, total, sessionID, destinationid,\r\n                invoicestatus, locationid, note, othercharges, discount) " +
                "output inserted.id, inserted.created values (@transactiondate, @userass, @total, @sessionID, " +
                "@destinationid, @invoicestatus, @locationid, @note, @othercharges, @discount)";
            SqlDataReader reader = await command.ExecuteReaderAsync();
            try
            {
                while (await reader.ReadAsync())
                {
                    siv.ID = reader.GetInt32(0);
                    siv.Created = reader.GetDateTime(1);
                }

                await reader.CloseAsync();
                // @txid takes the new server id. LocalID is left unchanged, so DeleteLocalAsync
                // can still find the SQLite rows.
                command.Parameters.AddWithValue("@txid", siv.ID);
                SqlParameter itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
                SqlParameter qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
                SqlParameter priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
                SqlParameter discountTypeParameter = command.Parameters.Add("@discounttype", SqlDbType.Int);
                SqlParameter discountValueParameter = command.Parameters.Add("@discountvalue", SqlDbType.Decimal);
                SqlParameter costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);

                foreach (var item in siv.CartItems)
                {
                    itemParameter.Value = item.Item.ID;
                    qtyParameter.Value = item.Quantity;
                    priceParameter.Value = item.UnitPrice;
                    discountTypeParameter.Value = item.DiscountType;
                    discountValueParameter.Value = item.DiscountAmount;
                    costParameter.Value = item.UnitCost;

                    command.CommandText =
                        "Insert into sivline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)\r\n                    values (@txid, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText =
                        "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
                    await command.ExecuteNonQueryAsync();

                    // For each line, the quantity leaves the source balance and enters the
                    // destination balance, with the same count check as UpdateAsync choosing
                    // between update and insert. Example: 5 of item 7 from location 1 to location
                    // 2 lowers location 1 by 5 and raises location 2's row by 5, or creates it at
                    // 5.
                    command.CommandText =
                        "update inventory_balance_by_location set currentbalance = currentbalance - @qty \r\n                            where inventoryid = @itmid and locationid = @locationid";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText =
                        "select count(*) from inventory_balance_by_location where inventoryid = @itmid and locationid = @destinationid";
                    var balanceCount = await command.ExecuteScalarAsync() as int?;
                    if (balanceCount == 1)
                    {
                        command.CommandText =
                            "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
                        await command.ExecuteNonQueryAsync();
                        command.CommandText =
                            "update inventory_balance_by_location set currentbalance = currentbalance + @qty \r\n                            where inventoryid = @itmid and locationid = @destinationid";
                        await command.ExecuteNonQueryAsync();
                    }
                    else
                    {
                        command.CommandText =
                            "insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values \r\n                            (@itmid, @qty, @destinationid)";
                        await command.ExecuteNonQueryAsync();
                        command.CommandText =
                            "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
                        await command.ExecuteNonQueryAsync();
                    }
                }
                // The commit comes before the local cleanup. An exception from DeleteLocalAsync or
                // CutQuantityOnHand still lands in the catch and returns a failure response, while
                // the server rows stay saved.
                await transaction.CommitAsync();
                await DeleteLocalAsync(siv);
                foreach (var item in siv.CartItems)
                {
                    // This runs only after both the server commit and the local delete, so the
                    // in-memory items are adjusted only once the server holds the voucher.
                    item.Item.CutQuantityOnHand(item.Quantity);
                }

                return new FensatixResponse(true, "Success");
            }
            finally
            {
                // The reader is disposed on every path that got past ExecuteReaderAsync, including
                // exceptions raised inside the line loop.
                await reader.DisposeAsync();
            }
        }
        catch
        {
            // The exception itself is not kept, and the local rows remain because DeleteLocalAsync
            // was not reached.
            return new FensatixResponse(false, "Failed to Save!");
        }
    }

    /// <summary>
    /// Removes the local pending copy identified by siv.LocalID, lines first and then the header,
    /// in one SQLite transaction. A LocalID that matches no row deletes nothing and still reports
    /// success.
    /// </summary>
    public static async Task<FensatixResponse> DeleteLocalAsync(SIV siv)
    {
        // This path must be identical to the one SaveAsync writes to, or the pending rows are
        // never found.
        var cs = "Data Source=" +
                 (Path.Combine(
                     Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                     "Galrirex Worxpace",
                     "fensatix_local.db"));
        using SqliteConnection newcon = new SqliteConnection(cs);
        using SqliteCommand command = newcon.CreateCommand();
        
        await newcon.OpenAsync();
        
        SqliteTransaction transaction = newcon.BeginTransaction();

        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", siv.LocalID);

        command.CommandText =
            "delete from unsaved_sivline where txid = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText =
            "delete from unsaved_siv where id = @id";
        await command.ExecuteNonQueryAsync();
        
        transaction.Commit();

        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Loads every voucher whose created time lies between startDate and endDate, both ends
    /// included by SQL BETWEEN, newest first. Each voucher's lines are then read with a separate
    /// query on the same connection. The filter uses created, not transactiondate.
    /// </summary>
    public static async Task<List<SIV>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        List<SIV> sivs = new List<SIV>();
        await using SqlConnection connection = new SqlConnection(FensatixSettings.ConnectionString);
        await connection.OpenAsync();
        await using SqlCommand command = connection.CreateCommand();
        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        command.CommandText = "SELECT id,  transactiondate, userass, sessionID, destinationid,\r\n                        invoicestatus, locationid, created, note, othercharges, discount FROM siv where created between @startdate and @enddate order by created desc";
        await using SqlDataReader reader =
            await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // A null note becomes null, and a null othercharges or discount becomes 0. The
            // destination lookup through First throws InvalidOperationException if no location has
            // that id.
            sivs.Add(new SIV(BusinessLocationSqlRepository.All.Where(x => x.ID == reader.GetInt32("destinationid")).First(),
                    reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")]){
                    ID = reader.GetInt32("id"),
                Created = reader.GetDateTime("created"),
                sessionID = reader.GetInt32("sessionID"),
                TransactionDate = reader.GetDateTime("transactiondate"),
                Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                OtherCharges = reader[reader.GetOrdinal("otherCharges")] is DBNull ? 0 : reader.GetDecimal("otherCharges"),
                Discount = reader[reader.GetOrdinal("discount")] is DBNull ? 0 : reader.GetDecimal("discount"),
                Status = (InvoiceStatus)reader.GetInt32("invoicestatus")
            });
        }
        
        // The header reader must be closed before the per-voucher line queries reuse this command
        // and connection.
        await reader.CloseAsync();

        // One @id parameter serves every line query; only its value changes for each voucher.
        SqlParameter IDPar = command.Parameters.Add("@id", SqlDbType.Int);


        foreach (var siv in sivs)
        {
            IDPar.Value = siv.ID;
            command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                    from sivline where txid = @id";
            // Each line reader is closed at the end of its pass, before the next voucher's query
            // runs.
            SqlDataReader reader1 = await command.ExecuteReaderAsync();
            while (await reader1.ReadAsync())
            {
                siv.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
                    reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"),
                    reader1.GetDecimal("discountvalue"))
                {
                    UnitPrice = reader1.GetDecimal("unitprice"),
                    UnitCost = reader1.GetDecimal("unitcost")
                });
            }

            await reader1.CloseAsync();
        }

        // The rows were already sorted by created in SQL. Sorting again in memory by the Created
        // value read back gives the same newest-first order.
        return sivs.OrderByDescending(x => x.Created).ToList();
    }
}
