using System.Drawing.Printing;
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Transactions;
using Fensatix.DataAccess.Transactions.Monetary;
using FensatixUI.NonUI_Classes;
using Xunit;

namespace Fensatix.Tests;

/// <summary>
/// The slips are drawn into a preview, so nothing is printed. Mono still reads the page size from
/// the default printer queue, so one must be installed (the README's CUPS PDF queue).
/// </summary>
public class PrintTests
{
    /// <summary>
    /// A saved sales invoice of two stock lines.
    /// </summary>
    private static Sale SaleOfTwoLines()
    {
        var session = ActivitySession.CurrentSession;
        var sale = new Sale(ClientSqlRepository.Default, session.HostUser.ID, session.Location);
        sale.CartItems.Add(new CartItem(Ui.Stock("Amoxil 500mg", 10, 12, 20), 2));
        sale.CartItems.Add(new CartItem(Ui.Stock("Panadol Extra", 10, 3, 5), 4));
        Ui.Assert(session.AddTransactionAsync(sale).GetAwaiter().GetResult());
        return sale;
    }

    /// <summary>
    /// The pages the document draws, as images.
    /// </summary>
    private static List<Bitmap> Render(PrintDocument document)
    {
        var preview = new PreviewPrintController();
        document.PrintController = preview;
        document.Print();
        return preview.GetPreviewPageInfo().Select(x => (Bitmap)x.Image).ToList();
    }

    private static byte[] Png(InventoryTransactionPrintHelper slip)
    {
        using var png = new MemoryStream();
        Assert.Single(Render(slip.Document)).Save(png, System.Drawing.Imaging.ImageFormat.Png);
        return png.ToArray();
    }

    private static int InkedPixels(Bitmap page)
    {
        int inked = 0;
        for (int x = 0; x < page.Width; x++)
            for (int y = 0; y < page.Height; y++)
                if (page.GetPixel(x, y).GetBrightness() < 0.5f)
                    inked++;
        return inked;
    }

    [Fact]
    public void SalesInvoicePrintsOnePageWithItsLines()
    {
        TestDatabase.Start();
        var sale = SaleOfTwoLines();

        var pages = Render(new InventoryTransactionPrintHelper(sale).Document);

        var page = Assert.Single(pages);
        Assert.True(InkedPixels(page) > 1000, $"{InkedPixels(page)} dark pixels");
    }

    /// <summary>
    /// The register reprints every inventory kind without saying how to value its lines: a
    /// purchase totals at cost, a sale at price.
    /// </summary>
    [Fact]
    public void ReprintValuesTheLinesAsTheTotalIsMade()
    {
        TestDatabase.Start();
        var session = ActivitySession.CurrentSession;
        var purchase = Ui.NewPurchase((Ui.Stock("Panadol", 0, 2.5m, 4), 10));
        Ui.Assert(session.AddTransactionAsync(purchase).GetAwaiter().GetResult());
        var sale = SaleOfTwoLines();

        Assert.Equal(Png(new InventoryTransactionPrintHelper(purchase, true)), Png(new InventoryTransactionPrintHelper(purchase)));
        Assert.NotEqual(Png(new InventoryTransactionPrintHelper(purchase, false)), Png(new InventoryTransactionPrintHelper(purchase)));
        Assert.Equal(Png(new InventoryTransactionPrintHelper(sale, false)), Png(new InventoryTransactionPrintHelper(sale)));
    }

    [Fact]
    public void ReceiptPrintsOnePage()
    {
        TestDatabase.Start();
        var sale = SaleOfTwoLines();
        Ui.Assert(PaymentRouter.PayAsync(sale, sale.TotalAmount, CashAccountSqlRepository.Default).GetAwaiter().GetResult());
        var receipt = ActivitySession.CurrentSession.TransactionHistory.OfType<Receipt>().Single();

        var pages = Render(new MonetaryTransactionPrintHelper(receipt).Document);

        var page = Assert.Single(pages);
        Assert.True(InkedPixels(page) > 1000, $"{InkedPixels(page)} dark pixels");
    }
}
