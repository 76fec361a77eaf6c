/*
 * Saves, edits, deletes and loads purchase transactions in SQL Server, and keeps stock and
 * supplier balances in step with them, both in the database and in the caches held by
 * InventorySqlRepository and SupplierSqlRepository. Each write method opens its own connection,
 * starts a transaction and reuses one SqlCommand, swapping CommandText between statements;
 * parameters added earlier stay on the command, so later statements can still use @id, @suppid or
 * @locationid. Saving adds line quantities to location stock and the purchase balance to the
 * supplier. Deleting copies the rows into backupschema tables first and then subtracts those same
 * effects, while updating subtracts the original purchase's effects before applying the current
 * one's. The static read methods build each Purchase from its header row and then fill CartItems
 * from purchaseline, resolving supplier, location and item IDs through the cached AllById lookups.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;
/// <summary>
/// Instance methods write through ITransactionRepository&lt;Purchase&gt;, while the read methods
/// are static and need no instance.
/// </summary>
public class PurchaseSqlRepository : ITransactionRepository<Purchase>
{
    /// <summary>
    /// Archives a purchase, deletes its lines and reverses their stock, takes its balance off the
    /// supplier and finally deletes the header, all in one transaction. Only the last delete sits
    /// inside the try, where a SqlException rolls everything back and returns the message;
    /// otherwise the method commits and reports success.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(Purchase purchase)
    {
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        // SqlClient requires a command on a connection with a pending local transaction to carry
        // that transaction, so it is assigned before any statement runs.
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@id", purchase.ID);
        command.Parameters.AddWithValue("@locationid", purchase.Location.ID);

        // The deleter's name comes from the current thread principal, or an empty string when
        // there is no principal or identity; the ID comes from the active session's host user.
        command.Parameters.AddWithValue("@deletedbyname", System.Threading.Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);

        // This must run before the header is deleted at the end, since it selects the row from
        // purchase together with who deleted it.
        command.CommandText = "INSERT INTO backupschema.purchase (id, created, userass, sessionID, locationid, transactiondate, discount, \r\n                othercharges, amountpaid, extreference, suppid, duedate, invoicestatus, total, deletedbyname, deletedbyid) select \r\n                id, created, userass, sessionID, locationid, transactiondate, discount, \r\n                othercharges, amountpaid, extreference, suppid, duedate, invoicestatus, total, @deletedbyname, @deletedbyid from purchase where id = @id";

        await command.ExecuteNonQueryAsync();

        // Copies every line of this purchase before the loop below removes them.
        command.CommandText = "INSERT INTO backupschema.purchaseline (txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue)\r\n                select txid, itmid, qty, unitprice, unitcost, discounttype, discountvalue from purchaseline where txid = @id";

        await command.ExecuteNonQueryAsync();

        // Both parameters are added once with explicit types and only their values change per
        // item, so the same command serves every iteration.
        SqlParameter itemParameter = command.Parameters.Add("@itmid", System.Data.SqlDbType.Int);
        SqlParameter qtyParameter = command.Parameters.Add("@qty", System.Data.SqlDbType.Decimal);

        // The loop follows the in-memory CartItems, not the stored rows. Each delete matches txid
        // and itmid, so when an item appears on two lines, the first delete removes both rows and
        // the stock is still reduced once per line.
        foreach (CartItem ct in purchase.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;

            command.CommandText = "delete from purchaseline where txid = @id and itmid = @itmid";
            await command.ExecuteNonQueryAsync();
            // Usage count and last-used time are bumped even though the item is leaving the
            // purchase.
            command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @itmid";
            await command.ExecuteNonQueryAsync();
            // Reverses the stock added on save: a line of qty 5 at a location holding 12 leaves 7.
            command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance - @qty \r\n                            where inventoryid = @itmid and locationid = @locationid";
            await command.ExecuteNonQueryAsync();

            // Applies the same reduction to the cached item so in-memory quantities match the
            // database.
            InventorySqlRepository.AllById[ct.Item.ID].QuantityOnHand -= ct.Quantity;
        }

        // These parameters are added only after the loop and sit alongside the item parameters
        // already on the command.
        command.Parameters.AddWithValue("@suppid", purchase.Supplier.ID);
        command.Parameters.AddWithValue("@balance", purchase.Balance);

        // Takes the purchase balance off the supplier: a supplier at 300 with a purchase balance
        // of 120 ends at 180.
        command.CommandText = "Update supplier set currentbalance = currentbalance - @balance where id = @suppid";
        await command.ExecuteNonQueryAsync();

        SupplierSqlRepository.AllById[purchase.Supplier.ID].CurrentBalance -= purchase.Balance;

        // The header goes last, after its archive copy has been made and its lines deleted.
        command.CommandText = "delete from purchase where id = @id";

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
    /// Loads one purchase by ID with two queries on one connection. The first reader is disposed
    /// before the second query runs, because the connection serves one open reader at a time.
    /// Supplier, location and items are looked up in the AllById caches rather than joined, so
    /// those caches must already hold them.
    /// </summary>
    public static async Task<Purchase> RetrieveAsync(int id)
    {
        Purchase? purchase = null;

        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = connection.CreateCommand();
        await connection.OpenAsync();

        command.Parameters.AddWithValue("@id", id);

        command.CommandText = "SELECT id, created, userass, sessionID, locationid, transactiondate, discount, \r\n                othercharges, amountpaid, extreference, suppid, duedate, invoicestatus FROM purchase where id = @id";

        // The total column is not selected here. A NULL extreference is mapped to null, because
        // GetString cannot read a database NULL.
        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
            while (await reader.ReadAsync())
                purchase = new Purchase(SupplierSqlRepository.AllById[reader.GetInt32("suppid")],
                    reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"), Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"), TransactionDate = reader.GetDateTime("transactiondate"),
                    Discount = reader.GetDecimal("discount"), OtherCharges = reader.GetDecimal("othercharges"),
                    AmountPaid = reader.GetDecimal("amountpaid"), DueDate = reader.GetDateTime("duedate"),
                    Status = (InvoiceStatus)reader.GetInt32("invoicestatus"),
                    ExternalReference = reader["extreference"] is DBNull ? null : reader.GetString("extreference")
                };

        // Reuses the @id parameter already on the command to fetch the lines of the same purchase.
        command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                    from purchaseline where txid = @id";

        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
            while (await reader.ReadAsync())
                purchase!.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader.GetInt32("itmid")],
                        reader.GetDecimal("qty"), (DiscountType)reader.GetInt32("discounttype"),
                        reader.GetDecimal("discountvalue"))
                { UnitPrice = reader.GetDecimal("unitprice"), UnitCost = reader.GetDecimal("unitcost") });
        return purchase;
    }

    /// <summary>
    /// Inserts a new purchase with its lines, raises stock at the purchase's location and adds its
    /// balance to the supplier. Checks run before any connection opens: an empty cart, a supplier
    /// ID of 0, or a payment above TotalAmount is rejected. With a total of 500, paying 500 passes
    /// and paying 520 fails.
    /// </summary>
    public async Task<FensatixResponse> SaveAsync(Purchase purchase)
    {
        if (purchase.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");
        if (purchase.Supplier.ID == 0) return new FensatixResponse(false, "A Valid Supplier is Required");

        if (purchase.AmountPaid > purchase.TotalAmount)
            return new FensatixResponse(false, "Amount paid cannot be more than invoice total!");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        // Every statement below joins this transaction. There is no try/catch, so a failure
        // propagates and the transaction is never committed.
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@userass", purchase.AssociatedUser);
        command.Parameters.AddWithValue("@sessionID", purchase.sessionID);
        command.Parameters.AddWithValue("@locationid", purchase.Location.ID);

        command.Parameters.AddWithValue("@transactiondate", purchase.TransactionDate);
        command.Parameters.AddWithValue("@discount", purchase.Discount);
        command.Parameters.AddWithValue("@othercharges", purchase.OtherCharges);
        command.Parameters.AddWithValue("@amountpaid", purchase.AmountPaid);
        // A null note is sent as DBNull, since a parameter whose value is null is treated as not
        // supplied.
        command.Parameters.AddWithValue("@extreference", purchase.Note ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@suppid", purchase.Supplier.ID);
        command.Parameters.AddWithValue("@duedate", purchase.DueDate);
        // The enum is stored as its numeric value, which RetrieveAsync casts back to
        // InvoiceStatus.
        command.Parameters.AddWithValue("@invoicestatus", purchase.Status);
        command.Parameters.AddWithValue("@total", purchase.TotalAmount);

        // The OUTPUT clause returns the generated id and created time in the same round trip, so
        // the object gets them without another query.
        command.CommandText = "INSERT INTO purchase (userass, sessionID, locationid, transactiondate, discount, \r\n                othercharges, amountpaid, extreference, suppid, duedate, invoicestatus, total) OUTPUT inserted.id, inserted.created \r\n                VALUES (@userass, @sessionID, @locationid, @transactiondate, @discount, @othercharges, \r\n                @amountpaid, @extreference, @suppid, @duedate, @invoicestatus, @total)";

        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                // A single-row insert yields one OUTPUT row, so this loop runs once.
                purchase.ID = reader.GetInt32(0);
                purchase.Created = reader.GetDateTime(1);
            }

            // The reader must be closed before the command runs again on this connection.
            await reader.CloseAsync();

            // The new purchase ID is only known now, so @txid is added after the insert.
            command.Parameters.AddWithValue("@txid", purchase.ID);

            // These typed parameters are created once and refilled for each line in the loop
            // below.
            SqlParameter itemParameter = command.Parameters.Add("@itmid", System.Data.SqlDbType.Int);
            SqlParameter qtyParameter = command.Parameters.Add("@qty", System.Data.SqlDbType.Decimal);
            SqlParameter priceParameter = command.Parameters.Add("@unitprice", System.Data.SqlDbType.Decimal);
            SqlParameter discountTypeParameter = command.Parameters.Add("@discounttype", System.Data.SqlDbType.Int);
            SqlParameter discountValueParameter = command.Parameters.Add("@discountvalue", System.Data.SqlDbType.Decimal);
            SqlParameter costParameter = command.Parameters.Add("@unitcost", System.Data.SqlDbType.Decimal);

            // For each line this inserts the row, stores the line's unit cost as the item's
            // unit_cost and bumps its usage, then adds the quantity to stock at this location. A
            // qty of 5 on a balance of 12 gives 17.
            foreach (ICartItem ct in purchase.CartItems)
            {
                itemParameter.Value = ct.Item.ID;
                qtyParameter.Value = ct.Quantity;
                priceParameter.Value = ct.UnitPrice;
                discountTypeParameter.Value = ct.DiscountType;
                // The cart line's DiscountAmount goes into the discountvalue column, which reads
                // pass back as the discount value argument of CartItem.
                discountValueParameter.Value = ct.DiscountAmount;
                costParameter.Value = ct.UnitCost;

                command.CommandText = "Insert into purchaseline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)\r\n                    values (@txid, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
                await command.ExecuteNonQueryAsync();
                command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate(), unit_cost = @unitcost where id = @itmid";
                await command.ExecuteNonQueryAsync();
                command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance + @qty \r\n                            where inventoryid = @itmid and locationid = @locationid";
                await command.ExecuteNonQueryAsync();

                // Raises the quantity on the item object held by the cart line so that it matches
                // the database change.
                ct.Item.RaiseQuantityOnHand(ct.Quantity);
            }

            command.Parameters.AddWithValue("@balance", purchase.Balance);

            // Adds the purchase balance to the supplier: a supplier at 300 with a balance of 120
            // goes to 420.
            command.CommandText = "Update supplier set currentbalance = currentbalance + @balance where id = @suppid";


            await command.ExecuteNonQueryAsync();

            // The cached supplier is updated before the commit, mirroring the statement above.
            SupplierSqlRepository.AllById[purchase.Supplier.ID].CurrentBalance += purchase.Balance;

            await transaction.CommitAsync();

            return new FensatixResponse(true, "Sucess");
        }
    }

    /// <summary>
    /// Rewrites a saved purchase from its edited copy. The header is updated in place, the original
    /// lines are deleted and their stock subtracted, the current lines are inserted and their stock
    /// added, and the supplier balances are reversed and reapplied. Both stock passes use the
    /// current purchase's location, and the header update leaves locationid, userass and sessionID
    /// unchanged.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(Purchase originalPurchase, Purchase currentPurchase)
    {
        if (currentPurchase.Supplier.ID == 0)
            return new FensatixResponse(false, "A Valid Supplier is Required");
        if (currentPurchase.CartItems.Count == 0) 
            return new FensatixResponse(false, "There is no Item to Submit");

        // The cap here is AmountCharged, the same TotalAmount that saving checks against.
        if (currentPurchase.AmountPaid > currentPurchase.AmountCharged)
            return new FensatixResponse(false, "Amount paid is more than Purchase Total!");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        // No try/catch follows, so any failing statement propagates and the transaction is never
        // committed.
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@locationid", currentPurchase.Location.ID);

        command.Parameters.AddWithValue("@suppid", currentPurchase.Supplier.ID);
        command.Parameters.AddWithValue("@transactiondate", currentPurchase.TransactionDate);
        command.Parameters.AddWithValue("@duedate", currentPurchase.DueDate);
        command.Parameters.AddWithValue("@total", currentPurchase.TotalAmount);
        command.Parameters.AddWithValue("@discount", currentPurchase.Discount);
        command.Parameters.AddWithValue("@othercharges", currentPurchase.OtherCharges);
        command.Parameters.AddWithValue("@extreference", currentPurchase.Note ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@amountpaid", currentPurchase.AmountPaid);
        command.Parameters.AddWithValue("@invoicestatus", currentPurchase.Status);
        command.Parameters.AddWithValue("@id", currentPurchase.ID);

        // Uses @id, the current purchase's ID, which the line inserts below reuse as their txid.
        command.CommandText = "Update purchase set suppid = @suppid, transactiondate = @transactiondate, duedate = @duedate, \r\n                total = @total, discount = @discount, othercharges = @othercharges, extreference = @extreference, \r\n                amountpaid = @amountpaid, invoicestatus = @invoicestatus where id = @id";

        await command.ExecuteNonQueryAsync();

        // The @original_ prefix keeps these apart from the @itmid and @qty parameters added later,
        // which stay on the same command.
        SqlParameter originalItemParameter = command.Parameters.Add("@original_itmid", System.Data.SqlDbType.Int);
        SqlParameter originalQtyParameter = command.Parameters.Add("@original_qty", System.Data.SqlDbType.Decimal);

        // Removing every original line before inserting the current ones makes an edited quantity
        // a net change. An item that went from qty 5 to 8 on a balance of 17 goes 17 − 5 = 12,
        // then 12 + 8 = 20.
        foreach (ICartItem ct in originalPurchase.CartItems)
        {
            originalItemParameter.Value = ct.Item.ID;
            originalQtyParameter.Value = ct.Quantity;

            // Matches by item only, so every row for that item on this purchase is removed at
            // once.
            command.CommandText = "delete from purchaseline where txid = @id and itmid = @original_itmid";
            await command.ExecuteNonQueryAsync();
            command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @original_itmid";
            await command.ExecuteNonQueryAsync();
            command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance - @original_qty \r\n                            where inventoryid = @original_itmid and locationid = @locationid";
            await command.ExecuteNonQueryAsync();

            // Applies the same reduction to the original line's item object in memory.
            ct.Item.CutQuantityOnHand(ct.Quantity);
        }

        SqlParameter itemParameter = command.Parameters.Add("@itmid", System.Data.SqlDbType.Int);
        SqlParameter qtyParameter = command.Parameters.Add("@qty", System.Data.SqlDbType.Decimal);
        SqlParameter priceParameter = command.Parameters.Add("@unitprice", System.Data.SqlDbType.Decimal);
        SqlParameter discountTypeParameter = command.Parameters.Add("@discounttype", System.Data.SqlDbType.Int);
        SqlParameter discountValueParameter = command.Parameters.Add("@discountvalue", System.Data.SqlDbType.Decimal);
        SqlParameter costParameter = command.Parameters.Add("@unitcost", System.Data.SqlDbType.Decimal);

        foreach (ICartItem ct in currentPurchase.CartItems)
        {
            itemParameter.Value = ct.Item.ID;
            qtyParameter.Value = ct.Quantity;
            priceParameter.Value = ct.UnitPrice;
            discountTypeParameter.Value = ct.DiscountType;
            discountValueParameter.Value = ct.DiscountAmount;
            costParameter.Value = ct.UnitCost;

            // The purchase keeps its ID, so @id serves as txid for the new lines.
            command.CommandText = "Insert into purchaseline (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue)\r\n                    values (@id, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue)";
            await command.ExecuteNonQueryAsync();
            // Each item's unit_cost is overwritten with the cost from the edited line.
            command.CommandText = "update activeinventory set usagecount = usagecount + 1, unit_cost = @unitcost, lastused = getdate() where id = @itmid";
            await command.ExecuteNonQueryAsync();
            command.CommandText = "update inventory_balance_by_location set currentbalance = currentbalance + @qty \r\n                            where inventoryid = @itmid and locationid = @locationid";
            await command.ExecuteNonQueryAsync();

            ct.Item.RaiseQuantityOnHand(ct.Quantity);
        }

        command.Parameters.AddWithValue("@originalSupplierID", originalPurchase.Supplier.ID);
        command.Parameters.AddWithValue("@originalBalance", originalPurchase.Balance);

        // The original balance comes off the original supplier and the new balance goes onto the
        // current one. This also covers a change of supplier: with A owed 200 before and B owed
        // 150 now, A drops by 200 and B rises by 150. With the same supplier, the net change is
        // −50.
        command.CommandText = "Update supplier set currentbalance = currentbalance - @originalBalance where id = @originalSupplierID";
        await command.ExecuteNonQueryAsync();

        SupplierSqlRepository.AllById[originalPurchase.Supplier.ID].CurrentBalance -= originalPurchase.Balance;

        command.Parameters.AddWithValue("@Balance", currentPurchase.Balance);

        command.CommandText = "Update supplier set currentbalance = currentbalance + @Balance where id = @suppid";

        await command.ExecuteNonQueryAsync();

        // The cached supplier balances are adjusted the same way as the two statements above.
        SupplierSqlRepository.AllById[currentPurchase.Supplier.ID].CurrentBalance += currentPurchase.Balance;

        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Sets the stored status to 1, which stands for InvoiceStatus.Credit. The supplier and cart
    /// checks still apply even though only the header changes.
    /// </summary>
    public async Task<FensatixResponse> MarkAsCreditAsync(Purchase purchase)
    {
        if (purchase.Supplier.ID == 0) return new FensatixResponse(false, "A Valid Customer is Required");
        if (purchase.CartItems.Count == 0) return new FensatixResponse(false, "There is no Item to Submit");

        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);

        await using SqlCommand command = newcon.CreateCommand();

        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@id", purchase.ID);
        command.CommandText = "Update purchase set invoicestatus = 1 where id = @id";
        await command.ExecuteNonQueryAsync();

        try
        {
            await command.ExecuteNonQueryAsync();
            transaction.Commit();
            // The object's status is changed only after the commit succeeds, so a SqlException
            // leaves it as it was.
            purchase.Status = InvoiceStatus.Credit;
            return new FensatixResponse(true,"Success");
        }
        catch (SqlException ex)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; " + ex.Message);
        }
    }

    /// <summary>
    /// Loads every purchase whose created time falls in the range, with BETWEEN including both
    /// bounds. An endDate at midnight therefore excludes rows created later that day. The filter is
    /// on created, not transactiondate.
    /// </summary>
    public static async Task<List<Purchase>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        List<Purchase> purchases = [];

        await using SqlConnection connection = new(FensatixSettings.ConnectionString);

        await connection.OpenAsync();
        await using SqlCommand command = connection.CreateCommand();

        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);

        command.CommandText = "SELECT id, created, userass, sessionID, locationid, transactiondate, discount, \r\n                                othercharges, amountpaid, extreference, suppid, duedate, invoicestatus FROM purchase where created between @startdate and @enddate order by created desc;";

        await using (SqlDataReader reader = await command.ExecuteReaderAsync())
        {
            // As in RetrieveAsync, supplier and location come from the caches, and a NULL
            // extreference becomes null.
            while (await reader.ReadAsync())
                purchases.Add(new Purchase(SupplierSqlRepository.AllById[reader.GetInt32("suppid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    Discount = reader.GetDecimal("discount"),
                    OtherCharges = reader.GetDecimal("othercharges"),
                    AmountPaid = reader.GetDecimal("amountpaid"),
                    DueDate = reader.GetDateTime("duedate"),
                    Status = (InvoiceStatus)reader.GetInt32("invoicestatus"),
                    ExternalReference = reader["extreference"] is DBNull ? null : reader.GetString("extreference")
                });

            // Closed so the line queries below can run on the same connection.
            await reader.CloseAsync();

            // One typed @id parameter is reused for every purchase's line query.
            SqlParameter IDPar = command.Parameters.Add("@id", System.Data.SqlDbType.Int);

            // Runs one line query per purchase, so n headers take n + 1 round trips.
            foreach (Purchase purchase in purchases)
            {
                IDPar.Value = purchase.ID;
                command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                    from purchaseline where txid = @id";

                SqlDataReader reader1 = await command.ExecuteReaderAsync();

                while (await reader1.ReadAsync())
                    purchase.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
                            reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"),
                            reader1.GetDecimal("discountvalue"))
                    { UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost") });

                await reader1.CloseAsync();

            }

            // The query already sorts by created descending; this sorts the list again in memory
            // and returns it as a new list.
            return purchases.OrderByDescending(x => x.Created).ToList();
        }
    }
}
