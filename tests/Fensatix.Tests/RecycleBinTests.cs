/*
 * Tests for the recycle-bin page, driven through its row context menu with confirmations answered
 * Yes. Each test starts a fresh database and saves a transaction. It then removes the transaction
 * through the session so it lands in the bin, shows the bin page and picks Restore or Delete on
 * that row. Restore is checked against the sale's lines, stock and customer balance. Delete is
 * checked against the live and backup tables and the deathregister, and must be refused for a user
 * without the Super role.
 */
using Fensatix.Core;
using Fensatix.Core.MyBin;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions;
using Fensatix.DataAccess.Transactions.Inventory;
using FensatixUI.Pages;
using Xunit;

namespace Fensatix.Tests;

/// <summary>
/// The recycle bin: a transaction deleted in the register is restored from it, or deleted for good.
/// </summary>
public class RecycleBinTests
{
    /// <summary>
    /// The page is placed in a 1200×800 form that is shown before loading, so its grid and menu
    /// exist as in the running program. The call then blocks until the first load ends.
    /// </summary>
    private static RecycleBinPage ShowBin()
    {
        var page = new RecycleBinPage();
        var form = new Form { Size = new Size(1200, 800) };
        form.Controls.Add(page);
        form.Show();
        page.ReloadDataAsync().GetAwaiter().GetResult();
        return page;
    }

    /// <summary>
    /// Right-clicks the bin's row of that id and clicks the menu entry, confirming when asked, until
    /// the click has finished (its row gone or a message shown).
    /// </summary>
    private static void Choose(RecycleBinPage page, int id, string entry)
    {
        var row = page.dgvBin.Rows.Cast<DataGridViewRow>().Single(x => ((IDeletedBusinessTransaction)x.DataBoundItem).ID == id);
        // Raises a right-button mouse-up on the row's first cell through the grid's non-public
        // OnCellMouseUp, since no real mouse exists in the test.
        page.dgvBin.GetType().GetMethod("OnCellMouseUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(page.dgvBin, [new DataGridViewCellMouseEventArgs(0, row.Index, 0, 0, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0))]);
        var item = page.ContextMenuStrip1.Items.Cast<ToolStripItem>().Single(x => x.Text == entry);
        int messages = Ui.Messages.Count;
        // The confirmation box is itself recorded in Ui.Messages, so Delete waits for one message
        // beyond it. Restore stops when its row leaves the list or when any new message appears.
        Ui.Answering(DialogResult.Yes, () => Ui.Click(item, () => page.Items.All(x => x.ID != id) || Ui.Messages.Count > messages + (entry == "Delete" ? 1 : 0)));
        page.ContextMenuStrip1.Close();
    }

    /// <summary>
    /// Saves a purchase of 5 Amoxil and 8 Panadol, both stocked at zero, then removes it through
    /// the session so it is in the bin.
    /// </summary>
    private static Purchase DeletedPurchase()
    {
        var session = ActivitySession.CurrentSession;
        var purchase = Ui.NewPurchase((Ui.Stock("Amoxil 500mg", 0, 12, 20), 5), (Ui.Stock("Panadol Extra", 0, 3, 5), 8));
        Ui.Assert(session.AddTransactionAsync(purchase).GetAwaiter().GetResult());
        Ui.Assert(session.RemoveTransactionAsync(purchase).GetAwaiter().GetResult());
        return purchase;
    }

    /// <summary>
    /// The table and column go into the SQL text because parameters cannot name them; only the id
    /// is a parameter.
    /// </summary>
    private static long Rows(string table, string idColumn, int id) =>
        Convert.ToInt64(TestDatabase.Sql($"select count(*) from {table} where {idColumn} = @id", ("@id", id)));

    private static decimal StockAt(Fensatix.Core.Inventory item)
    {
        // The cache is reloaded from the database first, so the quantity read reflects what the
        // action wrote.
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        return InventorySqlRepository.AllById[item.ID].QuantityOnHand;
    }

    [Fact]
    public void RestoreBringsBackADeletedSaleWithItsLinesAndStock()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var panadol = Ui.Stock("Panadol Extra", 10, 3, 5);
        var session = ActivitySession.CurrentSession;
        var sale = new Sale(ClientSqlRepository.Default, session.HostUser.ID, session.Location);
        sale.CartItems.Add(new CartItem(amoxil, 3));
        sale.CartItems.Add(new CartItem(panadol, 4));
        Ui.Assert(session.AddTransactionAsync(sale).GetAwaiter().GetResult());
        Ui.Assert(session.RemoveTransactionAsync(sale).GetAwaiter().GetResult());
        var page = ShowBin();

        Choose(page, sale.ID, "Restore");

        var restored = SaleSqlRepository.RetrieveAsync(sale.ID).GetAwaiter().GetResult();
        Assert.Equal(new[] { (amoxil.ID, 3m), (panadol.ID, 4m) }, restored.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.Item1));
        // Both started at 10; the restored sale takes 3 and 4 again, leaving 7 and 6.
        Assert.Equal((7m, 6m), (StockAt(amoxil), StockAt(panadol)));
        // The restored, unpaid sale is on the default client's account: 3 × 20 + 4 × 5 = 80.
        Assert.Equal(80m, Convert.ToDecimal(TestDatabase.Sql("select currentbalance from customer where person_id = @id", ("@id", sale.Customer.ID))));
        Assert.Empty(DeletedSaleSqlRepository.GetAllAsync().GetAwaiter().GetResult());
    }

    [Fact]
    public void DeleteForGoodLeavesADeletedPurchaseOnlyInTheDeathRegister()
    {
        TestDatabase.Start();
        var purchase = DeletedPurchase();
        var page = ShowBin();

        Choose(page, purchase.ID, "Delete");

        foreach (var (table, column) in new[] { ("purchase", "id"), ("purchaseline", "txid"), ("backupschema.purchase", "id"), ("backupschema.purchaseline", "txid") })
            Assert.Equal(0, Rows(table, column, purchase.ID));
        Assert.Equal(1, Rows("deathregister", "id", purchase.ID));
        // No id filter is needed, since the fresh database holds only this one Purchase in
        // deathregister.
        Assert.Equal(purchase.TotalAmount, Convert.ToDecimal(TestDatabase.Sql("select totalamount from deathregister where transactiontype = 'Purchase'")));
        Assert.Empty(page.Items);
    }

    [Fact]
    public void DeleteForGoodIsRefusedWithoutTheSuperRole()
    {
        var initializer = TestDatabase.Start();
        var purchase = DeletedPurchase();
        var clerk = new ApplicationUser("Clerk", "clerk@fensatix.local");
        // The clerk is saved with the default location and no role is passed, so the sign-in below
        // lacks Super.
        Ui.Assert(new ApplicationUserSqlRepository().SaveAsync(clerk, "Clerk#2026", [BusinessLocationSqlRepository.Default.ID]).GetAwaiter().GetResult());
        ActivitySession.SetCurrentSession(null);
        Assert.True(initializer.SignInAsync("clerk@fensatix.local", "Clerk#2026").GetAwaiter().GetResult());
        var page = ShowBin();

        Choose(page, purchase.ID, "Delete");

        Assert.Equal("Authorization Failed", Ui.Messages.Last());
        // The purchase stays in the backup table and out of deathregister.
        Assert.Equal(1, Rows("backupschema.purchase", "id", purchase.ID));
        Assert.Equal(0, Rows("deathregister", "id", purchase.ID));
        Assert.Single(page.Items);
    }
}
