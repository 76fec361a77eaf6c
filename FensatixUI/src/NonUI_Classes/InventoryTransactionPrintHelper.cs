using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace FensatixUI.NonUI_Classes;

/// <summary>
/// Prints an inventory transaction (a sales invoice, a store receipt voucher, or any transaction
/// reprinted from the register): header, party, cart lines, totals, footer and barcode.
/// </summary>
public class InventoryTransactionPrintHelper
{
    public InventoryTransaction Transaction { get; set; }

    /// <summary>
    /// Initializes a new instance of the InventoryTransactionPrintHelper class for the specified
    /// inventory transaction.
    /// </summary>
    /// <param name="transaction">The inventory transaction to be printed. Must not be null.</param>
    /// <param name="atCost">True prints each line at its unit cost and cost total, as a store receipt
    /// voucher is valued; false prints its price and line total. Left out, the lines are valued as
    /// the transaction's own total is made: at price for sales, returns inwards and issue
    /// vouchers, at cost for the rest.</param>
    public InventoryTransactionPrintHelper(InventoryTransaction transaction, bool? atCost = null)
    {
        Transaction = transaction;
        this.atCost = atCost ?? transaction is not (Sale or ReturnsIn or SIV);
        PrintDocument1 = new PrintDocument();
        PrintDocument1.BeginPrint += new PrintEventHandler(this.PrintDocument1_BeginPrint);
        PrintDocument1.PrintPage += new PrintPageEventHandler(this.PrintDocument1_PrintPage);
        // Only a sale's customer has an address and phone to print; other parties print their
        // name alone.
        if (Transaction is Sale sale && sale.Customer is not null)
        {
            partyAddress = sale.Customer.Address;
            partyPhone = sale.Customer.Phone;
        }
    }

    public PrintDialog PrintDialog1;
    private readonly PrintDocument PrintDocument1;
    /// <summary>
    /// The document Print sends, for rendering it elsewhere (a preview, or the tests).
    /// </summary>
    internal PrintDocument Document => PrintDocument1;
    private readonly bool atCost;
    /// <summary>
    /// Page 1 is the only page that gets the header block. BeginPrint sets this back to 1.
    /// </summary>
    private int mPageNumber = 1;
    /// <summary>
    /// The index of the first cart line not yet printed; each page resumes from it.
    /// </summary>
    private int nextLine;
    private readonly string partyAddress = "";
    private readonly string partyPhone = "";

    private void PrintDocument1_PrintPage(object sender, PrintPageEventArgs e)
    {
        #region Fonts and Strings
        Font textFont = new("arial", 8);
        Font whereFont = new("Microsoft YaHei", 12, FontStyle.Bold);
        Font normalTextFont = new("Microsoft Sans Serif", 9, FontStyle.Bold);
        Font typeFont = new("Microsoft Sans Serif", 12, FontStyle.Bold);
        Font totalFont = new("Microsoft Sans Serif", 10, FontStyle.Bold);
        #endregion
        Margins pageMargins;
        int paperWidth = PrintDocument1.DefaultPageSettings.PaperSize.Width;
        // Below 400 hundredths of an inch is a receipt roll: fixed small margins, no page number,
        // narrower number columns.
        if (paperWidth < 400)
        {
            pageMargins = new Margins() { Left = 10, Top = 30, Bottom = 30, Right = 10 };
        }
        else
        {
            pageMargins = PrintDocument1.DefaultPageSettings.Margins;
            MonetaryTransactionPrintHelper.DrawText(e.Graphics, PrintDocument1, mPageNumber.ToString(), textFont, 0, 0);
        }
        int bottom = PrintDocument1.DefaultPageSettings.PaperSize.Height - pageMargins.Bottom;
        int rowHeight = TextRenderer.MeasureText("0", textFont).Height;

        // Columns are given by their right edges; numbers are right-aligned on them and the item
        // name takes what is left of the line.
        int totalRight = paperWidth - pageMargins.Right;
        int priceRight = totalRight - (paperWidth < 400 ? 65 : 90);
        int quantityRight = priceRight - (paperWidth < 400 ? 55 : 80);
        int itemLeft = pageMargins.Left;
        int itemWidth = quantityRight - (paperWidth < 400 ? 35 : 60) - itemLeft;

        int currentY = pageMargins.Top;
        if (mPageNumber == 1)
        {
            // Centred on the full paper width, like MonetaryTransactionPrintHelper.
            string[] centred = { FensatixSettings.Default.CompanyName, Transaction.Location?.Name, FensatixSettings.Default.CompanyAddress, FensatixSettings.Default.CompanyPhone, Transaction.TypeInfo?.FullyQualifiedName ?? Transaction.TypeName, Transaction.TransactionStatus };
            Font[] centredFonts = { textFont, whereFont, normalTextFont, normalTextFont, typeFont, normalTextFont };
            for (int i = 0; i < centred.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(centred[i]))
                {
                    continue;
                }
                MonetaryTransactionPrintHelper.DrawText(e.Graphics, PrintDocument1, centred[i], centredFonts[i], (paperWidth - TextRenderer.MeasureText(centred[i], centredFonts[i]).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(centred[i], centredFonts[i]).Height;
            }
            currentY += 10;
            string userName = ApplicationUserSqlRepository.AllById.TryGetValue(Transaction.AssociatedUser, out var user) ? user.Name : "";
            string[] lefttext = { $"No: {Transaction.ID}", $"Date: {Transaction.TransactionDate:G}", userName };
            string[] righttext = { Transaction.Party?.Name, partyAddress, partyPhone, Transaction.Note };
            // The party block stacks under the transaction block at the same x. Empty values are
            // skipped without leaving a gap.
            foreach (string[] block in new[] { lefttext, righttext })
            {
                foreach (string text in block.Where(x => !string.IsNullOrWhiteSpace(x)))
                {
                    MonetaryTransactionPrintHelper.DrawText(e.Graphics, PrintDocument1, text, textFont, itemLeft, currentY);
                    currentY = currentY + TextRenderer.MeasureText(text, textFont).Height;
                }
                currentY += 10;
            }
        }

        // Incremented after the header so later pages of the same run skip it.
        mPageNumber++;
        if (nextLine < Transaction.CartItems.Count)
        {
            MonetaryTransactionPrintHelper.DrawText(e.Graphics, PrintDocument1, "Item", normalTextFont, itemLeft, currentY);
            DrawRightAligned(e.Graphics, "Qty", normalTextFont, quantityRight, currentY);
            DrawRightAligned(e.Graphics, atCost ? "Cost" : "Price", normalTextFont, priceRight, currentY);
            DrawRightAligned(e.Graphics, "Total", normalTextFont, totalRight, currentY);
            currentY = currentY + TextRenderer.MeasureText("Item", normalTextFont).Height;
            e.Graphics?.DrawLine(Pens.Black, itemLeft, currentY, totalRight, currentY);
            currentY += 2;
        }
        while (nextLine < Transaction.CartItems.Count)
        {
            ICartItem line = Transaction.CartItems[nextLine];
            // Long names are cut to the item column rather than running under the numbers.
            string name = line.Item.Name ?? "";
            while (name.Length > 1 && TextRenderer.MeasureText(name, textFont).Width > itemWidth)
            {
                name = name.Substring(0, name.Length - 1);
            }
            MonetaryTransactionPrintHelper.DrawText(e.Graphics, PrintDocument1, name, textFont, itemLeft, currentY);
            DrawRightAligned(e.Graphics, line.Quantity.ToString("0.##"), textFont, quantityRight, currentY);
            DrawRightAligned(e.Graphics, (atCost ? line.UnitCost : line.UnitPrice).ToString("N2"), textFont, priceRight, currentY);
            DrawRightAligned(e.Graphics, (atCost ? line.TotalCost : line.LineTotal).ToString("N2"), textFont, totalRight, currentY);
            currentY += rowHeight;
            nextLine++;
            if (nextLine < Transaction.CartItems.Count && currentY + rowHeight > bottom)
            {
                e.HasMorePages = true;
                return;
            }
        }
        e.Graphics?.DrawLine(Pens.Black, itemLeft, currentY, totalRight, currentY);
        currentY += 4;

        var totals = new List<(string Label, decimal Amount, Font Font)>();
        if (Transaction.OtherCharges != 0)
        {
            totals.Add(("Other Charges", Transaction.OtherCharges, textFont));
        }
        if (Transaction.Discount != 0)
        {
            totals.Add(("Discount", Transaction.Discount, textFont));
        }
        totals.Add(("Total", Transaction.TotalAmount, totalFont));
        if (Transaction is Sale sale)
        {
            totals.Add(("Amount Paid", sale.AmountPaid, textFont));
            totals.Add(("Balance", sale.Balance, textFont));
        }
        // The totals, footer and barcode stay together: when they do not fit under the last line
        // they go to a page of their own.
        int closingHeight = totals.Count * TextRenderer.MeasureText("0", totalFont).Height + rowHeight + 50;
        if (currentY + closingHeight > bottom && currentY > pageMargins.Top + rowHeight * 2)
        {
            e.HasMorePages = true;
            return;
        }
        // On a roll the labels end at the quantity column, leaving two columns for large amounts.
        int labelRight = paperWidth < 400 ? quantityRight : priceRight;
        foreach (var (label, amount, font) in totals)
        {
            DrawRightAligned(e.Graphics, label, font, labelRight, currentY);
            DrawRightAligned(e.Graphics, amount.ToString("N2"), font, totalRight, currentY);
            currentY = currentY + TextRenderer.MeasureText(label, font).Height;
        }
        currentY += 10;
        if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.ReceiptFooter))
        {
            MonetaryTransactionPrintHelper.DrawText(e.Graphics, PrintDocument1, FensatixSettings.Default.ReceiptFooter, textFont, (paperWidth - TextRenderer.MeasureText(FensatixSettings.Default.ReceiptFooter, textFont).Width) / 2, currentY);
            currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.ReceiptFooter, textFont).Height;
        }
        currentY += 5;
        MonetaryTransactionPrintHelper.DrawBarcode(e.Graphics, Transaction, paperWidth, currentY);
    }

    private void DrawRightAligned(Graphics? graphics, string text, Font font, int right, int y)
    {
        MonetaryTransactionPrintHelper.DrawText(graphics, PrintDocument1, text, font, right - TextRenderer.MeasureText(text, font).Width, y);
    }

    private void PrintDocument1_BeginPrint(object? sender, PrintEventArgs e)
    {
        mPageNumber = 1;
        nextLine = 0;
    }

    /// <summary>
    /// A positive count prints that many copies straight to the default printer, with no dialog.
    /// Zero or a negative count opens the dialog instead, and cancelling it prints nothing.
    /// </summary>
    public void Print(short copies = 0)
    {
        if (copies > 0)
        {
            PrintDocument1.PrinterSettings.Copies = copies;
            PrintDocument1.Print();
        }
        else
        {
            PrintDialog1 = new PrintDialog();
            PrintDialog1.AllowSomePages = true;
            PrintDialog1.Document = PrintDocument1;
            PrintDialog1.UseEXDialog = true;
            if (PrintDialog1.ShowDialog() == DialogResult.OK)
            {
                PrintDocument1.Print();
            }
        }
    }
}
