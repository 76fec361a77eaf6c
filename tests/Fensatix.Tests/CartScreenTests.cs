using Fensatix.Core;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions.Inventory;
using FensatixUI.Controls;
using Xunit;

namespace Fensatix.Tests;

public class CartScreenTests
{
    private static T Show<T>(T screen) where T : CartControl
    {
        var form = new Form { Size = new Size(1200, 800) };
        form.Controls.Add(screen);
        form.Show();
        Ui.Until(() => screen.Transaction is not null);
        screen.ReloadDataAsync().GetAwaiter().GetResult();
        return screen;
    }

    private static void Pick(CartControl screen, ISaleable item, decimal quantity)
    {
        screen.Quantity = quantity;
        var tile = screen.ItemsFlowLayoutPanel.Controls.Cast<SmallItemView>().Single(x => x.Item.ID == item.ID && x.Item.GetType() == item.GetType());
        Ui.Click(tile, () => true);
    }

    private static decimal StockAt(Fensatix.Core.Inventory item)
    {
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        return InventorySqlRepository.AllById[item.ID].QuantityOnHand;
    }

    [Fact]
    public void SalesInvoiceIsSavedAlteredAndSubmitted()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var consultation = new Service("Consultation", ActivitySession.CurrentSession.HostUser.ID, ActivitySession.CurrentSession.Location, 50, "Visit", "General");
        Ui.Assert(new ServiceSqlRepository().SaveAsync(consultation).GetAwaiter().GetResult());
        var screen = Show(new SaleControl(new CustomerView(), null));

        Pick(screen, amoxil, 2);
        Pick(screen, consultation, 1);
        screen.Panel1.Controls.OfType<CartItemView>().Single(x => x.CartItem.Item is Fensatix.Core.Inventory).QuantityNumericUpDown.Value = 3;
        Ui.Click(screen.SaveButton, () => screen.EditMode);
        Pick(screen, amoxil, 1);
        var saleID = screen.Transaction.ID;
        Ui.Click(screen.SubmitButton, () => !screen.EditMode);

        var sale = SaleSqlRepository.RetrieveAsync(saleID).GetAwaiter().GetResult();
        Assert.Equal(4 * 20 + 50, sale.TotalAmount);
        Assert.Equal(new[] { 4m, 1m }, sale.CartItems.OrderBy(x => x.Item is Service).Select(x => x.Quantity));
        Assert.Equal(6, StockAt(amoxil));
        Assert.Contains(ActivitySession.CurrentSession.TransactionHistory, x => x is Sale && x.ID == saleID);
        Assert.Empty(screen.Transaction.CartItems);
    }

    [Fact]
    public void SalesInvoiceRefusesMoreThanTheStockOnHand()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 5, 12, 20);
        var screen = Show(new SaleControl(new CustomerView(), null));

        Pick(screen, amoxil, 6);

        Assert.Empty(screen.Transaction.CartItems);
        Assert.Equal("Cannot Sell more than you have!", Ui.Messages.Last());
    }
}
