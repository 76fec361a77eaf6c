/*
 * Tests for the transactions register page, one transaction type at a time. A test saves
 * transactions through the session or PaymentRouter, then moves some created times back with
 * direct SQL. It opens the page for a type and page size and picks a From–To range on its date
 * pickers; each pick reloads the list. It then checks the listed ids and the count and total
 * labels. Or it deletes a row through the menu with Yes answered and reads back backup tables, the
 * bin, stock and balances.
 */
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions;
using Fensatix.DataAccess.Transactions.Inventory;
using Fensatix.DataAccess.Transactions.Monetary;
using FensatixUI.Pages;
using Xunit;

namespace Fensatix.Tests;

/// <summary>
/// The transactions register: a type's list over the range its date pickers give, and Delete.
/// </summary>
public class RegisterTests
{
    /// <summary>
    /// Read once, so every backdate and range in a test is measured from the same day.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;

    /// <summary>
    /// The page opened as the main window opens it, on today.
    /// </summary>
    private static TransactionsPage Show(Type type, int pageSize = 50)
    {
        // TransactionType chooses which kind the page lists, and PageSize sets how many rows one
        // page holds. The form is shown before loading so the controls exist.
        var page = new TransactionsPage { TransactionType = type, PageSize = pageSize };
        var form = new Form { Size = new Size(1200, 800) };
        form.Controls.Add(page);
        form.Show();
        page.ReloadDataAsync().GetAwaiter().GetResult();
        return page;
    }

    /// <summary>
    /// Picks the range as a user does, From then To; each pick reloads the list.
    /// </summary>
    private static void PickRange(TransactionsPage page, DateTime from, DateTime to)
    {
        // The pickers sit in ToolStrip2 under these item names. From is set before To, and after
        // each pick the loop waits until the page is no longer busy, so the second pick does not
        // land while the first reload runs.
        foreach (var (host, value) in new[] { ("FromDateHost", from), ("ToDateHost", to) })
        {
            ((DateTimePicker)((ToolStripControlHost)page.ToolStrip2.Items[host]).Control).Value = value;
            Ui.Until(() => !page.IsBusy);
        }
    }

    /// <summary>
    /// Ids in the grid's row order, which the paging test relies on.
    /// </summary>
    private static List<int> Listed(TransactionsPage page) =>
        page.ItemsDgv.Rows.Cast<DataGridViewRow>().Select(x => ((BusinessTransaction)x.DataBoundItem).ID).ToList();

    /// <summary>
    /// An unpaid sale of that quantity to the default client, saved through the session.
    /// </summary>
    private static Sale SaveSale(Fensatix.Core.Inventory item, decimal quantity)
    {
        var session = ActivitySession.CurrentSession;
        var sale = new Sale(ClientSqlRepository.Default, session.HostUser.ID, session.Location);
        sale.CartItems.Add(new CartItem(item, quantity));
        Ui.Assert(session.AddTransactionAsync(sale).GetAwaiter().GetResult());
        return sale;
    }

    /// <summary>
    /// Moves a stored transaction's created time, which the register's range is read against.
    /// </summary>
    private static void Backdate(string table, int id, int days) =>
        TestDatabase.Sql($"update {table} set created = @created where id = @id", ("@created", Today.AddDays(-days).AddHours(10)), ("@id", id));

    /// <summary>
    /// Selects the row of that id and deletes it through the menu, confirming.
    /// </summary>
    private static void Delete(TransactionsPage page, int id)
    {
        // Clears any earlier selection so the chosen row is the only one selected when Delete
        // runs.
        page.ItemsDgv.ClearSelection();
        page.ItemsDgv.Rows.Cast<DataGridViewRow>().Single(x => ((BusinessTransaction)x.DataBoundItem).ID == id).Selected = true;
        int before = Ui.Messages.Count;
        // Waits for two new messages, the confirmation and the result, and for the page to stop
        // being busy.
        Ui.Answering(DialogResult.Yes, () => Ui.Click(page.DeleteMenuItem, () => Ui.Messages.Count > before + 1 && !page.IsBusy));
        // Exactly one row was selected, so the result reports one success and no failure.
        Assert.Equal("1 Succeeded, 0 Failed!", Ui.Messages.Last());
    }

    private static decimal StockAt(Fensatix.Core.Inventory item)
    {
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        return InventorySqlRepository.AllById[item.ID].QuantityOnHand;
    }

    [Fact]
    public void SalesRegisterListsOnlyTheRangesSales()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 100, 12, 20);
        var inside = SaveSale(amoxil, 2);
        var before = SaveSale(amoxil, 3);
        var after = SaveSale(amoxil, 4);
        // inside moves 2 days back and before 5 days back; after stays today.
        Backdate("sales", inside.ID, 2);
        Backdate("sales", before.ID, 5);
        var page = Show(typeof(Sale));

        // A range from 3 to 1 days back holds only inside: before is older than the range, and
        // after is today.
        PickRange(page, Today.AddDays(-3), Today.AddDays(-1));

        Assert.Equal(new[] { inside.ID }, Listed(page));
        Assert.Equal("1", page.CountLabel.Text);
        // The total is inside's 2 units at price 20, which is 40, in the N2 format the label uses.
        Assert.Equal(40m.ToString("N2"), page.TotalLabel.Text);
    }

    [Fact]
    public void SalesRegisterPagesThroughTheRange()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 100, 12, 20);
        var older = SaveSale(amoxil, 1);
        // older moves to yesterday while newer stays today, so both fall inside the range picked
        // below.
        Backdate("sales", older.ID, 1);
        var newer = SaveSale(amoxil, 2);
        var page = Show(typeof(Sale), pageSize: 1);
        PickRange(page, Today.AddDays(-1), Today);
        // With one row per page, the newer sale is listed first.
        Assert.Equal(new[] { newer.ID }, Listed(page));

        // GotoNext is found by name anywhere under the page, and clicking it loads the next page
        // of the same range.
        Ui.Click(page.Controls.Find("GotoNext", true).Single(), () => !page.IsBusy);

        Assert.Equal(new[] { older.ID }, Listed(page));
        // The count label covers the whole range, 2 sales, not just the one row shown.
        Assert.Equal("2", page.CountLabel.Text);
    }

    [Fact]
    public void ReceiptsRegisterListsOnlyTheRangesReceipts()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 100, 12, 20);
        var receipts = new[] { 1, 2, 3 }.Select(quantity =>
        {
            // Sales of 1, 2 and 3 units at price 20 are each paid in full in cash, giving receipts
            // of 20, 40 and 60.
            Ui.Assert(PaymentRouter.PayAsync(SaveSale(amoxil, quantity), 20 * quantity, CashAccountSqlRepository.Default).GetAwaiter().GetResult());
            return ActivitySession.CurrentSession.TransactionHistory.OfType<Receipt>().First().ID;
        }).ToList();
        Backdate("receipt", receipts[0], 2);
        Backdate("receipt", receipts[1], 5);
        var page = Show(typeof(Receipt));

        PickRange(page, Today.AddDays(-3), Today.AddDays(-1));

        Assert.Equal(new[] { receipts[0] }, Listed(page));
        // Only the 20 receipt, moved 2 days back, is in the range; the 60 stays today and the 40
        // is 5 days back.
        Assert.Equal(20m.ToString("N2"), page.TotalLabel.Text);
    }

    [Fact]
    public void PurchasesRegisterListsOnlyTheRangesPurchases()
    {
        TestDatabase.Start();
        // Stocked at zero, so the purchases supply all the stock.
        var amoxil = Ui.Stock("Amoxil 500mg", 0, 12, 20);
        var purchases = new[] { 1, 2, 3 }.Select(quantity =>
        {
            var session = ActivitySession.CurrentSession;
            var purchase = Ui.NewPurchase((amoxil, quantity));
            Ui.Assert(session.AddTransactionAsync(purchase).GetAwaiter().GetResult());
            return purchase.ID;
        }).ToList();
        Backdate("purchase", purchases[0], 2);
        Backdate("purchase", purchases[1], 5);
        var page = Show(typeof(Purchase));

        PickRange(page, Today.AddDays(-3), Today.AddDays(-1));

        Assert.Equal(new[] { purchases[0] }, Listed(page));
        // Purchases of 1, 2 and 3 units at cost 12 total 12, 24 and 36. Only the first, moved 2
        // days back, lies in the range, hence 12.
        Assert.Equal(12m.ToString("N2"), page.TotalLabel.Text);
    }

    [Fact]
    public void DeleteMovesASaleFromTheListIntoTheBin()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var sale = SaveSale(amoxil, 3);
        var page = Show(typeof(Sale));

        Delete(page, sale.ID);

        Assert.Empty(Listed(page));
        var deleted = Assert.Single(DeletedSaleSqlRepository.GetAllAsync().GetAwaiter().GetResult());
        Assert.Equal(sale.ID, deleted.ID);
        Assert.Equal(3, Assert.Single(deleted.CartItems).Quantity);
        // Stock started at 10, the sale took 3, and the delete gave them back.
        Assert.Equal(10, StockAt(amoxil));
    }

    /// <summary>
    /// The stock goes back from the destination to the source, in the database and in the cached
    /// items of the two locations.
    /// </summary>
    [Fact]
    public void DeleteMovesATransfersStockBack()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var session = ActivitySession.CurrentSession;
        var main = session.Location;
        var ward = BusinessLocationSqlRepository.All.Single(x => x.Name == "Ward Store");
        // Four Amoxil move from the main location to the ward, with the transfer recorded at main.
        var transfer = new InventoryTransfer(main, ward, session.HostUser.ID, main);
        transfer.CartItems.Add(new CartItem(amoxil, 4));
        Ui.Assert(session.AddTransactionAsync(transfer).GetAwaiter().GetResult());
        // Read back as the transfer screen does after a submit: Amoxil at both locations.
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        // Single throws unless the cache holds exactly one Amoxil row for that location, which
        // needs the ward row loaded by the refresh above.
        decimal Cached(IBusinessLocation location) => InventorySqlRepository.All.Single(x => x.ID == amoxil.ID && x.Location.ID == location.ID).QuantityOnHand;

        Delete(Show(typeof(InventoryTransfer)), transfer.ID);

        // The cache is checked as the delete left it, before any refresh: 10 back at main and 0 at
        // the ward.
        Assert.Equal((10, 0), (Cached(main), Cached(ward)));
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        // The same figures after reloading from the database show the database was changed too.
        Assert.Equal((10, 0), (Cached(main), Cached(ward)));
    }

    [Fact]
    public void DeleteMovesAReceiptFromTheListIntoTheBackup()
    {
        TestDatabase.Start();
        var sale = SaveSale(Ui.Stock("Amoxil 500mg", 10, 12, 20), 3);
        // 60 pays the 3 × 20 sale in full.
        Ui.Assert(PaymentRouter.PayAsync(sale, 60, CashAccountSqlRepository.Default).GetAwaiter().GetResult());
        var receipt = ActivitySession.CurrentSession.TransactionHistory.OfType<Receipt>().Single();
        var page = Show(typeof(Receipt));

        Delete(page, receipt.ID);

        Assert.Empty(Listed(page));
        Assert.Equal(60m, Convert.ToDecimal(TestDatabase.Sql("select amount from backupschema.receipt where id = @id", ("@id", receipt.ID))));
        // With its receipt gone, the sale's paid amount goes back to 0.
        Assert.Equal(0m, SaleSqlRepository.RetrieveAsync(sale.ID).GetAwaiter().GetResult().AmountPaid);
    }

    /// <summary>
    /// Expense, supplier and customer payments share the payment table and its backup, which the
    /// expense delete fills with select * and the others column by column. Each delete, a transfer's
    /// too, gives back what its save moved, and a payment already deleted moves nothing again.
    /// </summary>
    [Fact]
    public void DeleteMovesPaymentsAndTransfersIntoTheBackupAndUndoesTheirBalances()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        var cash = CashAccountSqlRepository.Default;
        var bank = CashAccountSqlRepository.All.Single(x => x.Name == "Bank Account");
        var amoxil = Ui.Stock("Amoxil 500mg", 0, 12, 20);
        // Two units at cost 12, so the supplier payment of 24 below settles the purchase.
        var purchase = Ui.NewPurchase((amoxil, 2));
        Ui.Assert(session.AddTransactionAsync(purchase).GetAwaiter().GetResult());
        Ui.Assert(PaymentRouter.PayAsync(purchase, 24, SupplierSqlRepository.Default, cash).GetAwaiter().GetResult());
        Ui.Assert(PaymentRouter.PayAsync(30, ExpenseSqlRepository.Default, cash).GetAwaiter().GetResult());
        // A return of one unit from the default client, refunded 20 from cash below.
        var returns = new ReturnsIn(ClientSqlRepository.Default, session.HostUser.ID, session.Location);
        returns.CartItems.Add(new CartItem(amoxil, 1));
        Ui.Assert(session.AddTransactionAsync(returns).GetAwaiter().GetResult());
        Ui.Assert(PaymentRouter.PayAsync(returns, 20, ClientSqlRepository.Default, cash).GetAwaiter().GetResult());
        // Moves 15 from cash to the bank account.
        Ui.Assert(session.AddTransactionAsync(new CashTransfer(session.HostUser.ID, cash, bank, session.Location, 15)).GetAwaiter().GetResult());
        var supplierPayment = session.TransactionHistory.OfType<SupplierPayment>().Single();

        Delete(Show(typeof(ExpensePayment)), session.TransactionHistory.OfType<ExpensePayment>().Single().ID);
        Delete(Show(typeof(SupplierPayment)), supplierPayment.ID);
        Delete(Show(typeof(CustomerPayment)), session.TransactionHistory.OfType<CustomerPayment>().Single().ID);
        Delete(Show(typeof(CashTransfer)), session.TransactionHistory.OfType<CashTransfer>().Single().ID);

        Assert.False(new SupplierPaymentSqlRepository().DeleteAsync(supplierPayment).GetAwaiter().GetResult().Status);
        Assert.Equal(0, Convert.ToInt32(TestDatabase.Sql("select count(*) from payment")));
        // 74 is the supplier 24, the expense 30 and the customer 20; the transfer's 15 is not in
        // this sum.
        Assert.Equal(74m, Convert.ToDecimal(TestDatabase.Sql("select sum(amount) from backupschema.payment")));
        Assert.Equal((0m, 0m, 0m), (cash.CurrentBalance, bank.CurrentBalance, ExpenseSqlRepository.Default.CurrentBalance));
        // abs keeps a positive and a negative account balance from cancelling each other in the
        // sum.
        Assert.Equal(0m, Convert.ToDecimal(TestDatabase.Sql("select sum(abs(currentbalance)) from cashacct")));
        Assert.Equal(0m, Convert.ToDecimal(TestDatabase.Sql("select currentbalance from expenseitems")));
        var unpaid = PurchaseSqlRepository.RetrieveAsync(purchase.ID).GetAwaiter().GetResult();
        // Once its payment is deleted, the purchase has nothing paid and is unpaid again.
        Assert.Equal((0m, InvoiceStatus.Unpaid), (unpaid.AmountPaid, unpaid.Status));
        // The return goes back to awaiting approval once its refund is deleted.
        Assert.Equal(RefundStatus.AwaitingApproval, ReturnsInSqlRepository.RetrieveAsync(returns.ID).GetAwaiter().GetResult().Status);
    }

    /// <summary>
    /// A payment made by another user at another till keeps that user in the list.
    /// </summary>
    [Fact]
    public void ExpensesRegisterShowsWhoMadeEachPayment()
    {
        TestDatabase.Start();
        Ui.Assert(PaymentRouter.PayAsync(30, ExpenseSqlRepository.Default, CashAccountSqlRepository.Default).GetAwaiter().GetResult());
        // Sets the user of every payment row to 3 directly, which no screen does.
        TestDatabase.Sql("update payment set userass = 3");

        var page = Show(typeof(ExpensePayment));

        // The grid's UserColumn shows the stored 3 and not the signed-in user.
        Assert.Equal(3, Assert.Single(page.ItemsDgv.Rows.Cast<DataGridViewRow>()).Cells["UserColumn"].Value);
    }
}
