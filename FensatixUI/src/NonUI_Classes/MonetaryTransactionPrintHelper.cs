/*
 * Prints a one-page slip for a monetary transaction through a single PrintDocument, either
 * straight to the printer, through a print dialog, or in a preview window. The constructor wires
 * the BeginPrint and PrintPage handlers and caches the party's address and phone according to the
 * transaction's concrete type. BeginPrint resets the page counter, and PrintPage draws the header
 * block only while that counter is 1, then the amount, the footer and the barcode. PrintPage never
 * sets HasMorePages, so each job renders a single page. The static DrawText and DrawBarcode
 * helpers do all the drawing and do not depend on any instance state.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Spire.Barcode;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace FensatixUI.NonUI_Classes;

public class MonetaryTransactionPrintHelper
{
    public MonetaryTransaction Transaction { get; set; }

    /// <summary>
    /// Initializes a new instance of the MonetaryTransactionPrintHelper class for the specified monetary transaction.
    /// </summary>
    /// <remarks>The constructor prepares the print document and sets up event handlers for printing. Party
    /// information is extracted based on the transaction type, supporting receipts, customer payments, and supplier
    /// payments.
    /// This allows the report to include relevant contact details for the associated
    /// customer or supplier.</remarks>
    /// <param name="transaction">The monetary transaction to be printed. Must not be null.</param>
    public MonetaryTransactionPrintHelper(MonetaryTransaction transaction)
    {
        // The field initializers have already run, so a transaction of any type not matched below
        // keeps an empty address and phone.
        Transaction = transaction;
        PrintDocument1 = new PrintDocument();
        PrintDocument1.BeginPrint += new PrintEventHandler(this.PrintDocument1_BeginPrint);
        PrintDocument1.PrintPage += new PrintPageEventHandler(this.PrintDocument1_PrintPage);
        // Receipts and customer payments take their contact details from the customer, and
        // supplier payments take them from the supplier.
        if (Transaction is Receipt)
        {
            partyAddress = (Transaction as Receipt).Customer.Address;
            partyPhone = (Transaction as Receipt).Customer.Phone;
        }
        else if (Transaction is CustomerPayment)
        {
            partyAddress = (Transaction as CustomerPayment).Customer.Address;
            partyPhone = (Transaction as CustomerPayment).Customer.Phone;
        }
        else if (Transaction is SupplierPayment)
        {
            partyAddress = (Transaction as SupplierPayment).Supplier.Address;
            partyPhone = (Transaction as SupplierPayment).Supplier.Phone;
        }
        else if (Transaction is ExpensePayment || Transaction is CashTransfer)
        {
            // Expense payments and cash transfers have no contact details to print, so both values
            // stay blank, the same as the default.
            partyAddress = "";
            partyPhone = "";
        }
    }

    /// <summary>
    /// Both dialogs are created anew on each Print or Preview call that needs one, so they are null
    /// until then.
    /// </summary>
    public PrintDialog PrintDialog1;
    public PrintPreviewDialog PrintPreviewDialog1;
    private readonly PrintDocument PrintDocument1;
    /// <summary>
    /// The document Print and Preview send, for rendering it elsewhere (the tests).
    /// </summary>
    internal PrintDocument Document => PrintDocument1;
    /// <summary>
    /// This counter is 1-based. BeginPrint resets it and every PrintPage call increments it, and it
    /// decides whether the header block is drawn.
    /// </summary>
    private int mPageNumber = 1;
    private readonly string partyAddress = "";
    private readonly string partyPhone = "";
    private void PrintDocument1_PrintPage(object sender, PrintPageEventArgs e)
    {
        #region Fonts and Strings
        // These fonts are created again for every page, and each one sets the style of one block
        // on the slip.
        Font textFont = new("arial", 8);
        Font whereFont = new("Microsoft YaHei", 12, FontStyle.Bold);
        Font normalTextFont = new("Microsoft Sans Serif", 9, FontStyle.Bold);
        Font typeFont = new("Microsoft Sans Serif", 12, FontStyle.Bold);
        Font StatusFont = new("Rockwell Extra Bold", 16, FontStyle.Bold);
        Font AmountFont = new("Impact", 24, FontStyle.Bold);
        #endregion
        Margins pageMargins;
        // PaperSize.Width is in hundredths of an inch, so anything under 400 is narrower than four
        // inches, such as a receipt roll.
        int paperWidth = PrintDocument1.DefaultPageSettings.PaperSize.Width;
        if (paperWidth < 400)
        {
            // Narrow paper gets fixed tight margins and no page number.
            pageMargins = new Margins() { Left = 10, Top = 30, Bottom = 30, Right = 10 };
        }
        else
        {
            pageMargins = PrintDocument1.DefaultPageSettings.Margins;
            using (Font textFontpage = new("arial", 8))
            {
                // The page number sits at the page origin and ignores the margins.
                DrawText(e.Graphics, PrintDocument1, mPageNumber.ToString(), textFontpage, 0, 0);
            }
        }

        StringFormat format = new(StringFormatFlags.LineLimit);
        format.LineAlignment = StringAlignment.Center;
        format.Trimming = StringTrimming.EllipsisCharacter;
        // currentY is the running vertical cursor. Each drawn block adds its measured height, so
        // the blocks stack downward in the order they are drawn.
        int currentY = pageMargins.Top;
        if (mPageNumber == 1)
        {
            // The left column holds the transaction ID, its creation time in general format (short
            // date plus long time), and the name of the associated user looked up by ID.
            string[] lefttext = { Transaction.ID.ToString(), Transaction.Created.ToString("G"), ApplicationUserSqlRepository.AllById[Transaction.AssociatedUser].Name };
            string[] righttext = { Transaction.Party.Name, partyAddress, partyPhone };
            if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyName))
            {
                // Centring uses the full paper width: x = (width - textWidth) / 2 in integer
                // arithmetic. For example, paper 315 wide and text 120 wide gives x = 97.
                DrawText(e.Graphics, PrintDocument1, FensatixSettings.Default.CompanyName, textFont, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyName, textFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.CompanyName, textFont).Height;
            }
            // The location name comes from the current session, so it is the location printing the
            // slip, which may differ from where the transaction was made.
            if (!string.IsNullOrWhiteSpace(ActivitySession.CurrentSession.Location.Name))
            {
                DrawText(e.Graphics, PrintDocument1, ActivitySession.CurrentSession.Location.Name, whereFont, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(ActivitySession.CurrentSession.Location.Name, whereFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(ActivitySession.CurrentSession.Location.Name, whereFont).Height;
            }
            if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyAddress))
            {
                DrawText(e.Graphics, PrintDocument1, FensatixSettings.Default.CompanyAddress, normalTextFont, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyAddress, normalTextFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.CompanyAddress, normalTextFont).Height;
            }
            if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyPhone))
            {
                DrawText(e.Graphics, PrintDocument1, FensatixSettings.Default.CompanyPhone, normalTextFont, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyPhone, normalTextFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.CompanyPhone, normalTextFont).Height;
            }

            if (!string.IsNullOrWhiteSpace(Transaction.TypeName))
            {
                DrawText(e.Graphics, PrintDocument1, Transaction.TypeName, typeFont, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(Transaction.TypeName, typeFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(Transaction.TypeName, typeFont).Height;
            }
            if (!string.IsNullOrWhiteSpace(Transaction.TransactionStatus))
            {
                DrawText(e.Graphics, PrintDocument1, Transaction.TransactionStatus, StatusFont, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(Transaction.TransactionStatus, StatusFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(Transaction.TransactionStatus, StatusFont).Height;
            }
            // Gaps of 10 separate the header, the two text columns and the explanation.
            currentY += 10;
            for (int i = 0; i < lefttext.Length; i++)
            {
                // Despite their names, both arrays are drawn at the same x, 20 past the left
                // margin, and stack one under the other.
                DrawText(e.Graphics, PrintDocument1, lefttext[i], textFont, 20 + pageMargins.Left, currentY);
                currentY = currentY + TextRenderer.MeasureText(lefttext[i], textFont).Height;
            }
            currentY += 10;
            for (int i = 0; i < righttext.Length; i++)
            {
                DrawText(e.Graphics, PrintDocument1, righttext[i], textFont, 20 + pageMargins.Left, currentY);
                currentY = currentY + TextRenderer.MeasureText(righttext[i], textFont).Height;
            }
            currentY += 10;
            // Unlike the blocks above, the explanation has no blank check here. DrawText itself
            // skips null or empty text.
            DrawText(e.Graphics, PrintDocument1, Transaction.Explanation, textFont, pageMargins.Left + 20, currentY);
            currentY = currentY + TextRenderer.MeasureText(Transaction.Explanation, textFont).Height;
            currentY += 10;
        }
        else
        {
            // On any later page, drawing would start directly at the top margin.
            currentY = pageMargins.Top;
        }

        // The counter advances here, after the header decision, so the header appears only on the
        // first rendered page of a job.
        mPageNumber++;
        // The amount is skipped when its text equals zero formatted as N2 in the current culture,
        // for example "0.00". A zero whose ToString gives different text still prints.
        if (!string.IsNullOrWhiteSpace(Transaction.TotalAmount.ToString()) && Transaction.TotalAmount.ToString() != 0.ToString("N2"))
        {
            // The width is measured on the interpolated string, which yields the same text as
            // ToString and so centres the drawn value.
            DrawText(e.Graphics, PrintDocument1, Transaction.TotalAmount.ToString(), AmountFont, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText($"{Transaction.TotalAmount}", AmountFont).Width) / 2, currentY);
            currentY = currentY + TextRenderer.MeasureText($"{Transaction.TotalAmount}", AmountFont).Height;
        }
        if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.ReceiptFooter))
        {
            DrawText(e.Graphics, PrintDocument1, FensatixSettings.Default.ReceiptFooter, textFont, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.ReceiptFooter, textFont).Width) / 2, currentY);
            currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.ReceiptFooter, textFont).Height;

        }
        // The barcode goes directly below the last block drawn, which is the footer when one is
        // set.
        DrawBarcode(e.Graphics, Transaction, PrintDocument1.DefaultPageSettings.PaperSize.Width, currentY);
    }

    /// <summary>
    /// Draws the transaction's barcode 200×40, centred on the paper at y.
    /// InventoryTransactionPrintHelper uses it too, so both slips carry the same data scheme.
    /// </summary>
    internal static void DrawBarcode(Graphics? graphics, BusinessTransaction transaction, int paperWidth, int y)
    {
        // The data reads FENSATIX-{installation}-{prefix}-{id}. Code set B only encodes printable
        // ASCII, so every part must stay in that range.
        BarcodeSettings barCode = new()
        {
            Type = BarCodeType.Code128,
            Data = $"FENSATIX-{FensatixSettings.Default.InstallationID}-{transaction.TypeInfo.Prefix}-{transaction.ID}",
            Code128SetMode = Code128SetMode.CodeSetB,
        };

        BarCodeGenerator generator = new(barCode);
        // For example, paper 315 wide gives imageLeft = (315 - 200) / 2 = 57. Paper narrower than
        // 200 gives a negative left edge.
        var imageLeft = (paperWidth - 200) / 2;
        // The generator still builds its image when graphics is null, but nothing is drawn.
        graphics?.DrawImage(generator.GenerateImage(), imageLeft, y, 200, 40);
    }

    /// <summary>
    /// The check runs once per process, and the result holds for every print afterward.
    /// </summary>
    private static readonly bool isMono = Type.GetType("Mono.Runtime") is not null;

    /// <summary>
    /// Draws text in black with its top left at (x, y). Mono prints on Linux through a PostScript
    /// surface whose unit is the point, and libgdiplus converts everything to it except text: a
    /// string's origin and size come out 100/72 too large, so one drawn at (100, 100) lands at
    /// (139, 139), 39% bigger. The text is drawn at the origin of a transform moved to (x, y) and,
    /// on that surface only, scaled by 72/100, so it lands where lines and images do. Previews
    /// and other platforms draw it unscaled. InventoryTransactionPrintHelper uses it too.
    /// </summary>
    internal static void DrawText(Graphics? graphics, PrintDocument document, string text, Font font, float x, float y)
    {
        // A null Graphics or null or empty text draws nothing and leaves the transform untouched.
        if (graphics is null || string.IsNullOrEmpty(text))
        {
            return;
        }
        // Saving and restoring the graphics state keeps the translate and scale from leaking into
        // the caller's later draws, such as the barcode image.
        var state = graphics.Save();
        graphics.TranslateTransform(x, y);
        // A document with no PrintController counts as not previewing, so on Mono it is scaled
        // too.
        if (isMono && document.PrintController?.IsPreview != true)
        {
            graphics.ScaleTransform(0.72f, 0.72f);
        }
        graphics.DrawString(text, font, Brushes.Black, 0, 0);
        graphics.Restore(state);
    }

    private void PrintDocument1_BeginPrint(object? sender, PrintEventArgs e)
    {
        // Without this reset, printing after a preview would start at page 2 and drop the header,
        // because the preview render left the counter past 1.
        mPageNumber = 1;
    }
    public void Print(short copies)
    {
        // A positive count prints straight away with that many copies. Zero or a negative count
        // asks the user through a dialog instead.
        if (copies > 0)
        {
            PrintDocument1.PrinterSettings.Copies = copies;
            PrintDocument1.Print();
        }
        else
        {
            PrintDialog1 = new PrintDialog();
            PrintDialog1.AllowSomePages = true;
            // Linking the dialog to the document lets the user's printer choices land in
            // PrintDocument1's PrinterSettings, which the Print call below uses.
            PrintDialog1.Document = PrintDocument1;
            PrintDialog1.UseEXDialog = true;
            DialogResult result = PrintDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Cancelling the dialog prints nothing.
                PrintDocument1.Print();
            }
        }
    }

    public void Preview()
    {
        // Each preview renders the document again, which triggers BeginPrint, so the counter
        // starts over at 1.
        PrintPreviewDialog1 = new PrintPreviewDialog();

        this.PrintPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
        this.PrintPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
        this.PrintPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
        this.PrintPreviewDialog1.Document = PrintDocument1;
        this.PrintPreviewDialog1.Enabled = true;
        this.PrintPreviewDialog1.Name = "PrintPreviewDialog1";
        this.PrintPreviewDialog1.Visible = false;
        this.PrintPreviewDialog1.Visible = false;
        // The preview opens on the first page at 100 percent zoom.
        this.PrintPreviewDialog1.PrintPreviewControl.StartPage = 0;
        this.PrintPreviewDialog1.PrintPreviewControl.Zoom = 1;

        PrintPreviewDialog1.ShowDialog();
    }
}
