/*
 * Stores and reads requisitions, which are a header plus item lines, in a SQL Server database,
 * with a local SQLite file used as a staging store. SaveAsync writes the header and lines into
 * unsaved_ tables in the local file and commits. It then starts a thread that runs
 * SaveRemoteAsync, which inserts the rows on the server, calls DeleteLocalAsync to drop the staged
 * copy, and cuts each item's stock. RetrieveAsync and GetManyAsync read headers first and then
 * each header's lines, resolving locations and items through the AllById lookups of other
 * repositories. LocalID ties a requisition to its staged rows, while ID ties it to server rows,
 * where 0 means not saved there yet.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;
/// <summary>
/// Validation failures come back as a FensatixResponse with a false flag and a message rather than
/// as exceptions. Only SaveRemoteAsync catches database errors; the other methods let them
/// propagate.
/// </summary>
public class RequisitionSqlRepository : Fensatix.DataAccess.Base.ITransactionRepository<Requisition>
{
    /// <summary>
    /// Returns null when no header row has this id. Otherwise it fills CartItems by reusing the
    /// same command for a second query, which can only run after the header reader is closed.
    /// </summary>
    public async static Task<Requisition?> RetrieveAsync(int id)
    {
        Requisition? requisition = null;
        await using var connection = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = connection.CreateCommand();
        command.Parameters.AddWithValue("@id", id);
        command.CommandText = @"SELECT id, transactiondate, userass, sessionID, total, destinationid,
                        invoicestatus, locationid, created, note, othercharges, discount FROM requisition WHERE id = @id";
        await connection.OpenAsync();
        await using var reader = await command.ExecuteReaderAsync();
        // The query filters on id equality, so at most the expected single row is read; if several
        // matched, the last one read would win.
        while (await reader.ReadAsync())
        {
            // The location must already be present in BusinessLocationSqlRepository.AllById. Only
            // note, othercharges and discount are null-checked: a NULL note becomes null and a
            // NULL charge or discount becomes 0. The other columns are read with typed getters
            // that expect a value.
            requisition = new Requisition(
                reader.GetString("destinationid"),
                reader.GetInt32("userass"),
                BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")]
                )
            {
                ID            = reader.GetInt32("id"),
                Created       = reader.GetDateTime("created"),
                sessionID     = reader.GetInt32("sessionID"),
                TotalAmount   = reader.GetDecimal("total"),
                TransactionDate = reader.GetDateTime("transactiondate"),
                Note          = reader["note"] is System.DBNull ? null : reader.GetString("note"),
                OtherCharges  = reader[reader.GetOrdinal("otherCharges")] is System.DBNull ? 0 : reader.GetDecimal("otherCharges"),
                Discount      = reader[reader.GetOrdinal("discount")] is System.DBNull ? 0 : reader.GetDecimal("discount"),
                Status        = (InvoiceStatus)reader.GetInt32("invoicestatus")
            };
        }
        // The reader must be closed here because the command is reused below for the line query on
        // the same connection.
        await reader.CloseAsync();
        if (requisition is null)
            return null;

        // The body runs once, for the requisition just read.
        foreach (Requisition req in new List<Requisition> { requisition })
        {
            // Reuses the @id parameter already attached to the command and sets it to the loaded
            // ID, which is the id that was searched for.
            command.Parameters["@id"].Value = req.ID;
            command.CommandText = @"select itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from requisitionline where txid = @id";
            using var reader1 = await command.ExecuteReaderAsync();
            while ((await reader1.ReadAsync()) is true)
            {
                // Each stored line becomes a CartItem whose item must exist in
                // InventorySqlRepository.AllById. UnitPrice and UnitCost are set after
                // construction from the stored columns, so the line keeps the prices it was saved
                // with.
                req.CartItems.Add(new CartItem(
                    InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
                    reader1.GetDecimal("qty"),
                    (DiscountType)reader1.GetInt32("discounttype"),
                    reader1.GetDecimal("discountvalue"))
                {
                    UnitPrice = reader1.GetDecimal("unitprice"),
                    UnitCost = reader1.GetDecimal("unitcost"),
                });
            }
            await reader1.CloseAsync();
        }
        return requisition;
    }
    /// <summary>
    /// Archives the header and lines into backupschema along with who deleted them, then removes
    /// the live rows, all in one transaction. Commit is the last database step, so an exception at
    /// any earlier statement leaves nothing committed.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(Requisition requisition)
    {
        if (requisition.ID == 0)
        {
            return new FensatixResponse(false, "Transaction not saved yet!");
        }

        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", requisition.ID);
        // The deleter's name is an empty string when there is no current principal, identity or
        // name.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);
        // The backup copies are taken before any delete, since each INSERT ... SELECT reads the
        // live rows that are about to be removed.
        command.CommandText = @"INSERT INTO backupschema.requisition (id, transactiondate, created, userass, total, sessionID, destinationid, 
                note, othercharges, discount, invoicestatus, 
                locationid, deletedbyname, deletedbyid) select id, transactiondate, created, userass, total, sessionID, destinationid, 
                note, othercharges, discount, invoicestatus, 
                locationid, @deletedbyname, @deletedbyid from requisition where id = @id";
        await command.ExecuteNonQueryAsync();
        // The lines are copied by txid, so every stored line of the requisition is archived, not
        // just those in CartItems.
        command.CommandText = @"insert into backupschema.requisitionline (txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue)
                SELECT txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue from requisitionline where txid = @id";
        await command.ExecuteNonQueryAsync();

        // The parameters are created once and only their values change per item, so each loop pass
        // executes against the same command.
        SqlParameter itemParameter = command.Parameters.Add("@itmid", System.Data.SqlDbType.Int);
        SqlParameter qtyParameter = command.Parameters.Add("@qty", System.Data.SqlDbType.Int);

        // Removes the stored line for each item in CartItems, one statement per item.
        foreach (CartItem cartItem in requisition.CartItems)
        {
            itemParameter.Value = cartItem.Item.ID;
            qtyParameter.Value = cartItem.Quantity;
            command.CommandText = @"delete from requisitionline where txid = @id and itmid = @itmid";
            await command.ExecuteNonQueryAsync();

        }
        // Removes any lines still left for this txid, including rows for items that were not in
        // CartItems, so no line outlives its header.
        command.CommandText = @"delete from requisitionline where txid = @id";
        await command.ExecuteNonQueryAsync();
        // The header is deleted last, after all of its lines are gone.
        command.CommandText = @"delete from requisition where id = @id";
        await command.ExecuteNonQueryAsync();

        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }
    /// <summary>
    /// Requires at least one cart item and a non-blank destination. A success response only means
    /// the local staging commit went through; the server write happens afterwards on another
    /// thread, and its result is not part of this response.
    /// </summary>
    public async Task<FensatixResponse> SaveAsync(Requisition requisition)
    {
        if (!requisition.CartItems.Any())
        {
            return new FensatixResponse(false, "There is no Item to Submit");
        }
        if (string.IsNullOrWhiteSpace(requisition.Destination))
        {
            return new FensatixResponse(false, "A Valid Destination is Required");
        }

        // The same path is built in DeleteLocalAsync: a fixed subfolder of the user's
        // application-data folder. Both must agree, or staged rows will never be cleaned up.
        string dbpath = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db");
        using var newcon = new SqliteConnection(dbpath);
        using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        // Runs on every save. IF NOT EXISTS leaves an existing table and its rows unchanged.
        command.CommandText = @"CREATE TABLE IF NOT EXISTS unsaved_requisition (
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
        await command.ExecuteNonQueryAsync();
        // UNIQUE (txid, itmid) means the same item appearing twice in CartItems makes the second
        // line insert throw. The transaction below is then never committed.
        command.CommandText = @"CREATE TABLE IF NOT EXISTS unsaved_requisitionline (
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

        // The transaction starts after the table creation, so the CREATE statements are not part
        // of it.
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@destinationid", requisition.Destination);
        command.Parameters.AddWithValue("@transactiondate", requisition.TransactionDate);
        command.Parameters.AddWithValue("@total", requisition.TotalAmount);
        command.Parameters.AddWithValue("@othercharges", requisition.OtherCharges);
        command.Parameters.AddWithValue("@discount", requisition.Discount);
        // A null Note is sent as DBNull.Value, so it is stored as NULL instead of the parameter
        // having no value.
        command.Parameters.AddWithValue("@note", (object)requisition.Note ?? System.DBNull.Value);
        command.Parameters.AddWithValue("@sessionID", requisition.sessionID);
        command.Parameters.AddWithValue("@invoicestatus", requisition.Status);
        command.Parameters.AddWithValue("@userass", requisition.AssociatedUser);
        command.Parameters.AddWithValue("@locationid", requisition.Location.ID);
        // RETURNING id yields the new autoincrement key, which becomes LocalID. Both the line
        // inserts below and DeleteLocalAsync depend on it.
        command.CommandText = @"insert into unsaved_requisition (transactiondate, userass, total, sessionID, destinationid,
                invoicestatus, locationid, note) 
                values (@transactiondate, @userass, @total, @sessionID, 
                @destinationid, @invoicestatus, @locationid, @note) returning id";
        var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            requisition.LocalID = reader.GetInt32(0);
        }
        await reader.CloseAsync();

        // Staged lines point at the staged header through LocalID, not the server ID, which is
        // still unknown at this point.
        command.Parameters.AddWithValue("@txid", requisition.LocalID);
        SqliteParameter itemParameter = command.Parameters.Add("@itmid", SqliteType.Integer);
        SqliteParameter qtyParameter = command.Parameters.Add("@qty", SqliteType.Real);
        SqliteParameter priceParameter = command.Parameters.Add("@unitprice", SqliteType.Real);
        SqliteParameter discountTypeParameter = command.Parameters.Add("@discounttype", SqliteType.Integer);
        SqliteParameter discountValueParameter = command.Parameters.Add("@discountvalue", SqliteType.Real);
        SqliteParameter costParameter = command.Parameters.Add("@unitcost", SqliteType.Real);

        // Inserts one staged line per cart item with the same command and parameter objects; each
        // pass only changes the values.
        foreach (CartItem cartItem in requisition.CartItems)
        {
            itemParameter.Value = cartItem.Item.ID;
            qtyParameter.Value = cartItem.Quantity;
            priceParameter.Value = cartItem.UnitPrice;
            discountTypeParameter.Value = cartItem.DiscountType;
            discountValueParameter.Value = cartItem.DiscountAmount;
            costParameter.Value = cartItem.UnitCost;
            command.CommandText = @"Insert into unsaved_requisitionline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)
                    values (@txid, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
            await command.ExecuteNonQueryAsync();
        }
        // Staged rows are committed before the server write starts, so they stay in the local file
        // whenever SaveRemoteAsync does not complete.
        await transaction.CommitAsync();
        // The server save runs after the local commit on a new thread, and its FensatixResponse is
        // not observed here. Only a successful SaveRemoteAsync removes the staged rows.
        var saveRemoteThread = new Thread(async () =>
        {
            await SaveRemoteAsync(requisition);
        });
        saveRemoteThread.Start();
        return new FensatixResponse(true, "Success");
    }
    /// <summary>
    /// Requires a server ID, a non-blank destination and at least one line. Transaction date, user,
    /// session and location are left as stored. The lines are replaced by deleting the original
    /// items' rows and inserting the new ones, all in one transaction.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(Requisition originalRequisition, Requisition newRequisition)
    {
        if (newRequisition.ID == 0)
        {
            return new FensatixResponse(false, "Save transaction first!");
        }
        if (string.IsNullOrWhiteSpace(newRequisition.Destination))
        {
            return new FensatixResponse(false, "A Valid Destination is Required");
        }
        if (newRequisition.CartItems.Count == 0)
        {
            return new FensatixResponse(false, "There is no Item to Submit");
        }

        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", newRequisition.ID);
        command.Parameters.AddWithValue("@destinationid", newRequisition.Destination);
        command.Parameters.AddWithValue("@total", newRequisition.TotalAmount);
        command.Parameters.AddWithValue("@othercharges", newRequisition.OtherCharges);
        command.Parameters.AddWithValue("@discount", newRequisition.Discount);
        command.Parameters.AddWithValue("@note", (object)newRequisition.Note ?? System.DBNull.Value);
        command.Parameters.AddWithValue("@invoicestatus", newRequisition.Status);
        // Only these six header columns change. The row is matched by the new requisition's ID.
        command.CommandText = @"Update requisition set destinationid = @destinationid, discount = @discount, othercharges = @othercharges, 
                note = @note, total = @total, 
                invoicestatus = @invoicestatus where id = @id";
        await command.ExecuteNonQueryAsync();
        // Separate parameter names keep the original-item values apart from the @itmid used by the
        // inserts below, since both sets stay on the same command.
        var originalItemParameter = command.Parameters.Add("@original_itmid", System.Data.SqlDbType.Int);
        var originalQtyParameter = command.Parameters.Add("@original_qty", System.Data.SqlDbType.Int);

        // Deletes the stored row for each item in the original requisition. For example, if the
        // original has items 5 and 7 and the new one has 7 and 9, rows 5 and 7 are deleted here
        // and rows 7 and 9 are inserted below.
        foreach (var cartItem in originalRequisition.CartItems)
        {
            originalItemParameter.Value = cartItem.Item.ID;
            originalQtyParameter.Value = cartItem.Quantity;
            command.CommandText = @"delete from requisitionline where txid = @id and itmid = @original_itmid";
            await command.ExecuteNonQueryAsync();
        }

        var itemParameter = command.Parameters.Add("@itmid", System.Data.SqlDbType.Int);
        var qtyParameter = command.Parameters.Add("@qty", System.Data.SqlDbType.Real);
        var priceParameter = command.Parameters.Add("@unitprice", System.Data.SqlDbType.Decimal);
        var discountTypeParameter = command.Parameters.Add("@discounttype", System.Data.SqlDbType.Int);
        var discountValueParameter = command.Parameters.Add("@discountvalue", System.Data.SqlDbType.Decimal);
        var costParameter = command.Parameters.Add("@unitcost", System.Data.SqlDbType.Decimal);
        // Inserts each new line with txid taken from @id, the requisition's server ID.
        foreach (var cartItem in newRequisition.CartItems)
        {
            itemParameter.Value = cartItem.Item.ID;
            qtyParameter.Value = cartItem.Quantity;
            priceParameter.Value = cartItem.UnitPrice;
            discountTypeParameter.Value = cartItem.DiscountType;
            discountValueParameter.Value = cartItem.DiscountAmount;
            costParameter.Value = cartItem.UnitCost;
            command.CommandText = @"Insert into requisitionline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)
                    values (@id, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
            await command.ExecuteNonQueryAsync();
        }
        // Nothing is committed until the header update, every delete and every insert have all
        // completed.
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Inserts the header and lines on the server in one transaction and sets ID and Created from
    /// the inserted row. It then deletes the staged local copy and cuts stock. Any exception in
    /// these steps is caught and turned into a failure response rather than being rethrown.
    /// </summary>
    public static async Task<FensatixResponse> SaveRemoteAsync(Requisition requisition)
    {
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        try
        {
            await newcon.OpenAsync();
            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@destinationid", requisition.Destination);
            command.Parameters.AddWithValue("@transactiondate", requisition.TransactionDate);
            command.Parameters.AddWithValue("@total", requisition.TotalAmount);
            command.Parameters.AddWithValue("@othercharges", requisition.OtherCharges);
            command.Parameters.AddWithValue("@discount", requisition.Discount);
            command.Parameters.AddWithValue("@note", (object)requisition.Note ?? System.DBNull.Value);
            command.Parameters.AddWithValue("@sessionID", requisition.sessionID);
            command.Parameters.AddWithValue("@invoicestatus", requisition.Status);
            command.Parameters.AddWithValue("@userass", requisition.AssociatedUser);
            command.Parameters.AddWithValue("@locationid", requisition.Location.ID);
            // OUTPUT returns the new identity and the server-side created value in the same
            // statement, so no second query is needed.
            command.CommandText = @"insert into requisition (transactiondate, userass, total, sessionID, destinationid,
                invoicestatus, locationid, note, othercharges, discount) 
                output inserted.id, inserted.created values (@transactiondate, @userass, @total, @sessionID, 
                @destinationid, @invoicestatus, @locationid, @note, @othercharges, @discount)";
            await using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // The server ID replaces whatever ID the requisition held, and Created takes the
                // server's value.
                requisition.ID = reader.GetInt32(0);
                requisition.Created = reader.GetDateTime(1);
            }
            await reader.CloseAsync();

            // Lines reference the header through the server ID just read, not through LocalID.
            command.Parameters.AddWithValue("@txid", requisition.ID);
            SqlParameter itemParameter = command.Parameters.Add("@itmid", System.Data.SqlDbType.Int);
            SqlParameter qtyParameter = command.Parameters.Add("@qty", System.Data.SqlDbType.Real);
            SqlParameter priceParameter = command.Parameters.Add("@unitprice", System.Data.SqlDbType.Decimal);
            SqlParameter discountTypeParameter = command.Parameters.Add("@discounttype", System.Data.SqlDbType.Int);
            SqlParameter discountValueParameter = command.Parameters.Add("@discountvalue", System.Data.SqlDbType.Decimal);
            SqlParameter costParameter = command.Parameters.Add("@unitcost", System.Data.SqlDbType.Decimal);

            // One insert runs per cart item, and a failure on any of them aborts before the
            // commit.
            foreach (ICartItem cartItem in requisition.CartItems)
            {
                itemParameter.Value = cartItem.Item.ID;
                qtyParameter.Value = cartItem.Quantity;
                priceParameter.Value = cartItem.UnitPrice;
                discountTypeParameter.Value = cartItem.DiscountType;
                discountValueParameter.Value = cartItem.DiscountAmount;
                costParameter.Value = cartItem.UnitCost;
                command.CommandText = @"Insert into requisitionline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)
                    values (@txid, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
                await command.ExecuteNonQueryAsync();
            }
            // The commit comes before the local cleanup and the stock changes, so the server rows
            // stay committed whatever those later steps do.
            await transaction.CommitAsync();
            // LocalID must still be the value SaveAsync set, or the staged rows are not matched.
            await DeleteLocalAsync(requisition);
            // Stock is reduced by each line's quantity only after the server commit and the local
            // cleanup have both succeeded.
            foreach (var cartItem in requisition.CartItems)
            {
                cartItem.Item.CutQuantityOnHand(cartItem.Quantity);
            }
            return new FensatixResponse(true, "Success");
        }
        catch
        {
            return new FensatixResponse(false, "Failed to Save!");
        }
    }

    /// <summary>
    /// Removes the staged lines and then the staged header for LocalID in one SQLite transaction. A
    /// LocalID that matches no rows deletes nothing and still returns success.
    /// </summary>
    public static async Task<FensatixResponse> DeleteLocalAsync(Requisition requisition)
    {
        string dbpath = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db");
        using var newcon = new SqliteConnection(dbpath);
        using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", requisition.LocalID);
        command.CommandText = @"delete from unsaved_requisitionline where txid = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = @"delete from unsaved_requisition where id = @id";
        await command.ExecuteNonQueryAsync();
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// BETWEEN includes both ends. With a start of midnight on one day and an end of midnight on
    /// the next, a row created exactly at the later midnight is returned. Lines are then loaded
    /// with one query per requisition.
    /// </summary>
    public static async Task<List<Requisition>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        List<Requisition> requisitions = new List<Requisition>();
        await using var connection = new SqlConnection(FensatixSettings.ConnectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        command.CommandText = @"SELECT id,  transactiondate, userass, sessionID, destinationid,
                        invoicestatus, locationid, created, note, othercharges, discount FROM requisition where created between @startdate and @enddate order by created desc";
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            requisitions.Add(new Requisition(
                reader.GetString("destinationid"),
                reader.GetInt32("userass"),
                BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")]
                )
            {
                ID            = reader.GetInt32("id"),
                Created       = reader.GetDateTime("created"),
                sessionID     = reader.GetInt32("sessionID"),
                TransactionDate = reader.GetDateTime("transactiondate"),
                Note          = reader["note"] is System.DBNull ? null : reader.GetString("note"),
                OtherCharges  = reader[reader.GetOrdinal("otherCharges")] is System.DBNull ? 0 : reader.GetDecimal("otherCharges"),
                Discount      = reader[reader.GetOrdinal("discount")] is System.DBNull ? 0 : reader.GetDecimal("discount"),
                Status        = (InvoiceStatus)reader.GetInt32("invoicestatus")
            });
        // The header reader must be closed before the command runs the per-requisition line
        // queries.
        await reader.CloseAsync();

        // The @id parameter is added once and its value changes for each requisition.
        var IDPar = command.Parameters.Add("@id", System.Data.SqlDbType.Int);
        foreach (var requisition in requisitions)
        {
            IDPar.Value = requisition.ID;
            command.CommandText = @"select itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from requisitionline where txid = @id";
            // Each line reader is closed before the next iteration reuses the command.
            var reader1 = await command.ExecuteReaderAsync();
            while (await reader1.ReadAsync())
            {
                requisition.CartItems.Add(new CartItem(
                    InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
                    reader1.GetDecimal("qty"),
                    (DiscountType)reader1.GetInt32("discounttype"),
                    reader1.GetDecimal("discountvalue"))
                {
                    UnitPrice = reader1.GetDecimal("unitprice"),
                    UnitCost = reader1.GetDecimal("unitcost"),
                });
            }
            await reader1.CloseAsync();
        }
        // Sorts by Created, newest first, which matches the order the SQL already requested.
        return requisitions.OrderByDescending(x => x.Created).ToList();
    }
}
