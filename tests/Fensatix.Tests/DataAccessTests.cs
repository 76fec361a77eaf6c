/*
 * Runs the data layer against a fresh test database in each test: transactions go through the
 * current ActivitySession's add, alter and remove calls, and results are read back by repository
 * retrieval, by reloading the repositories' static caches (All, AllById, Default) from the server
 * or the local copy, or by raw SQL. Async calls are waited on in place, and Ui helpers make stock,
 * purchases and checked results. Where a save reaches the server later on another thread, the test
 * polls with Ui.Until before reading it.
 */
using System.Reflection;
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Clinic;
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
    /// <summary>
    /// Reloads the inventory cache from the server before reading, so the quantity is the
    /// database's and not the one on the in-memory item.
    /// </summary>
    private static decimal Stock(Fensatix.Core.Inventory item)
    {
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        return InventorySqlRepository.AllById[item.ID].QuantityOnHand;
    }

    [Fact]
    public void AlteringAPurchaseUndoesItsOriginalLinesAndAppliesTheNewOnes()
    {
        TestDatabase.Start();
        // Read against the expectations below, 10 is the opening quantity on hand and 4 the unit
        // cost.
        var gauze = Ui.Stock("Gauze roll", 10, 4, 6);
        var saline = Ui.Stock("Saline 500ml", 10, 7, 10);
        var session = ActivitySession.CurrentSession;
        // The original purchase of 5 gauze raises its stock to 15.
        var original = Ui.NewPurchase((gauze, 5));
        Ui.Assert(session.AddTransactionAsync(original).GetAwaiter().GetResult());

        // The altered version is a copy whose lines are replaced with 2 gauze and 3 saline.
        var altered = original.DeepCopy();
        altered.CartItems.Clear();
        altered.CartItems.Add(new CartItem(gauze, 2));
        altered.CartItems.Add(new CartItem(saline, 3));
        Ui.Assert(session.AlterTransactionAsync(original, altered).GetAwaiter().GetResult());

        var stored = PurchaseSqlRepository.RetrieveAsync(original.ID).GetAwaiter().GetResult();
        // Lines are sorted by item ID so the comparison does not depend on the order they were
        // stored in.
        Assert.Equal(new[] { (gauze.ID, 2m), (saline.ID, 3m) }, stored.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.ID));
        // Undoing the original 5 and applying the new lines gives 10 + 2 = 12 gauze and 10 + 3 =
        // 13 saline.
        Assert.Equal(12, Stock(gauze));
        Assert.Equal(13, Stock(saline));
        SupplierSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        // The supplier is owed only for the new lines, 2 × 4 + 3 × 7 = 29; the refresh is needed
        // to see the balance the database now holds.
        Assert.Equal(2 * 4 + 3 * 7, SupplierSqlRepository.Default.CurrentBalance);
    }

    /// <summary>
    /// A write-off's save adds each line's quantity to the balance at its location and takes its
    /// total off the expense account; an alteration and a deletion undo exactly that.
    /// </summary>
    [Fact]
    public void AlteringOrDeletingAWriteOffUndoesWhatItsSaveDid()
    {
        TestDatabase.Start();
        var gauze = Ui.Stock("Gauze roll", 10, 4, 6);
        var saline = Ui.Stock("Saline 500ml", 10, 7, 10);
        var session = ActivitySession.CurrentSession;
        var expense = ExpenseSqlRepository.Default;
        // Reads the expense balance straight from its table, past the repository's cache.
        decimal ExpenseBalance() => Convert.ToDecimal(TestDatabase.Sql("select currentbalance from expenseitems where id = @id", ("@id", expense.ID)));
        var original = new Adjustment(expense, session.HostUser.ID, session.Location);
        original.CartItems.Add(new CartItem(gauze, 5));
        Ui.Assert(session.AddTransactionAsync(original).GetAwaiter().GetResult());

        // Built afresh rather than copied, sharing only the original's ID.
        var altered = new Adjustment(expense, session.HostUser.ID, session.Location) { ID = original.ID };
        altered.CartItems.Add(new CartItem(gauze, 2));
        altered.CartItems.Add(new CartItem(saline, 3));
        Ui.Assert(session.AlterTransactionAsync(original, altered).GetAwaiter().GetResult());

        // The save of 5 is undone and the new lines applied, so gauze is 12, saline 13 and the
        // expense account is down 8 + 21 = 29.
        Assert.Equal((12, 13), (Stock(gauze), Stock(saline)));
        Assert.Equal(-(2 * 4 + 3 * 7), ExpenseBalance());
        // Loads the account's −29 into the cache, so the check after the removal shows the cache
        // itself moved back.
        ExpenseSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        // Loaded as the register loads it, with the cached items on its lines.
        Ui.Assert(session.RemoveTransactionAsync(AdjustmentSqlRepository.RetrieveAsync(original.ID).GetAwaiter().GetResult()!).GetAwaiter().GetResult());
        // The cached items and expense account follow the database without a reload.
        Assert.Equal((10, 10, 0), (InventorySqlRepository.AllById[gauze.ID].QuantityOnHand, InventorySqlRepository.AllById[saline.ID].QuantityOnHand, ExpenseSqlRepository.AllById[expense.ID].CurrentBalance));
        // The database agrees with the caches: both items back at 10 and the expense at 0.
        Assert.Equal((10, 10, 0), (Stock(gauze), Stock(saline), ExpenseBalance()));
    }

    [Fact]
    public void RestoringASessionListsAPendingPurchaseOnce()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        // The stock starts at 0 on hand; only the purchase's listing is checked.
        var purchase = Ui.NewPurchase((Ui.Stock("Gauze roll", 0, 4, 6), 5));
        Ui.Assert(session.AddTransactionAsync(purchase).GetAwaiter().GetResult());

        // After the add, restoring the session's transactions must leave this purchase listed a
        // single time among the pending ones.
        session.RestoreInventoryTransactionsAsync().GetAwaiter().GetResult();

        Assert.Equal(new[] { purchase.ID }, session.PendingTransactions.Select(x => ((BusinessTransaction)x).ID));
    }

    [Fact]
    public void AlteringAnSivUndoesItsOriginalIssueAtItsOriginalDestination()
    {
        TestDatabase.Start();
        var gauze = Ui.Stock("Gauze roll", 10, 4, 6);
        var session = ActivitySession.CurrentSession;
        // The test database already holds a location named Ward Store.
        var ward = BusinessLocationSqlRepository.All.Single(x => x.Name == "Ward Store");
        // The new location is marked as a store holding inventory, so stock can be issued to it.
        var theatre = new BusinessLocation("Theatre", session.HostUser, session.HostUser.ID, session.Location.ID) { IsStore = true, ContainsInventory = true };
        Ui.Assert(new BusinessLocationSqlRepository().SaveAsync(theatre).GetAwaiter().GetResult());
        // The voucher issues 4 gauze from the session's location to the ward with 5 in other
        // charges.
        var original = new SIV(ward, session.HostUser.ID, session.Location) { OtherCharges = 5 };
        original.CartItems.Add(new CartItem(gauze, 4));
        Ui.Assert(session.AddTransactionAsync(original).GetAwaiter().GetResult());
        // The voucher reaches the server from a thread of its own after the local save.
        Ui.Until(() => original.ID != 0 && SivSqlRepository.RetrieveAsync(original.ID).GetAwaiter().GetResult() is not null);
        var stored = SivSqlRepository.RetrieveAsync(original.ID).GetAwaiter().GetResult()!;
        // Both the charges and the line quantity must reach the server copy.
        Assert.Equal((5m, 4m), (stored.OtherCharges, stored.CartItems.Single().Quantity));

        var altered = original.DeepCopy();
        altered.Destination = theatre;
        Ui.Assert(session.AlterTransactionAsync(original, altered).GetAwaiter().GetResult());

        // Picks the gauze record held at the given location from the inventory cache.
        decimal StockAt(IBusinessLocation location) =>
            InventorySqlRepository.All.Single(x => x.ID == gauze.ID && x.Location.ID == location.ID).QuantityOnHand;
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        // The session location keeps 10 − 4 = 6; the ward's 4 are taken back to 0 and the theatre
        // receives 4.
        Assert.Equal((6m, 0m, 4m), (StockAt(session.Location), StockAt(ward), StockAt(theatre)));
    }

    [Fact]
    public void ARequisitionReachesTheServerWithItsOtherChargesAndDiscount()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        // Other charges of 5 and a discount of 2 are the values checked once the server holds the
        // requisition.
        var requisition = new Requisition("Ward Store", session.HostUser.ID, session.Location) { OtherCharges = 5, Discount = 2 };
        requisition.CartItems.Add(new CartItem(Ui.Stock("Gauze roll", 10, 4, 6), 4));
        Ui.Assert(session.AddTransactionAsync(requisition).GetAwaiter().GetResult());
        // The requisition reaches the server from a thread of its own after the local save.
        Ui.Until(() => requisition.ID != 0 && RequisitionSqlRepository.RetrieveAsync(requisition.ID).GetAwaiter().GetResult() is not null);

        var stored = RequisitionSqlRepository.RetrieveAsync(requisition.ID).GetAwaiter().GetResult()!;
        Assert.Equal((5m, 2m), (stored.OtherCharges, stored.Discount));
    }

    [Fact]
    public void AGroupOrShelfHoldingStockCannotBeDeleted()
    {
        TestDatabase.Start();
        // The assertions below rely on this stock placing an item in the default group and on
        // shelf 1.
        Ui.Stock("Gauze roll", 10, 4, 6);
        var empty = new ItemGroup("Empty group", ActivitySession.CurrentSession.HostUser.ID);
        Ui.Assert(new ItemGroupSqlRepository().SaveAsync(empty).GetAwaiter().GetResult());

        // A refused delete comes back as a result whose Status is false.
        Assert.False(new ItemGroupSqlRepository().DeleteAsync(ItemGroupSqlRepository.Default.ID).GetAwaiter().GetResult().Status);
        Assert.False(new ShelfLocationSqlRepository().DeleteAsync(1).GetAwaiter().GetResult().Status);
        // A group with no stock deletes and leaves both the list and the ID map of the cache.
        Ui.Assert(new ItemGroupSqlRepository().DeleteAsync(empty.ID).GetAwaiter().GetResult());
        Assert.DoesNotContain(empty, ItemGroupSqlRepository.All);
        Assert.False(ItemGroupSqlRepository.AllById.ContainsKey(empty.ID));
    }

    [Fact]
    public void ALocationSupplierOrDrugProductIsFoundByItsIDUntilDeleted()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        var locations = new BusinessLocationSqlRepository();
        // The session's location in the test database is named Main Store.
        Assert.Equal("Main Store", locations.RetrieveAsync(session.Location.ID).GetAwaiter().GetResult().Name);
        var annex = new BusinessLocation("Annex", session.HostUser, session.HostUser.ID, session.Location.ID);
        Ui.Assert(locations.SaveAsync(annex).GetAwaiter().GetResult());
        Ui.Assert(locations.DeleteAsync(annex.ID).GetAwaiter().GetResult());
        Assert.False(BusinessLocationSqlRepository.AllById.ContainsKey(annex.ID));

        var supplier = new Supplier("Acme Medical", session.HostUser.ID);
        Ui.Assert(new SupplierSqlRepository().SaveAsync(supplier).GetAwaiter().GetResult());
        Ui.Assert(new SupplierSqlRepository().DeleteAsync(supplier.ID).GetAwaiter().GetResult());
        Assert.False(SupplierSqlRepository.AllById.ContainsKey(supplier.ID));

        var drug = new DrugProduct("Panadol 500mg", session.HostUser.ID, "General");
        Ui.Assert(new DrugProductSqlRepository().SaveAsync(drug).GetAwaiter().GetResult());
        Ui.Assert(new DrugProductSqlRepository().DeleteAsync(drug.ID).GetAwaiter().GetResult());
        // A drug product must leave both the drug and the general product caches.
        Assert.False(DrugProductSqlRepository.AllById.ContainsKey(drug.ID) || ProductSqlRepository.AllById.ContainsKey(drug.ID));
    }

    [Fact]
    public void TheDefaultGroupAndSupplierComeBackFromTheLocalCopy()
    {
        TestDatabase.Start();
        int user = ActivitySession.CurrentSession.HostUser.ID;
        var group = new ItemGroup("Dressings", user);
        Ui.Assert(new ItemGroupSqlRepository().SaveAsync(group).GetAwaiter().GetResult());
        var supplier = new Supplier("Acme Medical", user);
        Ui.Assert(new SupplierSqlRepository().SaveAsync(supplier).GetAwaiter().GetResult());
        // The default flag is moved straight in the server tables, past the repositories, and the
        // supplier is given a balance of 25.
        TestDatabase.Sql("update invgroup set isdefault = case when id = @id then 1 else 0 end", ("@id", group.ID));
        TestDatabase.Sql("update supplier set isdefault = case when id = @id then 1 else 0 end, currentbalance = case when id = @id then 25 else currentbalance end", ("@id", supplier.ID));
        // Reloads both caches from the server before the local copies are read back below.
        ItemGroupSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        SupplierSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();

        // The next start knows no default until it reads the local copies.
        typeof(ItemGroupSqlRepository).GetField("defaultGroupID", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, 0);
        typeof(SupplierSqlRepository).GetField("defaultSupplierID", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, 0);
        ItemGroupSqlRepository.RefreshAsync().GetAwaiter().GetResult();
        SupplierSqlRepository.RefreshAsync().GetAwaiter().GetResult();

        Assert.Equal(group.ID, ItemGroupSqlRepository.Default.ID);
        // The supplier's balance of 25 set on the server also comes back from the local copy.
        Assert.Equal((supplier.ID, 25m), (SupplierSqlRepository.Default.ID, SupplierSqlRepository.Default.CurrentBalance));
    }

    [Fact]
    public void AProductWithoutAGroupIsReloadedAndWithoutStockIsDepleted()
    {
        TestDatabase.Start();
        // The product has no group, and an order level of 5 with an emergency level of 0.
        var product = new Product("Cotton wool", ActivitySession.CurrentSession.HostUser.ID, null) { OrderLevel = 5, EmergencyOrderLevel = 0 };
        Ui.Assert(new ProductSqlRepository().SaveAsync(product).GetAwaiter().GetResult());

        // The product goes through a reload from the server, an update of the local copy and a
        // reload, and its missing group must survive all three.
        ProductSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        ProductSqlRepository.UpdateLocalFromRemoteAsync().GetAwaiter().GetResult();
        ProductSqlRepository.RefreshAsync().GetAwaiter().GetResult();

        Assert.Null(ProductSqlRepository.AllById[product.ID].Group);
        // With no stock at the session's location the product counts as depleted.
        Assert.Equal(ProductAvailability.Depleted, product.GetAvailabilityAtLocation(ActivitySession.CurrentSession.Location.ID));
    }

    [Fact]
    public void AUserOrClinicianWithoutEmailIsReloaded()
    {
        TestDatabase.Start();
        var locations = new List<int> { ActivitySession.CurrentSession.Location.ID };
        // The active-user count before saving, to show the new user joins the active list at once.
        int active = ApplicationUserSqlRepository.ActiveUsers.Count;
        var user = new ApplicationUser("Ada", null);
        Ui.Assert(new ApplicationUserSqlRepository().SaveAsync(user, "Ada#2026", locations).GetAwaiter().GetResult());
        Assert.Equal(active + 1, ApplicationUserSqlRepository.ActiveUsers.Count);
        // An empty email is given here, and the reload below expects it back as null, the same as
        // the user's missing one.
        var clinician = new Clinician("Bola", "");
        Ui.Assert(new ClinicianSqlRepository().SaveAsync(clinician, "Bola#2026", locations).GetAwaiter().GetResult());

        ApplicationUserSqlRepository.RefreshAsync().GetAwaiter().GetResult();
        ApplicationUserSqlRepository.RefreshLocalAsync().GetAwaiter().GetResult();
        ClinicianSqlRepository.RefreshAsync().GetAwaiter().GetResult();

        Assert.Null(ApplicationUserSqlRepository.AllById[user.ID].Email);
        Assert.Null(ClinicianSqlRepository.AllById[clinician.ID].Email);
    }

    [Fact]
    public void AServiceIsReloadedFromTheLocalCopy()
    {
        TestDatabase.Start();
        var service = new Service("Dressing change", ActivitySession.CurrentSession.HostUser.ID, ActivitySession.CurrentSession.Location, 50, "Visit", "Clinic");
        Ui.Assert(new ServiceSqlRepository().SaveAsync(service).GetAwaiter().GetResult());
        ServiceSqlRepository.RefreshAsync().GetAwaiter().GetResult();

        // Emptying both caches leaves the local reload as the only way the service can come back.
        ServiceSqlRepository.All.Clear();
        ServiceSqlRepository.AllById.Clear();
        ServiceSqlRepository.RefreshLocalAsync().GetAwaiter().GetResult();

        Assert.Equal("Dressing change", ServiceSqlRepository.AllById[service.ID].Name);
        // The services cache outlives this test's database, so the service goes again.
        Ui.Assert(new ServiceSqlRepository().DeleteAsync(service.ID).GetAwaiter().GetResult());
    }

    [Fact]
    public void AStockItemKeepsItsWholesalePriceAndInactiveFlagInTheCaches()
    {
        TestDatabase.Start();
        var gauze = Ui.Stock("Gauze roll", 10, 4, 6);
        // Inactivates the gauze record; both the wholesale price of 6 and this flag are checked
        // after going through the server and the local copy.
        new InventorySqlRepository().InActivateAsync(gauze).GetAwaiter().GetResult();

        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        Assert.True(InventorySqlRepository.AllById[gauze.ID].IsInactive);
        InventorySqlRepository.UpdateLocalFromRemoteAsync(FensatixSettings.ConnectionString).GetAwaiter().GetResult();
        InventorySqlRepository.RefreshAsync().GetAwaiter().GetResult();

        var cached = InventorySqlRepository.AllById[gauze.ID];
        Assert.Equal((6m, true), (cached.WholesalePrice, cached.IsInactive));
    }

    [Fact]
    public void PaymentsAreRetrievedWithTheirCustomerOrWithoutAPurchase()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        var returns = new ReturnsIn(ClientSqlRepository.Default, session.HostUser.ID, session.Location);
        returns.CartItems.Add(new CartItem(Ui.Stock("Amoxil 500mg", 0, 12, 20), 1));
        Ui.Assert(session.AddTransactionAsync(returns).GetAwaiter().GetResult());
        // Pays the customer 20 against the returns, which is recorded as a customer payment.
        Ui.Assert(PaymentRouter.PayAsync(returns, 20, ClientSqlRepository.Default, CashAccountSqlRepository.Default).GetAwaiter().GetResult());
        // The cast picks the overload for a supplier payment with no purchase behind it.
        Ui.Assert(PaymentRouter.PayAsync((Purchase)null, 10, SupplierSqlRepository.Default, CashAccountSqlRepository.Default).GetAwaiter().GetResult());

        // Each payment is found by its ID in the session's history and loaded again from the
        // database.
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

        // Cash to petty cash and bank to savings stay within one kind; only the 7 from cash to the
        // bank moves between hand and bank.
        foreach (var (from, to, amount) in new[] { (cash, petty, 10m), (bank, savings, 5m), (cash, bank, 7m) })
            Ui.Assert(session.AddTransactionAsync(new CashTransfer(session.HostUser.ID, from, to, session.Location, amount)).GetAwaiter().GetResult());

        // Counting from zero, hand accounts are down 7 and bank accounts up 7.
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
        // Inserted by SQL, so the expense cache never loaded this row.
        TestDatabase.Sql("insert into expenseitems (expname, userass) values ('Fuel', 2)");

        Ui.Assert(new CashAccountSqlRepository().DeleteAsync(petty.ID).GetAwaiter().GetResult());
        // The highest ID is the row just inserted.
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
        // One new expense item is saved beside the one the test database starts with.
        Ui.Assert(new ExpenseSqlRepository().SaveAsync(new Expense("Fuel", ActivitySession.CurrentSession.HostUser.ID)).GetAwaiter().GetResult());

        ExpenseSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();

        // Opens the local SQLite copy directly under the application data folder.
        using var cache = new SqliteConnection("Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db"));
        cache.Open();
        using var command = cache.CreateCommand();
        command.CommandText = "select count(*) from expenseitems";
        // SQLite returns integers as 64-bit values, hence the long literals.
        Assert.Equal(2L, command.ExecuteScalar());
        command.CommandText = "select id from expenseitems where isdefault = 1";
        Assert.Equal((long)ExpenseSqlRepository.Default.ID, command.ExecuteScalar());
    }

    [Fact]
    public void AccountHistoryPagesOnlyTheRowsWithinTheDates()
    {
        TestDatabase.Start();
        var cash = CashAccountSqlRepository.Default;
        // Three expense payments of 10, 20 and 30 from the default cash account.
        foreach (var amount in new[] { 10m, 20m, 30m })
            Ui.Assert(PaymentRouter.PayAsync(amount, ExpenseSqlRepository.Default, cash).GetAwaiter().GetResult());
        var payments = ActivitySession.CurrentSession.TransactionHistory.OfType<ExpensePayment>().OrderBy(x => x.TotalAmount).ToList();
        // The 10 is dated five days back and the 20 two days back; the 30 keeps today's date.
        foreach (var (payment, days) in new[] { (payments[0], 5), (payments[1], 2) })
            TestDatabase.Sql("update payment set created = @created where id = @id", ("@created", DateTime.Today.AddDays(-days)), ("@id", payment.ID));

        // The window runs from three days ago to yesterday; the trailing arguments page the rows.
        var history = CashAccountSqlRepository.GetHistory(cash.ID, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1), 1, 2).GetAwaiter().GetResult();

        var row = Assert.Single(history.Rows.Cast<DataRow>());
        // Only the 20 falls in the window, and its running balance of −30 still counts the earlier
        // 10 outside it.
        Assert.Equal((-20m, -30m), (Convert.ToDecimal(row["Amount"]), Convert.ToDecimal(row["Running Balance"])));
    }
}
