using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Base;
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
    }
}
