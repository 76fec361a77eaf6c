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
        Transaction = transaction;
        PrintDocument1 = new PrintDocument();
        PrintDocument1.BeginPrint += new PrintEventHandler(this.PrintDocument1_BeginPrint);
        PrintDocument1.PrintPage += new PrintPageEventHandler(this.PrintDocument1_PrintPage);
        // Any transaction type not matched here keeps the empty party address and phone.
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
            partyAddress = "";
            partyPhone = "";
        }
    }

    public PrintDialog PrintDialog1;
    public PrintPreviewDialog PrintPreviewDialog1;
    private readonly PrintDocument PrintDocument1;
    /// <summary>
    /// Page 1 is the only page that gets the header block. BeginPrint sets this back to 1 so every
    /// print or preview run starts with the header.
    /// </summary>
    private int mPageNumber = 1;
    private readonly string partyAddress = "";
    private readonly string partyPhone = "";
    /// <summary>
    /// HasMorePages is never set, so each print run draws exactly one page.
    /// </summary>
    private void PrintDocument1_PrintPage(object sender, PrintPageEventArgs e)
    {
        #region Fonts and Strings
        Font textFont = new("arial", 8);
        Font whereFont = new("Microsoft YaHei", 12, FontStyle.Bold);
        Font normalTextFont = new("Microsoft Sans Serif", 9, FontStyle.Bold);
        Font typeFont = new("Microsoft Sans Serif", 12, FontStyle.Bold);
        Font StatusFont = new("Rockwell Extra Bold", 16, FontStyle.Bold);
        Font AmountFont = new("Impact", 24, FontStyle.Bold);
        #endregion
        Margins pageMargins;
        int paperWidth = PrintDocument1.DefaultPageSettings.PaperSize.Width;
        // PaperSize.Width is in hundredths of an inch, so below 400 means narrower than 4 inches.
        // An 80 mm roll is about 315. Narrow paper gets fixed small margins and no page number.
        if (paperWidth < 400)
        {
            pageMargins = new Margins() { Left = 10, Top = 30, Bottom = 30, Right = 10 };
        }
        else
        {
            pageMargins = PrintDocument1.DefaultPageSettings.Margins;
            using (Font textFontpage = new("arial", 8))
            {
                e.Graphics?.DrawString(mPageNumber.ToString(), textFontpage, Brushes.Black, 0, 0);
            }
        }

        StringFormat format = new(StringFormatFlags.LineLimit);
        format.LineAlignment = StringAlignment.Center;
        format.Trimming = StringTrimming.EllipsisCharacter;
        // Each drawn line adds its measured height, so whitespace-only values are skipped without
        // leaving a gap.
        int currentY = pageMargins.Top;
        if (mPageNumber == 1)
        {
            string[] lefttext = { Transaction.ID.ToString(), Transaction.Created.ToString("G"), ApplicationUserSqlRepository.AllById[Transaction.AssociatedUser].Name };
            string[] righttext = { Transaction.Party.Name, partyAddress, partyPhone };
            if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyName))
            {
                // Centres on the full paper width rather than inside the margins. For example,
                // paper 315 wide and text 120 wide gives x = 97 after integer division.
                e.Graphics?.DrawString(FensatixSettings.Default.CompanyName, textFont, Brushes.Black, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyName, textFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.CompanyName, textFont).Height;
            }
            if (!string.IsNullOrWhiteSpace(ActivitySession.CurrentSession.Location.Name))
            {
                e.Graphics?.DrawString(ActivitySession.CurrentSession.Location.Name, whereFont, Brushes.Black, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(ActivitySession.CurrentSession.Location.Name, whereFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(ActivitySession.CurrentSession.Location.Name, whereFont).Height;
            }
            if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyAddress))
            {
                e.Graphics?.DrawString(FensatixSettings.Default.CompanyAddress, normalTextFont, Brushes.Black, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyAddress, normalTextFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.CompanyAddress, normalTextFont).Height;
            }
            if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyPhone))
            {
                e.Graphics?.DrawString(FensatixSettings.Default.CompanyPhone, normalTextFont, Brushes.Black, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyPhone, normalTextFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.CompanyPhone, normalTextFont).Height;
            }

            if (!string.IsNullOrWhiteSpace(Transaction.TypeName))
            {
                e.Graphics?.DrawString(Transaction.TypeName, typeFont, Brushes.Black, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(Transaction.TypeName, typeFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(Transaction.TypeName, typeFont).Height;
            }
            if (!string.IsNullOrWhiteSpace(Transaction.TransactionStatus))
            {
                e.Graphics?.DrawString(Transaction.TransactionStatus, StatusFont, Brushes.Black, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(Transaction.TransactionStatus, StatusFont).Width) / 2, currentY);
                currentY = currentY + TextRenderer.MeasureText(Transaction.TransactionStatus, StatusFont).Height;
            }
            // A 10-unit gap separates each block.
            currentY += 10;
            for (int i = 0; i < lefttext.Length; i++)
            {
                e.Graphics?.DrawString(lefttext[i], textFont, Brushes.Black, 20 + pageMargins.Left, currentY);
                currentY = currentY + TextRenderer.MeasureText(lefttext[i], textFont).Height;
            }
            currentY += 10;
            // The party lines stack under the first block at the same x. An empty address or phone
            // measures as zero, so it takes no height.
            for (int i = 0; i < righttext.Length; i++)
            {
                e.Graphics?.DrawString(righttext[i], textFont, Brushes.Black, 20 + pageMargins.Left, currentY);
                currentY = currentY + TextRenderer.MeasureText(righttext[i], textFont).Height;
            }
            currentY += 10;
            // The explanation is drawn as one unwrapped line starting at the left margin.
            e.Graphics?.DrawString(Transaction.Explanation, textFont, Brushes.Black, pageMargins.Left + 20, currentY);
            currentY = currentY + TextRenderer.MeasureText(Transaction.Explanation, textFont).Height;
            currentY += 10;
        }
        else
        {
            currentY = pageMargins.Top;
        }

        // Incremented after the header so any later call in the same run skips it.
        mPageNumber++;
        // Zero is hidden by comparing text, so this only works when TotalAmount's text matches 0
        // formatted as "N2" in the current culture, such as "0.00".
        if (!string.IsNullOrWhiteSpace(Transaction.TotalAmount.ToString()) && Transaction.TotalAmount.ToString() != 0.ToString("N2"))
        {
            e.Graphics?.DrawString(Transaction.TotalAmount.ToString(), AmountFont, Brushes.Black, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText($"{Transaction.TotalAmount}", AmountFont).Width) / 2, currentY);
            currentY = currentY + TextRenderer.MeasureText($"{Transaction.TotalAmount}", AmountFont).Height;
        }
        if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.ReceiptFooter))
        {
            e.Graphics?.DrawString(FensatixSettings.Default.ReceiptFooter, textFont, Brushes.Black, (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.ReceiptFooter, textFont).Width) / 2, currentY);
            currentY = currentY + TextRenderer.MeasureText(FensatixSettings.Default.ReceiptFooter, textFont).Height;

        }
        // The data reads FENSATIX-{installation}-{prefix}-{id}. Code set B only encodes printable
        // ASCII, so every part must stay in that range.
        BarcodeSettings barCode = new()
        {
            Type = BarCodeType.Code128,
            Data = $"FENSATIX-{FensatixSettings.Default.InstallationID}-{Transaction.TypeInfo.Prefix}-{Transaction.ID}",
            Code128SetMode = Code128SetMode.CodeSetB,
        };

        BarCodeGenerator generator = new(barCode);
        // This is the left x that centres the fixed 200×40 image. For example, (315 − 200) / 2 =
        // 57.
        var imageWidth = (PrintDocument1.DefaultPageSettings.PaperSize.Width - 200) / 2;
        e.Graphics?.DrawImage(generator.GenerateImage(), imageWidth, currentY, 200, 40);
    }

    private void PrintDocument1_BeginPrint(object? sender, PrintEventArgs e)
    {
        mPageNumber = 1;
    }
    /// <summary>
    /// A positive count prints that many copies straight away, with no dialog. Zero or a negative
    /// count opens the dialog instead. The copy count stays in PrinterSettings for later calls.
    /// </summary>
    public void Print(short copss)
    {
        if (copss > 0)
        {
            PrintDocument1.PrinterSettings.Copies = copss;
            PrintDocument1.Print();
        }
        else
        {
            PrintDialog1 = new PrintDialog();
            PrintDialog1.AllowSomePages = true;
            PrintDialog1.Document = PrintDocument1;
            PrintDialog1.UseEXDialog = true;
            DialogResult result = PrintDialog1.ShowDialog();
            // Cancelling the dialog prints nothing.
            if (result == DialogResult.OK)
            {
                PrintDocument1.Print();
            }
        }
    }

    public void Preview()
    {
        // A new dialog is built on each call, but it reuses the same document and handlers.
        // BeginPrint therefore resets the page number for the preview too.
        PrintPreviewDialog1 = new PrintPreviewDialog();

        this.PrintPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
        this.PrintPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
        this.PrintPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
        this.PrintPreviewDialog1.Document = PrintDocument1;
        this.PrintPreviewDialog1.Enabled = true;
        this.PrintPreviewDialog1.Name = "PrintPreviewDialog1";
        this.PrintPreviewDialog1.Visible = false;
        this.PrintPreviewDialog1.Visible = false;
        // StartPage 0 is the first page, and Zoom 1 is 100 percent.
        this.PrintPreviewDialog1.PrintPreviewControl.StartPage = 0;
        this.PrintPreviewDialog1.PrintPreviewControl.Zoom = 1;

        PrintPreviewDialog1.ShowDialog();
    }
}
