using System.Reflection;
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Clinic;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions;
using Fensatix.DataAccess.Transactions.Inventory;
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
        decimal ExpenseBalance() => Convert.ToDecimal(TestDatabase.Sql("select currentbalance from expenseitems where id = @id", ("@id", expense.ID)));
        var original = new Adjustment(expense, session.HostUser.ID, session.Location);
        original.CartItems.Add(new CartItem(gauze, 5));
        Ui.Assert(session.AddTransactionAsync(original).GetAwaiter().GetResult());

        var altered = new Adjustment(expense, session.HostUser.ID, session.Location) { ID = original.ID };
        altered.CartItems.Add(new CartItem(gauze, 2));
        altered.CartItems.Add(new CartItem(saline, 3));
        Ui.Assert(session.AlterTransactionAsync(original, altered).GetAwaiter().GetResult());

        Assert.Equal((12, 13), (Stock(gauze), Stock(saline)));
        Assert.Equal(-(2 * 4 + 3 * 7), ExpenseBalance());
        ExpenseSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        // Loaded as the register loads it, with the cached items on its lines.
        Ui.Assert(session.RemoveTransactionAsync(AdjustmentSqlRepository.RetrieveAsync(original.ID).GetAwaiter().GetResult()!).GetAwaiter().GetResult());
        // The cached items and expense account follow the database without a reload.
        Assert.Equal((10, 10, 0), (InventorySqlRepository.AllById[gauze.ID].QuantityOnHand, InventorySqlRepository.AllById[saline.ID].QuantityOnHand, ExpenseSqlRepository.AllById[expense.ID].CurrentBalance));
        Assert.Equal((10, 10, 0), (Stock(gauze), Stock(saline), ExpenseBalance()));
    }

    [Fact]
    public void RestoringASessionListsAPendingPurchaseOnce()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        var purchase = Ui.NewPurchase((Ui.Stock("Gauze roll", 0, 4, 6), 5));
        Ui.Assert(session.AddTransactionAsync(purchase).GetAwaiter().GetResult());

        session.RestoreInventoryTransactionsAsync().GetAwaiter().GetResult();

        Assert.Equal(new[] { purchase.ID }, session.PendingTransactions.Select(x => ((BusinessTransaction)x).ID));
    }

    [Fact]
    public void AlteringAnSivUndoesItsOriginalIssueAtItsOriginalDestination()
    {
        TestDatabase.Start();
        var gauze = Ui.Stock("Gauze roll", 10, 4, 6);
        var session = ActivitySession.CurrentSession;
        var ward = BusinessLocationSqlRepository.All.Single(x => x.Name == "Ward Store");
        var theatre = new BusinessLocation("Theatre", session.HostUser, session.HostUser.ID, session.Location.ID) { IsStore = true, ContainsInventory = true };
        Ui.Assert(new BusinessLocationSqlRepository().SaveAsync(theatre).GetAwaiter().GetResult());
        var original = new SIV(ward, session.HostUser.ID, session.Location) { OtherCharges = 5 };
        original.CartItems.Add(new CartItem(gauze, 4));
        Ui.Assert(session.AddTransactionAsync(original).GetAwaiter().GetResult());
        // The voucher reaches the server from a thread of its own after the local save.
        Ui.Until(() => original.ID != 0 && SivSqlRepository.RetrieveAsync(original.ID).GetAwaiter().GetResult() is not null);
        var stored = SivSqlRepository.RetrieveAsync(original.ID).GetAwaiter().GetResult()!;
        Assert.Equal((5m, 4m), (stored.OtherCharges, stored.CartItems.Single().Quantity));

        var altered = original.DeepCopy();
        altered.Destination = theatre;
        Ui.Assert(session.AlterTransactionAsync(original, altered).GetAwaiter().GetResult());

        decimal StockAt(IBusinessLocation location) =>
            InventorySqlRepository.All.Single(x => x.ID == gauze.ID && x.Location.ID == location.ID).QuantityOnHand;
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        Assert.Equal((6m, 0m, 4m), (StockAt(session.Location), StockAt(ward), StockAt(theatre)));
    }

    [Fact]
    public void ARequisitionReachesTheServerWithItsOtherChargesAndDiscount()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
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
        Ui.Stock("Gauze roll", 10, 4, 6);
        var empty = new ItemGroup("Empty group", ActivitySession.CurrentSession.HostUser.ID);
        Ui.Assert(new ItemGroupSqlRepository().SaveAsync(empty).GetAwaiter().GetResult());

        Assert.False(new ItemGroupSqlRepository().DeleteAsync(ItemGroupSqlRepository.Default.ID).GetAwaiter().GetResult().Status);
        Assert.False(new ShelfLocationSqlRepository().DeleteAsync(1).GetAwaiter().GetResult().Status);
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
        TestDatabase.Sql("update invgroup set isdefault = case when id = @id then 1 else 0 end", ("@id", group.ID));
        TestDatabase.Sql("update supplier set isdefault = case when id = @id then 1 else 0 end, currentbalance = case when id = @id then 25 else currentbalance end", ("@id", supplier.ID));
        ItemGroupSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        SupplierSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();

        // The next start knows no default until it reads the local copies.
        typeof(ItemGroupSqlRepository).GetField("defaultGroupID", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, 0);
        typeof(SupplierSqlRepository).GetField("defaultSupplierID", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, 0);
        ItemGroupSqlRepository.RefreshAsync().GetAwaiter().GetResult();
        SupplierSqlRepository.RefreshAsync().GetAwaiter().GetResult();

        Assert.Equal(group.ID, ItemGroupSqlRepository.Default.ID);
        Assert.Equal((supplier.ID, 25m), (SupplierSqlRepository.Default.ID, SupplierSqlRepository.Default.CurrentBalance));
    }

    [Fact]
    public void AProductWithoutAGroupIsReloadedAndWithoutStockIsDepleted()
    {
        TestDatabase.Start();
        var product = new Product("Cotton wool", ActivitySession.CurrentSession.HostUser.ID, null) { OrderLevel = 5, EmergencyOrderLevel = 0 };
        Ui.Assert(new ProductSqlRepository().SaveAsync(product).GetAwaiter().GetResult());

        ProductSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        ProductSqlRepository.UpdateLocalFromRemoteAsync().GetAwaiter().GetResult();
        ProductSqlRepository.RefreshAsync().GetAwaiter().GetResult();

        Assert.Null(ProductSqlRepository.AllById[product.ID].Group);
        Assert.Equal(ProductAvailability.Depleted, product.GetAvailabilityAtLocation(ActivitySession.CurrentSession.Location.ID));
    }

    [Fact]
    public void AUserOrClinicianWithoutEmailIsReloaded()
    {
        TestDatabase.Start();
        var locations = new List<int> { ActivitySession.CurrentSession.Location.ID };
        int active = ApplicationUserSqlRepository.ActiveUsers.Count;
        var user = new ApplicationUser("Ada", null);
        Ui.Assert(new ApplicationUserSqlRepository().SaveAsync(user, "Ada#2026", locations).GetAwaiter().GetResult());
        Assert.Equal(active + 1, ApplicationUserSqlRepository.ActiveUsers.Count);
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
        new InventorySqlRepository().InActivateAsync(gauze).GetAwaiter().GetResult();

        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        Assert.True(InventorySqlRepository.AllById[gauze.ID].IsInactive);
        InventorySqlRepository.UpdateLocalFromRemoteAsync(FensatixSettings.ConnectionString).GetAwaiter().GetResult();
        InventorySqlRepository.RefreshAsync().GetAwaiter().GetResult();

        var cached = InventorySqlRepository.AllById[gauze.ID];
        Assert.Equal((6m, true), (cached.WholesalePrice, cached.IsInactive));
    }
}
