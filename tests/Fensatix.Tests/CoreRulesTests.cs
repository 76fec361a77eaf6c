/*
 * Exercises the core domain rules without a database: how a cart line's total follows its discount
 * type, how a transaction's total follows its lines, charges and discount, how each transaction
 * kind's deep copy keeps its own charges, how payments raise an invoice's amount paid and status,
 * how a stock-take reports its totals, and how stock and service quantities change. Tests that
 * build transactions first set a current ActivitySession, whose ID a sale takes as its session ID.
 */
using Fensatix.Core;
using Fensatix.Core.StockTaking;
using Xunit;

namespace Fensatix.Tests;

public class CoreRulesTests
{
    /// <summary>
    /// Builds one stock record of a fixed product at the given unit price, unit cost and quantity
    /// on hand.
    /// </summary>
    private static Inventory Stock(decimal price, decimal cost, decimal onHand) =>
        new(new Product("Amoxicillin 500mg", 1, "Antibiotics"), 1, null, "A1")
        {
            UnitPrice = price, UnitCost = cost, QuantityOnHand = onHand
        };

    /// <summary>
    /// Three units at a price of 20 make 60: an amount discount of 5 comes off the line once,
    /// giving 55, and a 10 percent discount takes 6, giving 54.
    /// </summary>
    [Theory]
    [InlineData(DiscountType.None, 0, 60)]
    [InlineData(DiscountType.Amount, 5, 55)]
    [InlineData(DiscountType.Percentage, 10, 54)]
    public void LineTotalFollowsTheDiscountType(DiscountType type, decimal discount, decimal expected)
    {
        var line = new CartItem(Stock(20, 12, 10), 3, type, discount);

        Assert.Equal(expected, line.LineTotal);
    }

    [Fact]
    public void TotalAmountFollowsTheCartAndChargesOfATransaction()
    {
        ActivitySession.SetCurrentSession(new ActivitySession(null, null) { ID = 7 });
        var sale = new Sale(new Client("Ama", 1), 1, null);
        var line = new CartItem(Stock(20, 12, 10), 2);

        sale.CartItems.Add(line);
        sale.CartItems.Add(new CartItem(Stock(60, 40, 10)));
        // Changing the quantity after the line is in the cart still reaches the total, 3 × 20 =
        // 60, and the second line, given no quantity, counts one unit of 60.
        line.Quantity = 3;
        sale.OtherCharges = 5;
        sale.Discount = 10;

        Assert.Equal(7, sale.sessionID);
        Assert.Equal(60 + 60 + 5 - 10, sale.TotalAmount);
    }

    [Fact]
    public void ADeepCopyTotalsItsOwnCharges()
    {
        ActivitySession.SetCurrentSession(new ActivitySession(null, null) { ID = 7 });
        var supplier = new Supplier("Emzor", 1);
        var client = new Client("Ama", 1);
        InventoryTransaction[] originals = [new Sale(client, 1, null), new ReturnsOut(supplier, 1, null),
            new Purchase(supplier, 1, null), new PurchaseOrder(supplier, 1, null), new ReturnsIn(client, 1, null),
            new Requisition("Ward", 1, null), new SRV("Emzor", 1, null), new SIV(null, 1, null),
            new InventoryTransfer(null, null, 1, null)];

        foreach (var original in originals)
        {
            original.CartItems.Add(new CartItem(Stock(20, 20, 10), 3));
            // DeepCopy is looked up on the runtime type, so each kind's own copy is the one
            // called.
            var copy = (InventoryTransaction)original.GetType().GetMethod("DeepCopy")!.Invoke(original, null);
            copy.Discount = 10;

            // Both start at 3 × 20 = 60; the discount of 10 lowers only the copy, to 50.
            Assert.Equal((original.TypeName, 60m, 50m), (copy.TypeName, original.TotalAmount, copy.TotalAmount));
        }
    }

    [Fact]
    public void PaymentsCreditTheChangeOfTheirAmountToTheInvoice()
    {
        ActivitySession.SetCurrentSession(new ActivitySession(null, null) { ID = 7 });
        var sale = new Sale(new Client("Ama", 1), 1, null);
        sale.CartItems.Add(new CartItem(Stock(20, 12, 10), 3));
        var purchase = new Purchase(new Supplier("Emzor", 1), 1, null);
        purchase.CartItems.Add(new CartItem(Stock(20, 12, 10), 5));
        // The purchase totals at cost: 5 × 12 = 60, less 5, makes 55.
        purchase.Discount = 5;

        var receipt = new Receipt(1, sale.Customer, null, null, sale, 30);
        var payment = new SupplierPayment(1, purchase.Supplier, null, null, purchase, 20);
        receipt.TotalAmount = 60;
        payment.TotalAmount = 55;

        // The invoices are credited with the payments' final amounts, 60 and 55, not the first and
        // final amounts added together.
        Assert.Equal((60m, InvoiceStatus.Paid), (sale.AmountPaid, sale.Status));
        Assert.Equal((55m, 0m, InvoiceStatus.Paid), (purchase.AmountPaid, purchase.Balance, purchase.Status));
    }

    [Fact]
    public void AStockTakeAnnouncesItsTotalsForANewListOfLines()
    {
        ActivitySession.SetCurrentSession(new ActivitySession(null, null) { ID = 7 });
        var document = new StockTakeDocument { Items = new() };
        var line = new StockItem(Stock(20, 12, 10), 2, null);
        var heard = new List<string>();
        document.PropertyChanged += (_, e) => heard.Add(e.PropertyName);

        document.Items.Add(line);
        line.Quantity = 3;

        // Adding the line and then changing its quantity each announce the cost total before the
        // sale total.
        Assert.Equal(["TotalValueAtCost", "TotalValueAtSale", "TotalValueAtCost", "TotalValueAtSale"], heard);
    }

    [Fact]
    public void StockRisesAndFallsButAServiceKeepsItsQuantity()
    {
        var stock = Stock(20, 12, 10);
        var service = new Service("Consultation", 1, null, 50, "Visit", "Clinic");

        stock.RaiseQuantityOnHand(5);
        stock.CutQuantityOnHand(12);
        service.CutQuantityOnHand(3);

        // Cutting 12 from 15 leaves 3, while cutting a service leaves its quantity of 1.
        Assert.Equal(3, stock.QuantityOnHand);
        Assert.Equal(1, service.QuantityOnHand);
    }
}
