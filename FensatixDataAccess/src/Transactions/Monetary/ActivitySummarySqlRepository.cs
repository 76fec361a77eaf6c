/*
 * Rebuilds an activity summary's transaction history from the database for the window between its
 * start and end times. One batched command returns eight result sets: sales, customer returns,
 * purchases, receipts, and then customer, supplier and expense payments, followed by cash
 * transfers. Each set is read in that order and turned into domain objects, with customers,
 * suppliers, accounts, locations and items looked up in the static AllById caches of other
 * repositories. Once the batch reader is closed, the same command and connection are reused to
 * load the line items of each sale, return and purchase.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions.Inventory;

namespace Fensatix.DataAccess.Transactions.Monetary;

/// <summary>
/// Holds no state of its own; its only member is static and works on the ActivitySummary passed in.
/// </summary>
public class ActivitySummarySqlRepository
    {
        /// <summary>
        /// Replaces the contents of activitySummary.TransactionHistory with every transaction whose
        /// created value falls in the summary's range, then fills in the cart lines of sales,
        /// returns and purchases. The customer, supplier, account, location, expense, item and
        /// service ids on each row are looked up in the AllById caches, so those caches must
        /// already hold them.
        /// </summary>
        public static async Task RestoreTransactionsAsync(ActivitySummary activitySummary)
        {
            // Both the batch and the later per-transaction line queries run on this one
            // connection, which is disposed when the method ends.
            await using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            // The range parameters are shared by all eight statements; because each statement uses
            // BETWEEN, rows created exactly at the start or end time are included.
            command.Parameters.AddWithValue("@startTime",activitySummary.StartTime);
            command.Parameters.AddWithValue("@endTime",activitySummary.EndTime);
            // The while loops below must follow the order of these statements, because each
            // NextResultAsync moves on to the next SELECT in this text. The payment table is read
            // three times, split by whether custid, suppid or expenseid is set. A row with more
            // than one of these set matches more than one filter, so it is read into each matching
            // set.
            command.CommandText =
                "select id,  transactiondate, userass, sessionID, custid, duedate,\r\n                       " +
                " invoicestatus, locationid, created, note, othercharges, discount, amountpaid from sales where created between @startTime and @endTime;"+
                "SELECT id, created, userass, sessionID, locationid, transactiondate, note, discount, othercharges, \r\n                        "+
                "amountpaid, salesid, custid, refundstatus FROM returnsin where created between @startTime and @endTime;" +
                "SELECT id, created, userass, sessionID, locationid, " +
                "transactiondate, discount, \r\n                                "+
                "othercharges, amountpaid, extreference, suppid, duedate, invoicestatus FROM purchase where created " +
                "between @startTime and @endTime;" +
                "select id, acctid, explanation, custid, salesid, amount, transactiondate, \r\n                           " +
                " created, userass, sessionID, locationid from receipt where created between @startTime and @endTime;" +
                "select id, acctid, explanation, custid, amount, created, userass, returnid, \r\n                " +
                "            sessionid, transactiondate, locationid from payment where created between @startTime and @endTime and custid is not null;" +
                "select id, acctid, explanation, suppid, amount, created, userass, purchid, \r\n                            sessionid, transactiondate, locationid from payment where created between @startTime and @endTime and suppid is not null;" +
                "select id, acctid, explanation, expenseid, amount, created, userass, sessionid, \r\n                            transactiondate, locationid from payment where created between @startTime and @endTime and expenseid is not null;" +
                "select id, fromaccount, toaccount, explanation, amount, transactiondate, \r\n                            created, userass, sessionid, locationid from interaccounttransfer where created between @startTime and @endTime;";
        await using var reader = await command.ExecuteReaderAsync(); 

        // Clears the list first so that a repeated call rebuilds the history rather than appending
        // to it.
        activitySummary.TransactionHistory.Clear();
        // Sales result set. Every row is inserted at index 0, so the history ends up in reverse of
        // read order. For example, if sales A and B are read and then transfer T, the list becomes
        // [T, B, A]; sales end up last and transfers first.
        while (await reader.ReadAsync()) 
        { 
                // A NULL note becomes null, and NULL amount paid, other charges or discount become
                // 0m. Saved = true marks the object as already stored.
                activitySummary.TransactionHistory.Insert(0, new Fensatix.Core.Sale(ClientSqlRepository.AllById[reader.GetInt32("custid")],
                    reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                {
                    ID = reader.GetInt32("id"), 
                    Created = reader.GetDateTime("created"), 
                    sessionID = reader.GetInt32("sessionID"), 
                    TransactionDate = reader.GetDateTime("transactiondate"), 
                    DueDate = reader.GetDateTime("duedate"), 
                    Note = reader["note"] is System.DBNull ? null : reader.GetString("note"), 
                    AmountPaid = reader["amountpaid"] is System.DBNull ? 0m : reader.GetDecimal("amountpaid"), 
                    OtherCharges = reader[reader.GetOrdinal("otherCharges")] is System.DBNull ? 0m : reader.GetDecimal("otherCharges"),
                    Discount = reader[reader.GetOrdinal("discount")] is System.DBNull ? 0m : reader.GetDecimal("discount"),
                    Status = (InvoiceStatus)reader.GetInt32("invoicestatus"),
                    
                    Saved = true
                });
        } 
            
            // Moves the reader to the returnsin result set.
            await reader.NextResultAsync();
            
            while (await reader.ReadAsync())
            {    
                    // Only salesid and note are checked for NULL; amountpaid, discount,
                    // othercharges and refundstatus are read directly, so those columns must hold
                    // values. A NULL salesid becomes a ReferenceSale of 0.
                    activitySummary.TransactionHistory.Insert(0, new ReturnsIn(ClientSqlRepository.AllById[reader.GetInt32("custid")],
                        reader.GetInt32("userass"),BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
                    {
                        ID = reader.GetInt32("id"),
                        TransactionDate = reader.GetDateTime("transactiondate"), 
                        Created = reader.GetDateTime("created"), 
                        sessionID = reader.GetInt32("sessionID"), 
                        ReferenceSale = reader["salesid"] is System.DBNull ? 0 : reader.GetInt32("salesid"), 
                        Note = reader["note"] is System.DBNull ? null : reader.GetString("note"), 
                        AmountPaid = reader.GetDecimal("amountpaid"), 
                        Discount = reader.GetDecimal("discount"), 
                        OtherCharges = reader.GetDecimal("othercharges"), 
                        Status = (RefundStatus)reader.GetInt32("refundstatus"),
                        
                        Saved = true
                    });
            }
            
            // Moves the reader to the purchase result set.
            await reader.NextResultAsync();
            
            while (await reader.ReadAsync()) { 
                    // Of the columns read here, only extreference is checked for NULL; discount,
                    // charges, amount paid, due date and invoice status must be non-NULL.
                    activitySummary.TransactionHistory.Insert(0, new Purchase(
                        SupplierSqlRepository.AllById[reader.GetInt32("suppid")], 
                        reader.GetInt32("userass"), 
                        BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")])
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
                        ExternalReference = reader["extreference"] is System.DBNull ? null : reader.GetString("extreference"),
                        
                        Saved = true
                    });
            }
            
            // Moves the reader to the receipt result set.
            await reader.NextResultAsync();
            
            while (await reader.ReadAsync()) { 
                int userass = reader.GetInt32("userass");
                IClient client = ClientSqlRepository.AllById[reader.GetInt32("custid")];
                CashAccount acct = CashAccountSqlRepository.AllById[reader.GetInt32("acctid")];
                IBusinessLocation loc = BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")];
                Receipt receipt;
                // A receipt with no salesid is built with a null sale. Otherwise the sale is
                // fetched with a separate awaited SaleSqlRepository.RetrieveAsync call for that
                // row, while this reader is still open.
                if (reader["salesid"] is System.DBNull)
                    receipt = new Receipt(userass, client, acct, loc, null, 0);
                else
                    receipt = new Receipt(userass, client, acct, loc, 
                        await SaleSqlRepository.RetrieveAsync(reader.GetInt32("salesid")),0);
                    // The remaining fields are assigned after construction, so these stored values
                    // replace anything the constructor set.
                    receipt.Explanation = reader["explanation"] is System.DBNull
                        ? null
                        : reader.GetString("explanation");
                    receipt.TotalAmount = reader.GetDecimal("amount");
                    receipt.TransactionDate = reader.GetDateTime("transactiondate");
                    receipt.Created = reader.GetDateTime("created");
                    receipt.sessionID = reader.GetInt32("sessionid");
                    receipt.ID = reader.GetInt32("id");
                    receipt.Saved = true;
                    activitySummary.TransactionHistory.Insert(0, receipt);
            }

            // Moves the reader to the first payment result set, the rows with a customer id.
            await reader.NextResultAsync();

            while (await reader.ReadAsync())
            {
                
                int userass = reader.GetInt32("userass");
                IClient client = ClientSqlRepository.AllById[reader.GetInt32("custid")];
                CashAccount acct = CashAccountSqlRepository.AllById[reader.GetInt32("acctid")];
                IBusinessLocation loc = BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")];
                // returnid is read without a NULL check, so every customer payment row must carry
                // one. The linked return is fetched with its own awaited call for each row.
                var payment = 
                    new CustomerPayment(userass, client, 
                        acct, loc, 
                        await ReturnsInSqlRepository.RetrieveAsync(reader.GetInt32("returnid")), 
                        reader.GetDecimal("amount"), "Original");
                    payment.Explanation = reader["explanation"] is System.DBNull ? null : reader.GetString("explanation");
                    payment.TransactionDate = reader.GetDateTime("transactiondate");
                    payment.Created = reader.GetDateTime("created");
                    payment.sessionID = reader.GetInt32("sessionid");
                    payment.ID = reader.GetInt32("id");
                    payment.Saved = true;
                    activitySummary.TransactionHistory.Insert(0, payment);
            }
            
            // Moves the reader to the payment rows with a supplier id.
            await reader.NextResultAsync();
            
            while (await reader.ReadAsync()) { 
                int userass = reader.GetInt32("userass");
                ISupplier supplier = SupplierSqlRepository.AllById[reader.GetInt32("suppid")];
                CashAccount acct = CashAccountSqlRepository.AllById[reader.GetInt32("acctid")];
                IBusinessLocation loc = BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")];
                SupplierPayment payment;
                // A payment with no purchid gets a null purchase; otherwise the purchase is
                // fetched for that row.
                if (reader["purchid"] is System.DBNull)
                    payment = new SupplierPayment(userass, supplier, acct, loc, null, reader.GetDecimal("amount"), "Original");
                else
                    payment = new SupplierPayment(userass, supplier, acct, loc, await PurchaseSqlRepository.RetrieveAsync(reader.GetInt32("purchid")), reader.GetDecimal("amount"), "Original");
                    payment.Explanation = reader["explanation"] is System.DBNull ? null : reader.GetString("explanation");
                    payment.TransactionDate = reader.GetDateTime("transactiondate");
                    payment.Created = reader.GetDateTime("created");
                    payment.sessionID = reader.GetInt32("sessionid");
                    payment.ID = reader.GetInt32("id");
                    payment.Saved = true;
                    activitySummary.TransactionHistory.Insert(0, payment);
            }
            
            // Moves the reader to the payment rows with an expense id. The expense is looked up in
            // ExpenseSqlRepository's cache rather than queried.
            await reader.NextResultAsync();
            
            while (await reader.ReadAsync()) { 
                var payment = 
                    new ExpensePayment(reader.GetInt32("userass"), CashAccountSqlRepository.AllById[reader.GetInt32("acctid")], ExpenseSqlRepository.AllById[reader.GetInt32("expenseid")], BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")], reader.GetDecimal("amount"), "Original");
                    payment.Explanation = reader["explanation"] is System.DBNull ? null : reader.GetString("explanation");
                    payment.TransactionDate = reader.GetDateTime("transactiondate");
                    payment.Created = reader.GetDateTime("created");
                    payment.sessionID = reader.GetInt32("sessionid");
                    payment.ID = reader.GetInt32("id");
                    payment.Saved = true;
                    activitySummary.TransactionHistory.Insert(0, payment);
            }
            
            // Moves the reader to the interaccounttransfer result set, where the from and to
            // accounts both come from the cash-account cache.
            await reader.NextResultAsync();
            
            while (await reader.ReadAsync()) { 
                // Unlike the other loops, this one does not set Saved on the transfer.
                var transfer = new CashTransfer(reader.GetInt32("userass"), CashAccountSqlRepository.AllById[reader.GetInt32("fromaccount")], CashAccountSqlRepository.AllById[reader.GetInt32("toaccount")], BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")], reader.GetDecimal("amount"), "Original");
                    transfer.Explanation = reader["explanation"] is System.DBNull ? null : reader.GetString("explanation");
                    transfer.TransactionDate = reader.GetDateTime("transactiondate");
                    transfer.Created = reader.GetDateTime("created");
                    transfer.sessionID = reader.GetInt32("sessionid");
                    transfer.ID = reader.GetInt32("id");
                    activitySummary.TransactionHistory.Insert(0, transfer);
            }
            
            // The batch reader must be closed before the command runs again on this connection. A
            // SqlConnection allows only one open reader at a time unless multiple active result
            // sets are enabled.
            await reader.CloseAsync();

            // This adds the @id parameter alongside the two range parameters, which stay on the
            // command but are not referenced by the line queries. Its value is reset before each
            // execution.
            var IDPar = command.Parameters.Add("@id", SqlDbType.Int);
            
            // This issues one query for each sale, return and purchase in the history; other
            // transaction types are skipped. Because the history is in reverse read order,
            // purchases are handled before returns, and returns before sales.
            foreach (var trans in activitySummary.TransactionHistory)
            {
                if (trans is Fensatix.Core.Sale sale)
                {
                    IDPar.Value = sale.ID;
                    // Replacing CommandText while keeping the parameter collection lets the one
                    // command serve each line query in turn.
                    command.CommandText =
                        "select itmid, qty, unitcost, unitprice, discounttype, discountvalue, serviceid \r\n                    from " +
                        "salesline where txid = @id";
                    await using var reader1 = await command.ExecuteReaderAsync();
                    while (await reader1.ReadAsync())
                    {
                        // A sale line with a NULL serviceid is an inventory item looked up by
                        // itmid; otherwise it is a service looked up by serviceid. Unit price and
                        // unit cost come from the stored line, not from the item.
                        sale.CartItems.Add(new CartItem(reader1["serviceid"] is System.DBNull? 
                            InventorySqlRepository.AllById[reader1.GetInt32("itmid")]
                            : ServiceSqlRepository.AllById[reader1.GetInt32("serviceid")],
                            reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"),
                            reader1.GetDecimal("discountvalue"))
                        {UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost")});
                    }

                    // Closing here frees the connection for the next transaction's query; the
                    // await using also disposes the reader when the block ends.
                    await reader1.CloseAsync();
                }
                else if (trans is ReturnsIn returns)
                {
                    // Return lines always refer to inventory items, since this query selects no
                    // service column.
                    IDPar.Value = returns.ID;
                    command.CommandText =
                        "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                " +
                        "from returnsinline where txid = @id";
                    await using var reader1 = await command.ExecuteReaderAsync();
                    while (await reader1.ReadAsync())
                    {
                        // Each line keeps the quantity, discount type and discount value that were
                        // stored with it.
                        returns.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
                            reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"),
                            reader1.GetDecimal("discountvalue"))
                        {UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost")});
                    }

                    // Closing here frees the connection for the next query in the loop.
                    await reader1.CloseAsync();
                }
                else if (trans is Purchase purchase)
                {
                    // Purchase lines are read the same way as return lines, only from
                    // purchaseline.
                    IDPar.Value = purchase.ID;
                    command.CommandText =
                        "select itmid, qty, unitcost, unitprice, discounttype, discountvalue \r\n                    " +
                        "from purchaseline where txid = @id";
                    await using var reader1 = await command.ExecuteReaderAsync();
                    while (await reader1.ReadAsync())
                    {
                        // As with returns, every purchase line is looked up in the inventory cache
                        // by itmid.
                        purchase.CartItems.Add(new CartItem(InventorySqlRepository.AllById[reader1.GetInt32("itmid")],
                            reader1.GetDecimal("qty"), (DiscountType)reader1.GetInt32("discounttype"),
                            reader1.GetDecimal("discountvalue"))
                        {UnitPrice = reader1.GetDecimal("unitprice"), UnitCost = reader1.GetDecimal("unitcost")});
                    }

                    // After the last purchase, return or sale is handled, the method ends and the
                    // connection is disposed.
                    await reader1.CloseAsync();
                }
            }
        }
    }
