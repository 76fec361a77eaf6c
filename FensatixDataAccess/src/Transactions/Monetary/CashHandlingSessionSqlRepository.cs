/*
 * Rebuilds an ActivitySession's in-memory transaction lists from the server SQL database and from
 * a local SQLite file. Each method sends batched SELECT statements and reads the result sets in
 * the same order with NextResultAsync. It turns rows into transaction objects whose customers,
 * suppliers, locations, accounts and items come from other repositories' AllById lookups, which
 * must already hold every referenced id. Once the header reader is closed, the same command is
 * reused with an @id parameter to load line items one transaction at a time.
 * RestoreAllTransactionsAsync finishes by calling RestoreLocalInventoryTransactionsAsync.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Microsoft.Data.Sqlite;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions.Inventory;

namespace Fensatix.DataAccess.Transactions.Monetary
{
    /// <summary>
    /// Contains only static extension methods and keeps no state of its own. Every result is
    /// written into the ActivitySession passed as the receiver, so callers see the changes through
    /// that session's collections.
    /// </summary>
    public static class CashHandlingSessionSqlRepository
    {
        /// <summary>
        /// Replaces the session's Queue with open work from every session: sales and purchases
        /// whose invoicestatus is 0, and returns whose refundstatus is 1. It then attaches their
        /// line items. Every object is marked Saved because it was read back from the server.
        /// </summary>
        public static async Task RefreshCashierQueue(this ActivitySession activitySession)
        {
            // Each call opens its own connection from FensatixSettings.ConnectionString, and the
            // using block closes it when the method ends, even when it fails.
            using (var connection = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {

                    // One round trip returns three result sets. Their order (sales, returns,
                    // purchases) must match the order of the three read loops below, because each
                    // loop reads columns by name from whichever set is current. None of the WHERE
                    // clauses filters by session, so the queue covers all sessions.
                    command.CommandText = "select id,  transactiondate, userass, sessionID, custid, duedate,\r\n                        invoicestatus, locationid, created, note, othercharges, discount, amountpaid from sales where invoicestatus = 0;" +
                        "SELECT id, created, userass, sessionID, locationid, transactiondate, note, discount, othercharges, \r\n                        amountpaid, salesid, custid, refundstatus FROM returnsin where refundstatus = 1;" +
                        "SELECT id, created, userass, sessionID, locationid, transactiondate, discount, \r\n                        othercharges, amountpaid, extreference, suppid, duedate, invoicestatus FROM purchase where invoicestatus = 0;";

                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        // The queue is cleared only after the batch has executed, so a query that
                        // fails leaves the previous queue in place. Clearing before the loops
                        // stops a repeated refresh from duplicating entries.
                        activitySession.Queue.Clear();
                        while (await reader.ReadAsync())
                        {
                            // note, amountpaid, otherCharges and discount are null-checked and
                            // fall back to null or 0. Every other column is read directly and is
                            // expected to hold a value. GetOrdinal on a SqlDataReader falls back
                            // to a case-insensitive match, which is how "otherCharges" finds the
                            // othercharges column.
                            activitySession.Queue.Add(new Sale(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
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
                                Saved = true
                            });
                        }
                        // Moves to the second result set, the returnsin rows. Skipping this step
                        // would leave the loop below reading nothing, because the first set is
                        // already exhausted.
                        await reader.NextResultAsync();
                        while (await reader.ReadAsync())
                        {
                            // Only salesid and note are null-checked here. A null salesid becomes
                            // a ReferenceSale of 0, while amountpaid, discount and othercharges
                            // are read directly, unlike in the sales loop.
                            activitySession.Queue.Add(new ReturnsIn(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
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
                                Saved = true
                            });
                        }
                        // Moves to the third result set, the purchase rows, which carry a supplier
                        // id instead of a customer id.
                        await reader.NextResultAsync();
                        while (await reader.ReadAsync())
                        {
                            // The party comes from SupplierSqlRepository through suppid.
                            // extreference is the only nullable column handled, and it becomes a
                            // null ExternalReference.
                            activitySession.Queue.Add(new Purchase(SupplierSqlRepository.AllById[reader.GetInt32("suppid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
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
                                Saved = true
                            });
                        }

                        // The header reader must be closed before the command can run again. A
                        // SqlConnection allows only one open reader at a time unless MARS is
                        // enabled in its connection string.
                        await reader.CloseAsync();
                        // The @id parameter is added once and reused. Each iteration below changes
                        // only its Value and the CommandText, so the parameter stays bound to
                        // every line query.
                        var IDPar = command.Parameters.Add("@id", SqlDbType.Int);

                        // Runs one query per queued transaction. For example, 5 sales, 2 returns
                        // and 3 purchases cost 10 more round trips after the header batch. Each
                        // transaction's lines are matched on txid equal to that transaction's
                        // server ID.
                        foreach (var tx in activitySession.Queue)
                        {
                            if (tx is Sale sale)
                            {
                                IDPar.Value = sale.ID;
                                // Sale lines also select serviceid, because a sale line can refer
                                // to either a stock item or a service.
                                command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue, serviceid \r\n                    from salesline where txid = @id";
                                using (var reader1 = await command.ExecuteReaderAsync())
                                {
                                    while (await reader1.ReadAsync())
                                    {
                                        // A NULL serviceid means the line is a stock item looked
                                        // up by itmid; otherwise it is a service looked up by
                                        // serviceid. The cast to ISaleable gives both branches of
                                        // the conditional a common type. The discount type is
                                        // stored as an integer and cast to DiscountType.
                                        sale.CartItems.Add(new CartItem(reader1["serviceid"] is DBNull ? (ISaleable)InventorySqlRepository.AllById[reader1.GetInt32("itmid")] : ServiceSqlRepository.AllById[reader1.GetInt32("serviceid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue"))
                                        {
                                            UnitPrice = reader1.GetDecimal("unitprice"),
                                            UnitCost = reader1.GetDecimal("unitcost")
                                        });
                                    }
                                    // The explicit close releases the connection before the next
                                    // iteration sets a new CommandText. Disposing the reader at
                                    // the end of the using block would also close it.
                                    await reader1.CloseAsync();
                                }
                            }
                            else if (tx is ReturnsIn returns)
                            {
                                IDPar.Value = returns.ID;
                                // Return lines select no serviceid, so every return line is
                                // resolved as a stock item.
                                command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                from returnsinline where txid = @id";

                                using (var reader1 = await command.ExecuteReaderAsync())
                                {
                                    while (await reader1.ReadAsync())
                                    {
                                        // Unit price and unit cost are applied after construction,
                                        // replacing whatever the CartItem constructor set from the
                                        // item.
                                        returns.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue"))
                                        {
                                            UnitPrice = reader1.GetDecimal("unitprice"),
                                            UnitCost = reader1.GetDecimal("unitcost")
                                        });
                                    }
                                    await reader1.CloseAsync();
                                }
                            }
                            else if (tx is Purchase purchase)
                            {
                                IDPar.Value = purchase.ID;
                                // Purchase lines come from purchaseline and, like return lines,
                                // always resolve to stock items.
                                command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                    from purchaseline where txid = @id";

                                using (var reader1 = await command.ExecuteReaderAsync())
                                {
                                    while (await reader1.ReadAsync())
                                    {
                                        purchase.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue"))
                                        {
                                            UnitPrice = reader1.GetDecimal("unitprice"),
                                            UnitCost = reader1.GetDecimal("unitcost")
                                        });
                                    }
                                    await reader1.CloseAsync();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads sales that were kept only in the local SQLite file for this session and adds them
        /// to the front of PendingTransactions. These objects carry a LocalID rather than a server
        /// ID and are not marked Saved. This method neither clears PendingTransactions nor checks
        /// it for duplicates.
        /// </summary>
        public static async Task RestoreLocalInventoryTransactionsAsync(this ActivitySession activitySession)
        {
            // The database file sits in the user's roaming application-data folder.
            // Microsoft.Data.Sqlite opens in ReadWriteCreate mode by default, so a missing file is
            // created empty, and the table check below then returns early.
            string localDBpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Example Vendor Workspace", "fensatix_local.db");
            var connectionString = new SqliteConnectionStringBuilder()
            {
                DataSource = localDBpath
            };

            using var connection = new SqliteConnection(connectionString.ToString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();

            // sqlite_master lists the schema objects. A row here means the unsaved_sales table
            // exists, so HasRows answers the question without reading any columns.
            command.CommandText = "select * from sqlite_master where type = 'table' and name = 'unsaved_sales'";
            var tableExistsReader = await command.ExecuteReaderAsync();

            // If the local db doesn't have unsaved_sales table, return (the reason is when the Pos is being used
            // for the first time, and the table doesn't exist yet)
            if (!tableExistsReader.HasRows)
            {
                await tableExistsReader.CloseAsync();
                return;
            }
            // The reader must be closed before the same command can execute again with new text.
            await tableExistsReader.CloseAsync();

            // The session filter is added only after the table check. The parameter stays on the
            // command for the later line queries, which do not reference it.
            command.Parameters.AddWithValue("@sessionid", activitySession.ID);
            // This query does not select created, so Created is left at whatever the Sale
            // constructor gives it.
            command.CommandText = "select id,  transactiondate, userass, sessionID, custid, duedate,\r\n                        invoicestatus, locationid, note, othercharges, discount, amountpaid from unsaved_sales where sessionid = @sessionid;";
            var reader = await command.ExecuteReaderAsync();

            var txs = new List<BusinessTransaction>();

            while (await reader.ReadAsync())
            {
                // The row id is stored as LocalID because it identifies the row in the local file
                // only. ID is left unset and Saved stays false, which marks these sales as not yet
                // on the server.
                txs.Add(new Sale(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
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
                });
            }
            // Closing here frees the command for the line queries. The header rows are already
            // held in txs.
            await reader.CloseAsync();


            // SQLite stores ids as INTEGER. Like the server version, the parameter is added once
            // and its value is changed per sale.
            var IDPar = command.Parameters.Add("@id", SqliteType.Integer);

            // txs is filled only with Sale objects, so the type test below always matches.
            foreach (var tx in txs)
            {
                if (tx is Sale sale)
                {
                    IDPar.Value = sale.LocalID;
                    // Lines are matched on txid equal to the sale's LocalID, which is the id
                    // column of the unsaved_sales row.
                    command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue, serviceid \r\n                    from unsaved_salesline where txid = @id";
                    // A using declaration inside the loop body disposes each reader at the end of
                    // its iteration.
                    using var itemReader = await command.ExecuteReaderAsync();
                    while (await itemReader.ReadAsync())
                    {
                        // Uses the same stock-or-service rule as the server sale lines: a NULL
                        // serviceid selects the inventory item by itmid.
                        sale.CartItems.Add(new CartItem(itemReader["serviceid"] is DBNull ? (ISaleable)InventorySqlRepository.AllById[itemReader.GetInt32("itmid")] : ServiceSqlRepository.AllById[itemReader.GetInt32("serviceid")], itemReader.GetDecimal("qty"), (DiscountType)itemReader.GetInt32("discounttype"), itemReader.GetDecimal("discountvalue"))
                        {
                            UnitPrice = itemReader.GetDecimal("unitprice"),
                            UnitCost = itemReader.GetDecimal("unitcost")
                        });
                    }
                    await itemReader.CloseAsync();
                    // Each sale is inserted at index 0, so the batch ends up reversed and ahead of
                    // existing entries. For example, rows read as A, B, C with pending list [P]
                    // give [C, B, A, P]. The query has no ORDER BY, so the read order is whatever
                    // SQLite returns.
                    activitySession.PendingTransactions.Insert(0, sale);
                }
            }
        }

        /// <summary>
        /// Rebuilds the session's full history from the server: sales, returns, purchases,
        /// receipts, three kinds of payment, cash transfers and purchase orders. It also fills
        /// PendingTransactions and ClientWalletSales, loads line items, and finally merges in local
        /// unsaved sales. Everything shares one connection and one command, so each reader is
        /// closed before the next CommandText runs.
        /// </summary>
        public static async Task RestoreAllTransactionsAsync(this ActivitySession activitySession)
        {
            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            await connection.OpenAsync();
            using var command = connection.CreateCommand();
            // The single @sessionid parameter is bound once and used by every batch below. Unlike
            // RefreshCashierQueue, rows are selected by session, not by status.
            command.Parameters.AddWithValue("@sessionid", activitySession.ID);
            command.CommandText = "select id,  transactiondate, userass, sessionID, custid, duedate,\r\n                        invoicestatus, locationid, created, note, othercharges, discount, amountpaid from sales where sessionid = @sessionid;" +
                "SELECT id, created, userass, sessionID, locationid, transactiondate, note, discount, othercharges, \r\n                        amountpaid, salesid, custid, refundstatus FROM returnsin where sessionid = @sessionid;" +
                "SELECT id, created, userass, sessionID, locationid, transactiondate, discount, \r\n                                othercharges, amountpaid, extreference, suppid, duedate, invoicestatus FROM purchase where sessionid = @sessionid;";

            // The history and pending lists are cleared only after the first batch has executed.
            // If that query fails, both lists keep their old contents.
            using var reader = await command.ExecuteReaderAsync();
            activitySession.TransactionHistory.Clear();
            // These lists keep the headers that need line items. Lines can only be fetched after
            // the header readers are closed, so the transactions are held here until then.
            var sales = new List<Sale>();
            var returnsIns = new List<ReturnsIn>();
            var purchases = new List<Purchase>();
            var orders = new List<PurchaseOrder>();
            activitySession.PendingTransactions.Clear();
            while (await reader.ReadAsync())
            {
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
                    Saved = true
                };

                // Every history entry is inserted at index 0, so the final list runs backwards
                // through the reading order. It starts with purchase orders, then cash transfers,
                // expense, supplier and customer payments, receipts, purchases and returns, and
                // ends with sales. Within each group the rows also appear in reverse of the order
                // they were read.
                activitySession.TransactionHistory.Insert(0, sale);
                sales.Add(sale);
                // IsPending is defined on the transaction. Pending sales, returns and purchases
                // also go to the front of PendingTransactions, in the same reversed order as in
                // the history.
                if (sale.IsPending)
                {
                    activitySession.PendingTransactions.Insert(0, sale);
                }
            }
            // Moves to the returnsin result set. The three NextResultAsync calls must follow the
            // order of the three SELECT statements.
            await reader.NextResultAsync();
            while (await reader.ReadAsync())
            {
                // ReturnsIn rows map the same way as in RefreshCashierQueue. A NULL salesid
                // becomes a ReferenceSale of 0.
                var returnsin = new ReturnsIn(ClientSqlRepository.AllById[reader.GetInt32("custid")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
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
                    Saved = true
                };

                activitySession.TransactionHistory.Insert(0, returnsin);
                returnsIns.Add(returnsin);
                if (returnsin.IsPending)
                {
                    activitySession.PendingTransactions.Insert(0, returnsin);
                }
            }
            await reader.NextResultAsync();

            while (await reader.ReadAsync())
            {
                // Supplier and location are resolved before construction. Any id missing from
                // those lookups stops the whole restore part-way through.
                var supplier = SupplierSqlRepository.AllById[reader.GetInt32("suppid")];
                var location = BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")];

                var purchase = new Purchase(supplier, reader.GetInt32("userass"), location)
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
                    Saved = true
                };

                activitySession.TransactionHistory.Insert(0, purchase);
                purchases.Add(purchase);
                if (purchase.IsPending) activitySession.PendingTransactions.Insert(0, purchase);
            }
            // Closing here frees the command before its text is replaced by the payments batch.
            await reader.CloseAsync();

            // Four result sets come back: receipts, then payment rows split by which foreign key
            // is set. These are custid for customer refunds, suppid for supplier payments and
            // expenseid for expense payments. A payment row with more than one of these set
            // appears in more than one set, and a row with none of them appears in none.
            command.CommandText = "select id, acctid, explanation, custid, salesid, amount, transactiondate, \r\n                            created, userass, sessionID, locationid from receipt where sessionid = @sessionid;" +
              "select id, acctid, explanation, custid, amount, created, userass, returnid, \r\n                            sessionid, transactiondate, locationid from payment where sessionid = @sessionid and custid is not null;" +
              "select id, acctid, explanation, suppid, amount, created, userass, purchid, \r\n                            sessionid, transactiondate, locationid from payment where sessionid = @sessionid and suppid is not null;" +
              "select id, acctid, explanation, expenseid, amount, created, userass, sessionid, \r\n                            transactiondate, locationid from payment where sessionid = @sessionid and expenseid is not null;";
            using var otherTxsReader = await command.ExecuteReaderAsync();
            // Receipts
            while (await otherTxsReader.ReadAsync())
            {
                var useridass = otherTxsReader.GetInt32("userass");
                var client = ClientSqlRepository.AllById[otherTxsReader.GetInt32("custid")];
                var account = CashAccountSqlRepository.AllById[otherTxsReader.GetInt32("acctid")];
                var location = BusinessLocationSqlRepository.AllById[otherTxsReader.GetInt32("locationid")];
                // A NULL salesid gives a receipt with no linked sale. Otherwise,
                // SaleSqlRepository.RetrieveAsync is awaited once per receipt while this reader is
                // still open.
                var customerSale = otherTxsReader["salesid"] is DBNull ? null : await SaleSqlRepository.RetrieveAsync(otherTxsReader.GetInt32("salesid"));
                // The amount is passed to the constructor as 0 and then set through TotalAmount
                // from the amount column.
                var receipt = new Receipt(useridass, client, account, location, customerSale, 0)
                {
                    Explanation = otherTxsReader["explanation"] is DBNull ? null : otherTxsReader.GetString("explanation"),
                    TotalAmount = otherTxsReader.GetDecimal("amount"),
                    TransactionDate = otherTxsReader.GetDateTime("transactiondate"),
                    Created = otherTxsReader.GetDateTime("created"),
                    sessionID = otherTxsReader.GetInt32("sessionid"),
                    ID = otherTxsReader.GetInt32("id"),
                    Saved = true
                };
                activitySession.TransactionHistory.Insert(0, receipt);
            }
            await otherTxsReader.NextResultAsync();

            // Customer Refunds
            while (await otherTxsReader.ReadAsync())
            {
                var useridass = otherTxsReader.GetInt32("userass");
                var client = ClientSqlRepository.AllById[otherTxsReader.GetInt32("custid")];
                var account = CashAccountSqlRepository.AllById[otherTxsReader.GetInt32("acctid")];
                var location = BusinessLocationSqlRepository.AllById[otherTxsReader.GetInt32("locationid")];
                // A customer refund without a returnid is restored with a null return.
                var clientReturn = otherTxsReader["returnid"] is DBNull ? null : await ReturnsInSqlRepository.RetrieveAsync(otherTxsReader.GetInt32("returnid"));
                // Refunds, supplier payments and expense payments all receive the amount directly
                // in their constructor, unlike receipts.
                var customerRefund = new CustomerPayment(useridass, client, account, location, clientReturn, otherTxsReader.GetDecimal("amount"), "Original")
                {
                    Explanation = otherTxsReader["explanation"] is DBNull ? null : otherTxsReader.GetString("explanation"),
                    TransactionDate = otherTxsReader.GetDateTime("transactiondate"),
                    Created = otherTxsReader.GetDateTime("created"),
                    sessionID = otherTxsReader.GetInt32("sessionid"),
                    ID = otherTxsReader.GetInt32("id"),
                    Saved = true
                };
                activitySession.TransactionHistory.Insert(0, customerRefund);
            }
            await otherTxsReader.NextResultAsync();

            // Supplier Payments
            while (await otherTxsReader.ReadAsync())
            {
                var useridass = otherTxsReader.GetInt32("userass");
                var supplier = SupplierSqlRepository.AllById[otherTxsReader.GetInt32("suppid")];
                var account = CashAccountSqlRepository.AllById[otherTxsReader.GetInt32("acctid")];
                var location = BusinessLocationSqlRepository.AllById[otherTxsReader.GetInt32("locationid")];
                // A NULL purchid gives a supplier payment with no linked purchase. Otherwise,
                // PurchaseSqlRepository.RetrieveAsync fetches the purchase.
                var purchase = otherTxsReader["purchid"] is DBNull ? null : await PurchaseSqlRepository.RetrieveAsync(otherTxsReader.GetInt32("purchid"));
                var supplierPayment = new SupplierPayment(useridass, supplier, account, location, purchase, otherTxsReader.GetDecimal("amount"), "Original")
                {
                    Explanation = otherTxsReader["explanation"] is DBNull ? null : otherTxsReader.GetString("explanation"),
                    TransactionDate = otherTxsReader.GetDateTime("transactiondate"),
                    Created = otherTxsReader.GetDateTime("created"),
                    sessionID = otherTxsReader.GetInt32("sessionid"),
                    ID = otherTxsReader.GetInt32("id"),
                    Saved = true
                };
                activitySession.TransactionHistory.Insert(0, supplierPayment);
            }
            await otherTxsReader.NextResultAsync();

            // Expense Payments
            while (await otherTxsReader.ReadAsync())
            {
                // Expense payments have no customer or supplier. The party is the expense resolved
                // from ExpenseSqlRepository through expenseid.
                var expensePayment = new ExpensePayment(otherTxsReader.GetInt32("userass"), CashAccountSqlRepository.AllById[otherTxsReader.GetInt32("acctid")], ExpenseSqlRepository.AllById[otherTxsReader.GetInt32("expenseid")],
                    BusinessLocationSqlRepository.AllById[otherTxsReader.GetInt32("locationid")], otherTxsReader.GetDecimal("amount"), "Original")
                {
                    Explanation = otherTxsReader["explanation"] is DBNull ? null : otherTxsReader.GetString("explanation"),
                    TransactionDate = otherTxsReader.GetDateTime("transactiondate"),
                    Created = otherTxsReader.GetDateTime("created"),
                    sessionID = otherTxsReader.GetInt32("sessionid"),
                    ID = otherTxsReader.GetInt32("id"),
                    Saved = true
                };
                activitySession.TransactionHistory.Insert(0, expensePayment);
            }
            // Closing here lets the next batch reuse the command and the connection.
            await otherTxsReader.CloseAsync();

            //InterAccountCashTransfers and other additional parameters
            command.CommandText = "select id, fromaccount, toaccount, explanation, amount, transactiondate, \r\n                            created, userass, sessionid, locationid from interaccounttransfer where sessionid = @sessionid;" +
                "select a.id from sales a left join receipt b on a.id = b.salesid where b.id is null and a.invoicestatus = 2 and a.sessionid = @sessionid;"
                + "SELECT id, created, userass, sessionID, locationid, transactiondate, \r\n                supplierid, duedate, orderstatus FROM purchaseorder where sessionid = @sessionid;";
            // The batch returns three sets: inter-account transfers, sale ids for wallet debts,
            // and purchase orders. They must be read in that order.
            using var otherTxsReader2 = await command.ExecuteReaderAsync();
            // Interaccount CashTransfers
            while (await otherTxsReader2.ReadAsync())
            {
                // A transfer resolves two cash accounts from the same lookup, fromaccount and
                // toaccount. Both must exist in CashAccountSqlRepository.AllById.
                var cashTransfer = new CashTransfer(otherTxsReader2.GetInt32("userass"), CashAccountSqlRepository.AllById[otherTxsReader2.GetInt32("fromaccount")],
                    CashAccountSqlRepository.AllById[otherTxsReader2.GetInt32("toaccount")], BusinessLocationSqlRepository.AllById[otherTxsReader2.GetInt32("locationid")], otherTxsReader2.GetDecimal("amount"), "Original")
                {
                    Explanation = otherTxsReader2["explanation"] is DBNull ? null : otherTxsReader2.GetString("explanation"),
                    TransactionDate = otherTxsReader2.GetDateTime("transactiondate"),
                    Created = otherTxsReader2.GetDateTime("created"),
                    sessionID = otherTxsReader2.GetInt32("sessionid"),
                    ID = otherTxsReader2.GetInt32("id"),
                    Saved = true
                };
                activitySession.TransactionHistory.Insert(0, cashTransfer);
            }

            // Debts created from unpaid sales made from the Pos
            await otherTxsReader2.NextResultAsync();
            while (await otherTxsReader2.ReadAsync())
            {
                // The debt query selects sales in this session whose invoicestatus is 2 and that
                // have no receipt row at all. This is done with a left join and a check that b.id
                // is null. Only a.id is selected, so ordinal 0 is the sale id, and each id is
                // appended to ClientWalletSales.
                activitySession.ClientWalletSales.Add(otherTxsReader2.GetInt32(0));
            }

            // Retrieve Purchase Orders
            await otherTxsReader2.NextResultAsync();

            while (await otherTxsReader2.ReadAsync())
            {
                // Purchase orders read their supplier from a supplierid column rather than suppid.
                // They have no amount columns.
                var order = new PurchaseOrder(SupplierSqlRepository.AllById[otherTxsReader2.GetInt32("supplierid")], otherTxsReader2.GetInt32("userass"), BusinessLocationSqlRepository.AllById[otherTxsReader2.GetInt32("locationid")])
                {
                    ID = otherTxsReader2.GetInt32("id"),
                    Created = otherTxsReader2.GetDateTime("created"),
                    sessionID = otherTxsReader2.GetInt32("sessionID"),
                    TransactionDate = otherTxsReader2.GetDateTime("transactiondate"),
                    DueDate = otherTxsReader2.GetDateTime("duedate"),
                    Status = (OrderStatus)otherTxsReader2.GetInt32("orderstatus"),
                    Saved = true
                };

                // Orders go to the history and to the orders list for line loading, but never to
                // PendingTransactions.
                orders.Add(order);
                activitySession.TransactionHistory.Insert(0, order);
            }

            // After this close, no reader is open, so the command can be reused for the
            // per-transaction line queries.
            await otherTxsReader2.CloseAsync();

            // retrieve all cart items

            var IDPar = command.Parameters.Add("@id", SqlDbType.Int);

            // sale
            foreach (var sale in sales)
            {
                // The same @id parameter serves all four line loops. Only its Value changes from
                // one transaction to the next.
                IDPar.Value = sale.ID;
                command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue, serviceid \r\n                    from salesline where txid = @id";
                // The using declaration disposes each line reader at the end of its iteration. The
                // explicit CloseAsync releases it even earlier.
                using var reader1 = await command.ExecuteReaderAsync();
                while (await reader1.ReadAsync())
                {
                    // Sale lines use the same rule as elsewhere: a NULL serviceid means a stock
                    // item is looked up by itmid; otherwise a service is looked up by serviceid.
                    sale.CartItems.Add(new CartItem(reader1["serviceid"] is DBNull ? (ISaleable)InventorySqlRepository.AllById[reader1.GetInt32("itmid")] : ServiceSqlRepository.AllById[reader1.GetInt32("serviceid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue"))
                    {
                        UnitPrice = reader1.GetDecimal("unitprice"),
                        UnitCost = reader1.GetDecimal("unitcost")
                    });
                }
                await reader1.CloseAsync();
            }

            // returnsin
            foreach (var returns in returnsIns)
            {
                IDPar.Value = returns.ID;
                // Return lines are looked up by the server ID of each ReturnsIn collected above.
                command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                from returnsinline where txid = @id";

                using var reader1 = await command.ExecuteReaderAsync();
                while (await reader1.ReadAsync())
                {
                    returns.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue"))
                    {
                        UnitPrice = reader1.GetDecimal("unitprice"),
                        UnitCost = reader1.GetDecimal("unitcost")
                    });
                }
                await reader1.CloseAsync();
            }

            // purchase
            foreach (var purchase in purchases)
            {
                IDPar.Value = purchase.ID;
                // Purchase lines are loaded for every purchase in the session, whether or not it
                // is pending.
                command.CommandText = "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                    from purchaseline where txid = @id";

                using var reader1 = await command.ExecuteReaderAsync();
                while (await reader1.ReadAsync())
                {
                    purchase.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")], reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"), reader1.GetDecimal("discountvalue"))
                    {
                        UnitPrice = reader1.GetDecimal("unitprice"),
                        UnitCost = reader1.GetDecimal("unitcost")
                    });
                }
                await reader1.CloseAsync();
            }

            // Purchase orders
            foreach (var order in orders)
            {
                IDPar.Value = order.ID;
                // purchaseorderline has no discount columns. Each order line is therefore built
                // with DiscountType.Value and a discount of 0.
                command.CommandText = "select itmid, qty, unitcost, unitprice \r\n                    from purchaseorderline where txid = @id";

                using var reader1 = await command.ExecuteReaderAsync();
                while (await reader1.ReadAsync())
                {
                    // Only the unit price and unit cost are read for each order line. Quantity
                    // goes to the constructor, as for the other line types.
                    order.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")], reader1.GetDecimal("qty"), DiscountType.Value, 0)
                    {
                        UnitPrice = reader1.GetDecimal("unitprice"),
                        UnitCost = reader1.GetDecimal("unitcost")
                    });
                }
                await reader1.CloseAsync();
            }

            // Runs last, so local unsaved sales are inserted at the front of the freshly rebuilt
            // PendingTransactions and come before the server's pending items.
            await RestoreLocalInventoryTransactionsAsync(activitySession);
        }
    }

}
