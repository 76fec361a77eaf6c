/*
 * Rebuilds an ActivitySession's in-memory transaction lists from storage: sales, returns,
 * purchases and purchase orders come from SQL Server, and unsaved sales come from a local SQLite
 * file. The server restore runs one batched command whose five result sets are read strictly in
 * order, building header objects into TransactionHistory. It then reuses the same command to load
 * each transaction's lines and, once lines are present, copies pending ones into
 * PendingTransactions. Finally it calls the local restore, which adds unsaved sales to
 * PendingTransactions. Customers, suppliers, locations, items and services are resolved through
 * the repositories' AllById dictionaries, so those must hold every referenced id.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory
{
    /// <summary>
    /// Extension methods on ActivitySession; they mutate the session's lists in place and return
    /// nothing.
    /// </summary>
    public static class SellingSessionSqlRepository
    {

        /// <summary>
        /// The session's history and pending lists are replaced, not merged, and the method awaits
        /// the local restore before completing.
        /// </summary>
        public static async Task RestoreInventoryTransactionsAsync(this ActivitySession activitySession)
        {
            await using SqlConnection connection = new SqlConnection(FensatixSettings.ConnectionString);
            await connection.OpenAsync();
            await using SqlCommand command = connection.CreateCommand();
            // Every statement in the batch uses this one parameter; it stays on the command when
            // the line queries run later, but they do not reference it.
            command.Parameters.AddWithValue("@sessionid", activitySession.ID);
            // The reader below walks these result sets in exactly this order, so reordering or
            // removing a statement breaks every later loop's column names. The fourth set holds
            // ids of this session's sales with invoicestatus 2 that have no receipt row, found by
            // the left join leaving b.id null.
            command.CommandText = @"select id,  transactiondate, userass, sessionID, custid, duedate,
                        invoicestatus, locationid, created, note, othercharges, discount, amountpaid from sales where sessionid = @sessionid;
                        SELECT id, created, userass, sessionID, locationid, transactiondate, note, discount, othercharges, 
                        amountpaid, salesid, custid, refundstatus FROM returnsin where sessionid = @sessionid;
                        SELECT id, created, userass, sessionID, locationid, transactiondate, discount, 
                        othercharges, amountpaid, extreference, suppid, duedate, invoicestatus FROM purchase where sessionid = @sessionid;
                        select a.id from sales a left join receipt b on a.id = b.salesid where b.id is null and a.invoicestatus = 2 and a.sessionid = @sessionid;
                        SELECT id, created, userass, sessionID, locationid, transactiondate, 
                supplierid, duedate, orderstatus FROM purchaseorder where sessionid = @sessionid;";

            await using var reader = await command.ExecuteReaderAsync();
            // Clearing happens only after the query succeeds, so a failed query leaves the
            // previous lists intact.
            activitySession.TransactionHistory.Clear();
            activitySession.PendingTransactions.Clear();

            while (await reader.ReadAsync())
            {
                // An id missing from an AllById dictionary makes the indexer throw. Only note,
                // amountpaid, othercharges and discount tolerate NULL, defaulting to null or 0.
                // GetOrdinal("otherCharges") still finds the lowercase column because
                // SqlDataReader falls back to a case-insensitive match.
                var sale = new Sale(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    DueDate = reader.GetDateTime("duedate"),
                    Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                    AmountPaid = reader["amountpaid"] is DBNull ? 0 : reader.GetDecimal("amountpaid"),
                    OtherCharges = reader[reader.GetOrdinal("otherCharges")] is DBNull ? 0 : reader.GetDecimal("otherCharges"),
                    Discount = reader[reader.GetOrdinal("discount")] is DBNull ? 0 : reader.GetDecimal("discount"),
                    Status = (InvoiceStatus)reader.GetInt32("invoicestatus"),
                    Saved = true,

                };
                // Inserting at index 0 reverses row order: rows A, B, C end up as C, B, A, and
                // returns and purchases read later are placed ahead of all sales.
                activitySession.TransactionHistory.Insert(0, sale);
            }

            await reader.NextResultAsync();

            while (await reader.ReadAsync())
            {
                // Unlike sales, amountpaid, discount and othercharges are read without a DBNull
                // check, so a NULL there throws; a NULL salesid becomes 0.
                var returns = new ReturnsIn(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    ReferenceSale = reader["salesid"] is DBNull ? 0 : reader.GetInt32("salesid"),
                    Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                    AmountPaid = reader.GetDecimal("amountpaid"),
                    Discount = reader.GetDecimal("discount"),
                    OtherCharges = reader.GetDecimal("othercharges"),
                    Status = (RefundStatus)reader.GetInt32("refundstatus"),
                    Saved = true,


                };
                activitySession.TransactionHistory.Insert(0, returns);
            }
            await reader.NextResultAsync();

            while (await reader.ReadAsync())
            {
                var purchase = new Purchase(SupplierSqlRepository.AllById[reader.GetInt32("suppid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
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
                    ExternalReference = reader["extreference"] is DBNull ? null : reader.GetString("extreference"),
                    Saved = true,
                };


                activitySession.TransactionHistory.Insert(0, purchase);
                // Purchases, like sales and returns, are flagged pending only after their lines
                // are loaded in the line-item loop below, because IsPending may depend on
                // CartItems.
            }

            await reader.NextResultAsync();

            while (await reader.ReadAsync())
            {
                // The fourth set has one column, so ordinal 0 is read.
                activitySession.ClientWalletSales.Add(reader.GetInt32(0));
            }

            await reader.NextResultAsync();

            while (await reader.ReadAsync())
            {
                var order = new PurchaseOrder(SupplierSqlRepository.AllById[reader.GetInt32("supplierid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"),
                    Created = reader.GetDateTime("created"),
                    sessionID = reader.GetInt32("sessionID"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    DueDate = reader.GetDateTime("duedate"),
                    Status = (OrderStatus)reader.GetInt32("orderstatus"),
                    Saved = true,
                };

                // Add rather than Insert keeps orders behind every sale, return and purchase, in
                // row order.
                activitySession.TransactionHistory.Add(order);

            }

            // The reader must be closed before the same command can execute again for the line
            // queries.
            await reader.CloseAsync();

            // Added once and reassigned for each transaction, so each line query below binds the
            // current transaction's ID.
            var IDPar = command.Parameters.Add("@id", SqlDbType.Int);

            // Iteration runs over TransactionHistory while only PendingTransactions is modified,
            // so the loop's collection is not changed.
            foreach (var tx in activitySession.TransactionHistory)
            {
                if (tx is Sale sale)
                {
                    IDPar.Value = sale.ID;
                    command.CommandText = @"select itmid, qty, unitcost, unitprice, discounttype, discountvalue, serviceid 
                    from salesline where txid = @id";
                    var reader1 = await command.ExecuteReaderAsync();

                    // The getter is evaluated only for its effect before
                    // ServiceSqlRepository.AllById is used below; the value is discarded.
                    _ = ServiceSqlRepository.All;

                    while (await reader1.ReadAsync())
                    {

                        // A NULL serviceid means an inventory line looked up by itmid; otherwise
                        // the service is looked up by serviceid. Stored UnitPrice and UnitCost
                        // overwrite whatever the constructor set.
                        sale.CartItems.Add(new CartItem(reader1["serviceid"] is DBNull ? InventorySqlRepository.AllById[reader1.GetInt32("itmid")] : ServiceSqlRepository.AllById[reader1.GetInt32("serviceid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue")) { UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost") });
                    }

                    // Checked only after all lines are loaded; index 0 insertion makes the pending
                    // list the reverse of the history order.
                    if (sale.IsPending)
                        activitySession.PendingTransactions.Insert(0, sale);

                    await reader1.CloseAsync();

                }
                else if (tx is ReturnsIn returns)
                {
                    IDPar.Value = returns.ID;
                    command.CommandText = @"select itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                from returnsinline where txid = @id";
                    var reader1 = await command.ExecuteReaderAsync();

                    while (await reader1.ReadAsync())
                    {

                        // Return lines always resolve to inventory items; this query has no
                        // serviceid column.
                        returns.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue")) { UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost") });
                    }

                    if (returns.IsPending)
                        activitySession.PendingTransactions.Insert(0, returns);

                    await reader1.CloseAsync();

                }
                else if (tx is Purchase purchase)
                {
                    IDPar.Value = purchase.ID;
                    command.CommandText = @"select itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from purchaseline where txid = @id";
                    var reader1 = await command.ExecuteReaderAsync();

                    while (await reader1.ReadAsync())
                    {

                        purchase.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue")) { UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost") });
                    }

                    if (purchase.IsPending)
                        activitySession.PendingTransactions.Insert(0, purchase);

                    await reader1.CloseAsync();

                }
                else if (tx is PurchaseOrder order)
                {
                    // Purchase orders get their lines but are never tested for or added to
                    // PendingTransactions.
                    IDPar.Value = order.ID;
                    command.CommandText = @"select itmid, qty, unitcost, unitprice 
                    from purchaseorderline where txid = @id";
                    var reader1 = await command.ExecuteReaderAsync();


                    while (await reader1.ReadAsync())
                    {

                        // Order lines have no discount columns, so the discount type and value are
                        // passed as Amount and 0.
                        order.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")], reader1.GetDecimal("qty"), DiscountType.Amount, 0) { UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost") });
                    }
                    await reader1.CloseAsync();
                }



            }

            // Runs after the server data, so local unsaved sales end up at the front of
            // PendingTransactions.
            await activitySession.RestoreLocalInventoryTransactionsAsync();


        }

        /// <summary>
        /// Reads unsaved sales for this session from the local SQLite database and puts every one
        /// into PendingTransactions. TransactionHistory is not touched.
        /// </summary>
        public static async Task RestoreLocalInventoryTransactionsAsync(this ActivitySession activitySession)
        {
            // The database file sits in a fixed subfolder of the user's application-data folder.
            string connectionString = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db");

            using var connection = new SqliteConnection(connectionString);
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            // Checks sqlite_master for the unsaved_sales table; when it is absent the method
            // returns without reading or changing anything.
            command.CommandText = @"select * from sqlite_master where type = 'table' and name = 'unsaved_sales'";

            var reader0 = await command.ExecuteReaderAsync();

            var txs = new List<BusinessTransaction>();

            if (!reader0.HasRows) { await reader0.CloseAsync(); return; }
            await reader0.CloseAsync();

            // Added only after the existence check, and reused by the header query below.
            command.Parameters.AddWithValue("@sessionid", activitySession.ID);
            command.CommandText = @"select id,  transactiondate, userass, sessionID, custid, duedate,
                        invoicestatus, locationid, note, othercharges, discount, amountpaid from unsaved_sales where sessionid = @sessionid;";

            var reader = await command.ExecuteReaderAsync();


            while (await reader.ReadAsync())
            {
                // Local rows fill LocalID instead of ID, and Created and Saved are not read, so
                // they keep Sale's defaults.
                var sale = new Sale(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    LocalID = reader.GetInt32("id"),
                    sessionID = reader.GetInt32("sessionID"),
                    TransactionDate = reader.GetDateTime("transactiondate"),
                    DueDate = reader.GetDateTime("duedate"),
                    Note = reader["note"] is DBNull ? null : reader.GetString("note"),
                    AmountPaid = reader["amountpaid"] is DBNull ? 0 : reader.GetDecimal("amountpaid"),
                    OtherCharges = reader[reader.GetOrdinal("otherCharges")] is DBNull ? 0 : reader.GetDecimal("otherCharges"),
                    Discount = reader[reader.GetOrdinal("discount")] is DBNull ? 0 : reader.GetDecimal("discount"),
                    Status = (InvoiceStatus)reader.GetInt32("invoicestatus"),


                };
                txs.Add(sale);
            }

            await reader.CloseAsync();



            // Reassigned per sale; the line query also carries @sessionid but does not use it.
            var IDPar = command.Parameters.Add("@id", SqliteType.Integer);

            // txs only ever holds Sale objects, so the type test always matches.
            foreach (var tx in txs)
            {
                if (tx is Sale sale)
                {
                    // Local lines are keyed by the local id, not the server ID.
                    IDPar.Value = sale.LocalID;
                    command.CommandText = @"select itmid, qty, unitcost, unitprice, discounttype, discountvalue, serviceid 
                    from unsaved_salesline where txid = @id";
                    var reader1 = await command.ExecuteReaderAsync();

                    while (await reader1.ReadAsync())
                    {
                        sale.CartItems.Add(new CartItem(reader1["serviceid"] is DBNull ? InventorySqlRepository.AllById[reader1.GetInt32("itmid")] : ServiceSqlRepository.AllById[reader1.GetInt32("serviceid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue")) { UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost") });
                    }
                    await reader1.CloseAsync();

                    // Every unsaved sale is treated as pending without checking IsPending; with
                    // index 0 insertion the last sale read ends up first, ahead of the
                    // server-loaded pending items.
                    activitySession.PendingTransactions.Insert(0, sale);
                }
            }
        }






    }
}
