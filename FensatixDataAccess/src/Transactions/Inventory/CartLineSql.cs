/*
 * Shared SQL steps for cart lines, each run on a command the caller owns, inside its transaction
 * and with the parameters it has already added. InsertAsync writes one row per line,
 * MoveStockAsync changes the per-location balances, and LoadAsync rebuilds lines from the item
 * caches. Parameter lets these steps be called repeatedly on one command.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

/// <summary>
/// The cart lines of sales and returns: their line tables share the columns (txid, itmid, qty,
/// unitcost, unitprice, discounttype, discountvalue), and salesline adds serviceid for services.
/// </summary>
internal static class CartLineSql
{
    public static async Task InsertAsync(SqlCommand command, string lineTable, string txidParameter, IEnumerable<ICartItem> items, bool withServices = false)
    {
        SqlParameter itemParameter = command.Parameters.Add("@itmid", SqlDbType.Int);
        SqlParameter serviceParameter = command.Parameters.Add("@serviceid", SqlDbType.Int);
        SqlParameter qtyParameter = command.Parameters.Add("@qty", SqlDbType.Decimal);
        SqlParameter priceParameter = command.Parameters.Add("@unitprice", SqlDbType.Decimal);
        SqlParameter costParameter = command.Parameters.Add("@unitcost", SqlDbType.Decimal);
        SqlParameter discountTypeParameter = command.Parameters.Add("@discounttype", SqlDbType.Int);
        SqlParameter discountValueParameter = command.Parameters.Add("@discountvalue", SqlDbType.Decimal);

        command.CommandText = $@"Insert into {lineTable} (txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue{(withServices ? ", serviceid" : "")})
                    values ({txidParameter}, @itmid, @qty, @unitcost, @unitprice, @discounttype, @discountvalue{(withServices ? ", @serviceid" : "")})";
        foreach (ICartItem ct in items)
        {
            itemParameter.Value = ct.Item.ID;
            // serviceid is the item's ID only when the item is a Service, else NULL; it is sent
            // even when the statement does not name the column.
            serviceParameter.Value = ct.Item is Service ? ct.Item.ID : DBNull.Value;
            qtyParameter.Value = ct.Quantity;
            priceParameter.Value = ct.UnitPrice;
            costParameter.Value = ct.UnitCost;
            discountTypeParameter.Value = ct.DiscountType;
            discountValueParameter.Value = ct.DiscountAmount;
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Adds sign times each inventory line's quantity to its balance at @locationid; services
    /// hold no stock.
    /// </summary>
    public static async Task MoveStockAsync(SqlCommand command, IEnumerable<ICartItem> items, int sign)
    {
        // @locationid is not added here; the caller must already have put it on the command.
        SqlParameter itemParameter = Parameter(command, "@stockitem", SqlDbType.Int);
        SqlParameter qtyParameter = Parameter(command, "@stockqty", SqlDbType.Decimal);

        foreach (ICartItem ct in items.Where(x => x.Item is Core.Inventory))
        {
            itemParameter.Value = ct.Item.ID;
            // A sign of 1 adds stock and -1 removes it: taking back 3 units with sign -1 lowers
            // the balance by 3.
            qtyParameter.Value = sign * ct.Quantity;
            // Each line also bumps the batch's usage count and last-used date whatever the sign,
            // so undoing a return still counts as a use.
            command.CommandText = "update activeinventory set usagecount = usagecount + 1, lastused = getdate() where id = @stockitem";
            await command.ExecuteNonQueryAsync();
            command.CommandText = @"update inventory_balance_by_location set currentbalance = currentbalance + @stockqty 
                            where inventoryid = @stockitem and locationid = @locationid";
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Loads the lines of each transaction, reporting progress in percent.
    /// </summary>
    public static async Task LoadAsync(SqlCommand command, string lineTable, IList<InventoryTransaction> transactions, IProgress<int>? progress = null)
    {
        // Only salesline has a serviceid column; any other table is read without it.
        bool withServices = lineTable == "salesline";
        SqlParameter idParameter = Parameter(command, "@id", SqlDbType.Int);
        command.CommandText = $@"select itmid, qty, unitcost, unitprice, discounttype, discountvalue{(withServices ? ", serviceid" : "")} 
                    from {lineTable} where txid = @id";
        for (int i = 0; i < transactions.Count; i++)
        {
            // The same command and @id parameter serve every transaction; the reader is closed
            // before the next ID is set.
            idParameter.Value = transactions[i].ID;
            await using (SqlDataReader reader = await command.ExecuteReaderAsync())
                while (await reader.ReadAsync())
                    transactions[i].CartItems.Add(new CartItem(withServices && reader["serviceid"] is not DBNull
                            ? ServiceSqlRepository.AllById[reader.GetInt32("serviceid")]
                            : InventorySqlRepository.AllById[reader.GetInt32("itmid")],
                        reader.GetDecimal("qty"), (DiscountType)reader.GetInt32("discounttype"), reader.GetDecimal("discountvalue"))
                    { UnitPrice = reader.GetDecimal("unitprice"), UnitCost = reader.GetDecimal("unitcost") });
            // The percentage uses integer arithmetic: with 3 transactions it reports 33, 66, then
            // 100, and an empty list reports nothing.
            progress?.Report((i + 1) * 100 / transactions.Count);
        }
    }

    /// <summary>
    /// The command's parameter of that name, added when it is not there yet, so a statement run
    /// more than once on a command reuses it.
    /// </summary>
    public static SqlParameter Parameter(SqlCommand command, string name, SqlDbType type) =>
        command.Parameters.Contains(name) ? command.Parameters[name] : command.Parameters.Add(name, type);
}
