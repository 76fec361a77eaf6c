using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions;
using Fensatix.DataAccess.Transactions.Inventory;
using Fensatix.DataAccess.Transactions.Monetary;
using Microsoft.Data.Sqlite;
using System.Data;
using Xunit;

namespace Fensatix.Tests;

public class DataAccessTests
{
    private static decimal Stock(Fensatix.Core.Inventory item)
    {
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        return InventorySqlRepository.AllById[item.ID].QuantityOnHand;
    }

    [Fact]
    public void AlteringAPurchaseUndoesItsOriginalLinesAndAppliesTheNewOnes()
    {
        TestDatabase.Start();
        var gauze = Ui.Stock("Gauze roll", 10, 4, 6);
        var saline = Ui.Stock("Saline 500ml", 10, 7, 10);
        var session = ActivitySession.CurrentSession;
        var original = Ui.NewPurchase((gauze, 5));
        Ui.Assert(session.AddTransactionAsync(original).GetAwaiter().GetResult());

        var altered = original.DeepCopy();
        altered.CartItems.Clear();
        altered.CartItems.Add(new CartItem(gauze, 2));
        altered.CartItems.Add(new CartItem(saline, 3));
        Ui.Assert(session.AlterTransactionAsync(original, altered).GetAwaiter().GetResult());

        var stored = PurchaseSqlRepository.RetrieveAsync(original.ID).GetAwaiter().GetResult();
        Assert.Equal(new[] { (gauze.ID, 2m), (saline.ID, 3m) }, stored.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.ID));
        Assert.Equal(12, Stock(gauze));
        Assert.Equal(13, Stock(saline));
        SupplierSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        Assert.Equal(2 * 4 + 3 * 7, SupplierSqlRepository.Default.CurrentBalance);
    }

    [Fact]
    public void AGroupOrShelfHoldingStockCannotBeDeleted()
    {
        TestDatabase.Start();
        Ui.Stock("Gauze roll", 10, 4, 6);
        var empty = new ItemGroup("Empty group", ActivitySession.CurrentSession.HostUser.ID);
        Ui.Assert(new ItemGroupSqlRepository().SaveAsync(empty).GetAwaiter().GetResult());

        Assert.False(new ItemGroupSqlRepository().DeleteAsync(ItemGroupSqlRepository.Default.ID).GetAwaiter().GetResult().Status);
        Assert.False(new ShelfLocationSqlRepository().DeleteAsync(1).GetAwaiter().GetResult().Status);
        Ui.Assert(new ItemGroupSqlRepository().DeleteAsync(empty.ID).GetAwaiter().GetResult());
    }

    [Fact]
    public void PaymentsAreRetrievedWithTheirCustomerOrWithoutAPurchase()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        var returns = new ReturnsIn(ClientSqlRepository.Default, session.HostUser.ID, session.Location);
        returns.CartItems.Add(new CartItem(Ui.Stock("Amoxil 500mg", 0, 12, 20), 1));
        Ui.Assert(session.AddTransactionAsync(returns).GetAwaiter().GetResult());
        Ui.Assert(PaymentRouter.PayAsync(returns, 20, ClientSqlRepository.Default, CashAccountSqlRepository.Default).GetAwaiter().GetResult());
        Ui.Assert(PaymentRouter.PayAsync((Purchase)null, 10, SupplierSqlRepository.Default, CashAccountSqlRepository.Default).GetAwaiter().GetResult());

        var refund = CustomerPaymentSqlRepository.RetrieveAsync(session.TransactionHistory.OfType<CustomerPayment>().Single().ID).GetAwaiter().GetResult();
        var payment = SupplierPaymentSqlRepository.RetrieveAsync(session.TransactionHistory.OfType<SupplierPayment>().Single().ID).GetAwaiter().GetResult();

        Assert.Equal(ClientSqlRepository.Default.ID, refund.Customer.ID);
        Assert.Null(payment.Purchase);
    }

    /// <summary>
    /// A transfer between two hand accounts, or two bank accounts, moves no money out of either kind.
    /// </summary>
    [Fact]
    public void TransfersWithinHandOrBankAccountsLeaveTheirBalances()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        var cash = CashAccountSqlRepository.Default;
        var bank = CashAccountSqlRepository.All.Single(x => x.Name == "Bank Account");
        var petty = new CashAccount("Petty Cash", session.HostUser.ID);
        var savings = new CashAccount("Savings", session.HostUser.ID) { AccountType = CashAccountType.Bank };
        Ui.Assert(new CashAccountSqlRepository().SaveAsync(petty).GetAwaiter().GetResult());
        Ui.Assert(new CashAccountSqlRepository().SaveAsync(savings).GetAwaiter().GetResult());

        foreach (var (from, to, amount) in new[] { (cash, petty, 10m), (bank, savings, 5m), (cash, bank, 7m) })
            Ui.Assert(session.AddTransactionAsync(new CashTransfer(session.HostUser.ID, from, to, session.Location, amount)).GetAwaiter().GetResult());

        Assert.Equal(-7m, session.CashAtHandBalance());
        Assert.Equal(7m, session.CashAtBankBalance());
    }

    /// <summary>
    /// Deleting takes the row out of the caches, including one another till added and this one
    /// never loaded.
    /// </summary>
    [Fact]
    public void DeletingAnAccountOrExpenseTakesItOutOfTheCaches()
    {
        TestDatabase.Start();
        var petty = new CashAccount("Petty Cash", ActivitySession.CurrentSession.HostUser.ID);
        Ui.Assert(new CashAccountSqlRepository().SaveAsync(petty).GetAwaiter().GetResult());
        TestDatabase.Sql("insert into expenseitems (expname, userass) values ('Fuel', 2)");

        Ui.Assert(new CashAccountSqlRepository().DeleteAsync(petty.ID).GetAwaiter().GetResult());
        Ui.Assert(new ExpenseSqlRepository().DeleteAsync(Convert.ToInt32(TestDatabase.Sql("select max(id) from expenseitems"))).GetAwaiter().GetResult());

        Assert.False(CashAccountSqlRepository.AllById.ContainsKey(petty.ID));
        Assert.DoesNotContain(petty, CashAccountSqlRepository.All);
    }

    /// <summary>
    /// The local copy the next start reads first holds every item, those without an account number
    /// too, and which one is the default.
    /// </summary>
    [Fact]
    public void ExpenseItemsAreCopiedLocallyWithTheirDefault()
    {
        TestDatabase.Start();
        Ui.Assert(new ExpenseSqlRepository().SaveAsync(new Expense("Fuel", ActivitySession.CurrentSession.HostUser.ID)).GetAwaiter().GetResult());

        ExpenseSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();

        using var cache = new SqliteConnection("Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db"));
        cache.Open();
        using var command = cache.CreateCommand();
        command.CommandText = "select count(*) from expenseitems";
        Assert.Equal(2L, command.ExecuteScalar());
        command.CommandText = "select id from expenseitems where isdefault = 1";
        Assert.Equal((long)ExpenseSqlRepository.Default.ID, command.ExecuteScalar());
    }

    [Fact]
    public void AccountHistoryPagesOnlyTheRowsWithinTheDates()
    {
        TestDatabase.Start();
        var cash = CashAccountSqlRepository.Default;
        foreach (var amount in new[] { 10m, 20m, 30m })
            Ui.Assert(PaymentRouter.PayAsync(amount, ExpenseSqlRepository.Default, cash).GetAwaiter().GetResult());
        var payments = ActivitySession.CurrentSession.TransactionHistory.OfType<ExpensePayment>().OrderBy(x => x.TotalAmount).ToList();
        foreach (var (payment, days) in new[] { (payments[0], 5), (payments[1], 2) })
            TestDatabase.Sql("update payment set created = @created where id = @id", ("@created", DateTime.Today.AddDays(-days)), ("@id", payment.ID));

        var history = CashAccountSqlRepository.GetHistory(cash.ID, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1), 1, 2).GetAwaiter().GetResult();

        var row = Assert.Single(history.Rows.Cast<DataRow>());
        Assert.Equal((-20m, -30m), (Convert.ToDecimal(row["Amount"]), Convert.ToDecimal(row["Running Balance"])));
    }
}
