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
