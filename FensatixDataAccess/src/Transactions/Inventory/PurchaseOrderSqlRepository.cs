/*
 * Loads, saves, updates, archives and deletes purchase orders, which are stored as a header row in
 * purchaseorder and line rows in purchaseorderline linked by txid. Each method opens its own
 * SqlConnection from FensatixSettings.ConnectionString, and the three writing methods run their
 * statements inside one transaction on that connection. When rows become objects, supplier,
 * location and item ids are looked up in the static AllById caches of the supplier, location and
 * inventory repositories, so those caches must hold every id that is read. CreateNewAsync builds a
 * restock order from InventoryCache and the current ActivitySession and then stores it through
 * SaveAsync.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// Reading and generating orders are static methods; saving, updating and deleting are instance
/// methods.
/// </summary>
public class PurchaseOrderSqlRepository : ITransactionRepository<PurchaseOrder>
{
    /// <summary>
    /// Reads the header first, then the lines for the same id on the same connection. If no header
    /// row matches, the default-constructed order from the start is returned, with any lines whose
    /// txid equals id.
    /// </summary>
    public static async Task<PurchaseOrder> RetrieveAsync(int id)
    {
        var po = new PurchaseOrder();
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        command.Parameters.AddWithValue("@id", id);
        command.CommandText = @"SELECT id, created, userass, sessionID, locationid, transactiondate, 
                supplierid, duedate, orderstatus FROM purchaseorder where id = @id";

        var rd = await command.ExecuteReaderAsync();
        while (await rd.ReadAsync())
        {
            // The supplier is looked up twice, once for the constructor and once in the
            // initializer, and both lookups use the same supplierid value.
            po = new PurchaseOrder(SupplierSqlRepository.AllById[rd.GetInt32("supplierid")],
                rd.GetInt32("userass"),
                BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")])
            {
                Created = rd.GetDateTime("created"),
                sessionID = rd.GetInt32("sessionID"),
                TransactionDate = rd.GetDateTime("transactiondate"),
                DueDate = rd.GetDateTime("duedate"),
                Status = (OrderStatus)rd.GetInt32("orderstatus"),
                Supplier = SupplierSqlRepository.AllById[rd.GetInt32("supplierid")],
                ID = rd.GetInt32("id")
            };
        }

        // The first reader is released before the line query so the single open connection can run
        // another command.
        await command.DisposeAsync();
        await rd.DisposeAsync();

        var newcommand = newcon.CreateCommand();
        newcommand.CommandText = @"select itmid, qty, unitcost, unitprice 
                    from purchaseorderline where txid = @id";
        newcommand.Parameters.AddWithValue("@id", id);
        rd = await newcommand.ExecuteReaderAsync();
        // Lines are rebuilt with no discount, and the stored unitprice and unitcost are assigned
        // after construction, so they are the values the order carries.
        while (await rd.ReadAsync())
            po.CartItems.Add(new CartItem(InventorySqlRepository.AllById[rd.GetInt32("itmid")],
                                rd.GetDecimal("qty"),
                                DiscountType.None,
                                decimal.Zero)
            { UnitPrice = rd.GetDecimal("unitprice"), UnitCost = rd.GetDecimal("unitcost") });

        return po;
    }

    public async Task<FensatixResponse> DeleteAsync(PurchaseOrder purchaseOrder)
    {
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();

        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", purchaseOrder.ID);
        // The name becomes an empty string when there is no current principal or identity.
        command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
        // The deleting user's id comes from the current session's host user, not from the order.
        command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);
        command.CommandText = @"INSERT INTO backupschema.purchaseorder (id, total, transactiondate, duedate, created, userass, 
                sessionID, locationID, supplierid, orderstatus, deletedbyname, deletedbyid) select id, total, transactiondate, duedate, created, 
                userass, sessionID, locationID, supplierid, orderstatus, @deletedbyname, @deletedbyid from purchaseorder where id = @id";
        await command.ExecuteNonQueryAsync();

        command.CommandText = @"insert into backupschema.purchaseorderline (txid, itmid, qty, unitcost, unitprice)
                SELECT txid, itmid, qty, unitcost, unitprice from purchaseorderline where txid = @id";
        await command.ExecuteNonQueryAsync();

        // Lines are removed before the header row they refer to by txid.
        command.CommandText = "delete from purchaseorderline where txid = @id";
        await command.ExecuteNonQueryAsync();

        command.CommandText = "delete from purchaseorder where id = @id";

        // Only the header delete is inside the try. A SqlException there rolls back the backup
        // copies and the line deletion, and the method returns a failure response instead of
        // throwing.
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

    /// <summary>
    /// Builds a restock order for the current session's location. It includes every active
    /// inventory item whose product is not WarehouseOnly and is below its optimum quantity at
    /// that location.
    /// </summary>
    public static async Task<FensatixResponse> CreateNewAsync()
    {
        // Quantities are computed against the current session's location.
        List<CartItem> cartItems = [];
        // The query is deferred and runs when the foreach below enumerates it.
        var needed = from x in InventoryCache.ActiveInventory
            where x.Product.GetAvailabilityAtLocation(ActivitySession.CurrentSession.Location.ID) != ProductAvailability.WarehouseOnly
                && x.Product.GetCurrentBalanceAtLocation(ActivitySession.CurrentSession.Location.ID) < x.Product.OptimumQuantity
            select x;
        // Each quantity is the shortfall. For example, with OptimumQuantity 20 and a balance of 7,
        // the line gets 13. Unit price is set equal to unit cost.
        foreach (var item in needed)
            cartItems.Add(new CartItem(item,
                                (decimal)item.Product.OptimumQuantity -
                                item.Product.GetCurrentBalanceAtLocation(
                                    ActivitySession.CurrentSession.Location.ID), DiscountType.None,
                                decimal.Zero)
            { UnitPrice = item.UnitCost, UnitCost = item.UnitCost });
        // The order uses the default supplier and the current session's host user and location.
        var po = new PurchaseOrder(SupplierSqlRepository.Default, ActivitySession.CurrentSession.HostUser.ID,
            ActivitySession.CurrentSession.Location);
        foreach (var item in cartItems)
            po.CartItems.Add(item);
        // If no item is short, the cart is empty and SaveAsync throws. Otherwise its response is
        // discarded, and the method always reports success.
        await new PurchaseOrderSqlRepository().SaveAsync(po);
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// An empty cart or a zero total throws NotImplementedException before any connection opens.
    /// The header is inserted first, and its generated id and created time are written back into
    /// the order. That id then becomes txid for every line insert.
    /// </summary>
    public async Task<FensatixResponse> SaveAsync(PurchaseOrder purchaseOrder)
    {
        if (purchaseOrder.CartItems.Count == 0)
            throw new NotImplementedException("There is no Item to Submit");
        if (purchaseOrder.TotalAmount == decimal.Zero) throw new NotImplementedException("Total Cannot be 0");
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@orderstatus", purchaseOrder.Status);
        command.Parameters.AddWithValue("@supplierid", purchaseOrder.Supplier.ID);
        command.Parameters.AddWithValue("@transactiondate", purchaseOrder.TransactionDate);
        command.Parameters.AddWithValue("@duedate", purchaseOrder.DueDate);
        command.Parameters.AddWithValue("@total", purchaseOrder.TotalAmount);
        command.Parameters.AddWithValue("@userass", purchaseOrder.AssociatedUser);
        command.Parameters.AddWithValue("@sessionID", purchaseOrder.sessionID);
        command.Parameters.AddWithValue("@locationID", purchaseOrder.Location.ID);
        // The OUTPUT clause returns the generated id and created value as a one-row result, which
        // is why this insert uses a reader instead of a non-query call.
        command.CommandText = @"INSERT INTO purchaseorder (total, transactiondate, duedate, userass, sessionID, 
locationID, supplierid, orderstatus) output inserted.id, inserted.created VALUES (@total, 
@transactiondate, @duedate, @userass, @sessionID, @locationID, @supplierid, @orderstatus)";
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            purchaseOrder.ID = reader.GetInt32(0);
            purchaseOrder.Created = reader.GetDateTime(1);
        }

        // The reader must be closed before the same command is executed again on this connection.
        await reader.CloseAsync();

        command.Parameters.AddWithValue("@txid", purchaseOrder.ID);
        // The line parameters are added once and reassigned for each item. The header parameters
        // stay attached to the command but are not referenced by the line insert.
        var itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        var qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
        var priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
        var costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);

        foreach (ICartItem item in purchaseOrder.CartItems)
        {
            itemParameter.Value = item.Item.ID;
            qtyParameter.Value = item.Quantity;
            priceParameter.Value = item.UnitPrice;
            costParameter.Value = item.UnitCost;
            command.CommandText = @"Insert into purchaseorderline (txid, itmid, qty, unitcost, unitprice)
                    values (@txid, @itmid, @qty, @unitcost, @unitprice)";
            await command.ExecuteNonQueryAsync();
        }

        // The commit happens only after every line is inserted. An exception before this point
        // leaves the transaction uncommitted, so disposing the connection rolls it back.
        await transaction.CommitAsync();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Validation returns failure responses here rather than throwing as SaveAsync does. Only
    /// supplier, status, dates and total are rewritten on the header; user, session and location
    /// are left as stored. The lines are replaced wholesale by deleting all existing ones and
    /// inserting the new order's lines.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(PurchaseOrder originalEntity, PurchaseOrder newPurchaseOrder)
    {
        if (newPurchaseOrder.CartItems.Count == 0)
            return new FensatixResponse(false, "There is no Item to Submit");
        if (newPurchaseOrder.TotalAmount == decimal.Zero) return new FensatixResponse(false, "Total Cannot be 0");

        await using var conn = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = conn.CreateCommand();
        await conn.OpenAsync();
        var transaction = conn.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@orderstatus", newPurchaseOrder.Status);
        command.Parameters.AddWithValue("@supplierid", newPurchaseOrder.Supplier.ID);
        command.Parameters.AddWithValue("@transactiondate", newPurchaseOrder.TransactionDate);
        command.Parameters.AddWithValue("@duedate", newPurchaseOrder.DueDate);
        command.Parameters.AddWithValue("@total", newPurchaseOrder.TotalAmount);
        // The update targets the new order's ID, and the same parameter serves as txid for the
        // line delete and the inserts.
        command.Parameters.AddWithValue("@id", newPurchaseOrder.ID);
        command.CommandText = @"Update purchaseorder set supplierid = @supplierid, orderstatus = @orderstatus, duedate = @duedate, transactiondate = @transactiondate, total = @total where id = @id";
        await command.ExecuteNonQueryAsync();

        command.CommandText = "delete from purchaseorderline where txid = @id";
        await command.ExecuteNonQueryAsync();

        var itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        var qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
        var priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
        var costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);

        foreach (ICartItem item in newPurchaseOrder.CartItems)
        {
            itemParameter.Value = item.Item.ID;
            qtyParameter.Value = item.Quantity;
            priceParameter.Value = item.UnitPrice;
            costParameter.Value = item.UnitCost;
            // The lines reuse @id as txid, so no separate txid parameter is added here, unlike in
            // SaveAsync.
            command.CommandText = @"Insert into purchaseorderline (txid, itmid, qty, unitcost, unitprice)
                    values (@id, @itmid, @qty, @unitcost, @unitprice)";
            await command.ExecuteNonQueryAsync();
        }
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Selects orders whose created value falls between the two dates, both ends included by
    /// BETWEEN. It filters on created, not transactiondate. It then runs one line query per order,
    /// reusing the same command.
    /// </summary>
    public static async Task<List<PurchaseOrder>> GetManyAsync(DateTime startDate, DateTime endDate)
    {
        var purchaseOrders = new List<PurchaseOrder>();
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await newcon.OpenAsync();
        var command = newcon.CreateCommand();
        command.Parameters.AddWithValue("@startdate", startDate);
        command.Parameters.AddWithValue("@enddate", endDate);
        command.CommandText = @"SELECT id, created, userass, sessionID, locationid, transactiondate, 
                supplierid, duedate, orderstatus FROM purchaseorder where created between @startdate and @enddate";

        var rd = await command.ExecuteReaderAsync();

        while (await rd.ReadAsync())
            purchaseOrders.Add(new PurchaseOrder(SupplierSqlRepository.AllById[rd.GetInt32("supplierid")],
                rd.GetInt32("userass"),
                BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")])
            {
                Created = rd.GetDateTime("created"),
                sessionID = rd.GetInt32("sessionID"),
                TransactionDate = rd.GetDateTime("transactiondate"),
                DueDate = rd.GetDateTime("duedate"),
                Status = (OrderStatus)rd.GetInt32("orderstatus"),
                Supplier = SupplierSqlRepository.AllById[rd.GetInt32("supplierid")],
                ID = rd.GetInt32("id")
            });
        // The header reader is closed before the command is reused for the line queries.
        await rd.CloseAsync();

        // The date parameters stay attached to the command; the line query references only @id,
        // which is set anew for each order.
        var idParameter = command.Parameters.Add("@id", SqlDbType.Int);
        command.CommandText = @"select itmid, qty, unitcost, unitprice 
                    from purchaseorderline where txid = @id";
        foreach (var order in purchaseOrders)
        {
            idParameter.Value = order.ID;
            var rd2 = await command.ExecuteReaderAsync();
            // An order with no stored lines keeps an empty CartItems collection.
            while (await rd2.ReadAsync())
                order.CartItems.Add(new CartItem(InventorySqlRepository.AllById[rd2.GetInt32("itmid")],
                    rd2.GetDecimal("qty"),
                    DiscountType.None,
                    decimal.Zero)
                {
                    UnitPrice = rd2.GetDecimal("unitprice"),
                    UnitCost = rd2.GetDecimal("unitcost")
                });
            await rd2.CloseAsync();
        }

        return purchaseOrders;
    }
}
