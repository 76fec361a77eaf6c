/*
 * Prints an inventory list through a PrintDocument. The first page gets a centred company header,
 * every page gets a grey column header row, each item gets one row of boxed cells, and the last
 * page ends with an optional value summary and a Code128 barcode. The constructor copies the items
 * and wires BeginPrint and PrintPage, and both Print and Preview drive that same document. Paging
 * state lives in fields: BeginPrint resets it, and each PrintPage call resumes at the next
 * unprinted item, setting HasMorePages when the next row would cross the bottom margin. Paper
 * narrower than 400 is treated as a thermal roll, with small fixed margins and fewer columns.
 */
using System.Drawing.Printing;
using Spire.Barcode;
using Fensatix.Core;
using Fensatix.DataAccess.Inventory;

namespace FensatixUI.NonUI_Classes
{
    public class PrintInventoryModel
    {
        public PrintDialog? PrintDialog1;
        public PrintDocument PrintDocument1;
        public PrintPreviewDialog? PrintPreviewDialog1;

        /// <summary>
        /// Title centred under the company details on the first page.
        /// </summary>
        private string? heading;

        /// <summary>
        /// True when the next PrintPage call must draw the column header row. BeginPrint sets it,
        /// and so does every page break.
        /// </summary>
        private bool newpage = true;

        /// <summary>
        /// One-based number of the page being drawn. Page 1 alone gets the company header, and on
        /// wide paper the number is drawn at the top-left corner.
        /// </summary>
        private int mPageNumber = 1;
        /// <summary>
        /// One-based number of the next item to print, shown in the S/No column. The row loop
        /// starts at serialno - 1, so it is also the resume point across pages.
        /// </summary>
        private int serialno = 1;
        private bool showSummary;

        /// <summary>
        /// Rows in print order, fixed when the model is built.
        /// </summary>
        private List<Inventory> itemsToPrint = new List<Inventory>();

        public PrintInventoryModel(IEnumerable<Inventory> items, string heading, bool showSummary = true)
        {
            // Enumerates the source once, so later changes to it do not alter what prints.
            itemsToPrint = items.ToList();
            PrintDocument1 = new PrintDocument();
            this.heading = heading;
            this.showSummary = showSummary;
            // BeginPrint fires at the start of every print or preview job, so the same model can
            // be previewed and then printed from the first item.
            PrintDocument1.BeginPrint += PrintDocument1_BeginPrint;
            PrintDocument1.PrintPage += PrintDocument1_PrintPage;
        }

        /// <summary>
        /// Draws one page and is called once per page by the print system. Nothing is carried
        /// between calls except the fields, which hold the page number, the next item and whether a
        /// header row is due.
        /// </summary>
        void PrintDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            var font8 = new Font("arial", 8);
            var font12 = new Font("Microsoft YaHei", 12, FontStyle.Bold);
            var font9 = new Font("Microsoft Sans Serif", 9, FontStyle.Bold);
            var headingFont = new Font("Microsoft Sans Serif", 12, FontStyle.Bold);
            var fontDigi = new Font("Rockwell Extra Bold", 16, FontStyle.Bold);

            Margins margins;

            // PaperSize.Width is in hundredths of an inch, so under 400 means narrower than four
            // inches.
            int paperWidth = PrintDocument1.DefaultPageSettings.PaperSize.Width;
            //thermal printing detected
            if (paperWidth < 400)
                margins = new Margins() { Left = 10, Top = 30, Bottom = 30, Right = 10 };
            else
            {
                // Wide paper uses the document's own margins, and the page number is drawn at the
                // paper's corner, outside them.
                margins = PrintDocument1.DefaultPageSettings.Margins;

                using (Font font = new Font("arial", 8))
                    e.Graphics?.DrawString(mPageNumber.ToString(), font, Brushes.Black, 0, 0);
            }

            // Usable width between the margins. With width 300 on thermal paper this gives 300 -
            // 10 - 10 = 280, so the item name column is 280 - 140 = 140. With width 850 and 100
            // margins it gives 650, and the name column is 650 - 370 = 280.
            var pageWidth = paperWidth - margins.Left - margins.Right;
            // Shared cell format: text is vertically centred, limited to whole lines, and cut with
            // an ellipsis when too long for its cell.
            var alignLeft = new StringFormat(StringFormatFlags.LineLimit)
            {
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
            };

            // Running vertical position; each drawn block moves it down.
            int y = margins.Top;
            // Each header line is centred across the full paper width, not the margin area, and y
            // grows by the measured height of that line.
            if (mPageNumber == 1)
            {
                var locationName = ActivitySession.CurrentSession.Location.Name;
                // The affiliation and location name print only when the session's location is not
                // named "head office", compared without case.
                if (!string.Equals(locationName, "head office", StringComparison.OrdinalIgnoreCase))
                {
                    e.Graphics?.DrawString(FensatixSettings.Default.CompanyAffiliation, font8, Brushes.Black,
                    (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyAffiliation, font8).Width) / 2, y);
                    y += TextRenderer.MeasureText(FensatixSettings.Default.CompanyAffiliation, font8).Height;

                    e.Graphics?.DrawString(locationName, font8, Brushes.Black,
                        (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(locationName, font8).Width) / 2, y);
                    y += TextRenderer.MeasureText(locationName, font8).Height;
                }

                // Company name, address and phone are each skipped when blank.
                if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyName))
                {
                    e.Graphics?.DrawString(FensatixSettings.Default.CompanyName, font12, Brushes.Black,
                        (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyName, font12).Width) / 2, y);
                    y += TextRenderer.MeasureText(FensatixSettings.Default.CompanyName, font12).Height;
                }

                if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyAddress))
                {
                    e.Graphics?.DrawString(FensatixSettings.Default.CompanyAddress, font9, Brushes.Black,
                        (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyAddress, font9).Width) / 2, y);
                    y += TextRenderer.MeasureText(FensatixSettings.Default.CompanyAddress, font9).Height;
                }


                if (!string.IsNullOrWhiteSpace(FensatixSettings.Default.CompanyPhone))
                {
                    e.Graphics?.DrawString(FensatixSettings.Default.CompanyPhone, font9, Brushes.Black,
                    (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(FensatixSettings.Default.CompanyPhone, font9).Width) / 2, y);
                    y += TextRenderer.MeasureText(FensatixSettings.Default.CompanyPhone, font9).Height;
                }

                // The heading and the timestamp line always print on the first page.
                e.Graphics?.DrawString(heading, headingFont, Brushes.Black,
                    (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(heading, headingFont).Width) / 2, y);
                y += TextRenderer.MeasureText(heading, headingFont).Height;

                e.Graphics?.DrawString($"as at {DateTime.Now:g}", headingFont, Brushes.Black,
                    (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText($"as at {DateTime.Now:g}", headingFont).Width) / 2, y);
                y += TextRenderer.MeasureText($"as at {DateTime.Now:g}", headingFont).Height;
                // Leaves a 10-unit gap before the column header.
                y += 10;
            }
            else
                y = margins.Top;

            // Advanced here so the next call no longer counts as page 1.
            ++mPageNumber;

            // Walks the seven possible columns left to right. Each drawn cell sits at the current
            // left edge and then pushes it right by its width. A column skipped with continue or
            // by its condition leaves left unchanged, so the next column closes the gap.
            if (newpage)
            {
                var left = margins.Left + 10;
                for (int i = 0; i <= 6; i++)
                {
                    alignLeft.Alignment = StringAlignment.Near;
                    var serialNoSize = new Rectangle(left, y, 40, 20);
                    // The fixed columns take 370 on wide paper with Expiry shown
                    // (40+70+60+60+60+80), and 120 on narrow paper (40+80). The item name gets
                    // what remains.
                    var itemNameSize = new Rectangle(left, y, paperWidth > 400 ? pageWidth - (370) : pageWidth - (140), 20);
                    var unitOfSaleSize = new Rectangle(left, y, 70, 20);
                    var expirySize = new Rectangle(left, y, 60, 20);
                    var quantityOnHandSize = new Rectangle(left, y, paperWidth > 400 ? 60 : 40, 20);
                    var unitCostSize = new Rectangle(left, y, 60, 20);
                    var unitPriceSize = new Rectangle(left, y, 80, 20);

                    switch (i)
                    {
                        case 0:
                            if (paperWidth <= 400) continue;

                            left += serialNoSize.Width;
                            e.Graphics?.FillRectangle(Brushes.LightGray, serialNoSize);
                            e.Graphics?.DrawRectangle(Pens.Black, serialNoSize);
                            e.Graphics?.DrawString("S/No", font8, Brushes.Black, serialNoSize, alignLeft);
                            break;
                        case 1:

                            left += itemNameSize.Width;
                            e.Graphics?.FillRectangle(Brushes.LightGray, itemNameSize);
                            e.Graphics?.DrawRectangle(Pens.Black, itemNameSize);
                            e.Graphics?.DrawString("Item Name", font8, Brushes.Black, itemNameSize, alignLeft);
                            break;
                        case 2:
                            if (paperWidth <= 400) continue;

                            left += unitOfSaleSize.Width;
                            e.Graphics?.FillRectangle(Brushes.LightGray, unitOfSaleSize);
                            e.Graphics?.DrawRectangle(Pens.Black, unitOfSaleSize);
                            e.Graphics?.DrawString("Unit of sale", font8, Brushes.Black, unitOfSaleSize, alignLeft);
                            break;
                        case 3:
                            // Expiry appears only on wide paper and when the setting that allows
                            // selling expired items is off.
                            if (!FensatixSettings.Default.SellExpiredItem && paperWidth > 400)
                            {
                                left += expirySize.Width;
                                e.Graphics?.FillRectangle(Brushes.LightGray, expirySize);
                                e.Graphics?.DrawRectangle(Pens.Black, expirySize);
                                e.Graphics?.DrawString("Expiry", font8, Brushes.Black, expirySize, alignLeft);
                            }
                            break;
                        case 4:

                            left += quantityOnHandSize.Width;
                            e.Graphics?.FillRectangle(Brushes.LightGray, quantityOnHandSize);
                            e.Graphics?.DrawRectangle(Pens.Black, quantityOnHandSize);
                            e.Graphics?.DrawString("Quantity", font8, Brushes.Black, quantityOnHandSize, alignLeft);
                            break;
                        case 5:
                            if (paperWidth <= 400) continue;

                            left += unitCostSize.Width;
                            e.Graphics?.FillRectangle(Brushes.LightGray, unitCostSize);
                            e.Graphics?.DrawRectangle(Pens.Black, unitCostSize);
                            e.Graphics?.DrawString("Cost", font8, Brushes.Black, unitCostSize, alignLeft);
                            break;
                        case 6:
                            left += unitPriceSize.Width;
                            e.Graphics?.FillRectangle(Brushes.LightGray, unitPriceSize);
                            e.Graphics?.DrawRectangle(Pens.Black, unitPriceSize);
                            e.Graphics?.DrawString("Price", font8, Brushes.Black, unitPriceSize, alignLeft);
                            break;
                    }
                }
                // Header cells are 20 tall.
                y += 20;
            }

            newpage = false;

            // Starts at index 0 on a fresh job, or just after the last row drawn on the previous
            // page.
            for (int i = serialno - 1; i <= itemsToPrint.Count - 1; i++)
            {
                var left = margins.Left + 10;
                var h = 0;
                // Uses the same widths and skip conditions as the header row, so each cell lines
                // up under its heading.
                for (int j = 0; j <= 6; j++)
                {
                    var serialNoSize = new Rectangle(left, y, 40, 20);
                    var itemNameSize = new Rectangle(left, y, paperWidth > 400 ? pageWidth - (370) : pageWidth - (140), 20);
                    var unitofSaleSize = new Rectangle(left, y, 70, 20);
                    var expirySize = new Rectangle(left, y, 60, 20);
                    var quantityOnHandSize = new Rectangle(left, y, paperWidth > 400 ? 60 : 40, 20);
                    var unitCostSize = new Rectangle(left, y, 60, 20);
                    var unitPriceSize = new Rectangle(left, y, 80, 20);

                    switch (j)
                    {
                        case 0:
                            if (paperWidth > 400)
                            {
                                left += serialNoSize.Width;
                                e.Graphics?.DrawRectangle(Pens.Black, serialNoSize);
                                e.Graphics?.DrawString(serialno.ToString(), font8, Brushes.Black, serialNoSize, alignLeft);
                            }
                            break;
                        case 1:
                            left += itemNameSize.Width;
                            e.Graphics?.DrawRectangle(Pens.Black, itemNameSize);
                            e.Graphics?.DrawString(itemsToPrint[i].Name, font8, Brushes.Black, itemNameSize, alignLeft);
                            break;
                        case 2:
                            if (paperWidth > 400)
                            {
                                left += unitofSaleSize.Width;
                                e.Graphics?.DrawRectangle(Pens.Black, unitofSaleSize);
                                e.Graphics?.DrawString(itemsToPrint[i].UnitOfSale, font8, Brushes.Black, unitofSaleSize, alignLeft);
                            }
                            break;
                        case 3:
                            if (!FensatixSettings.Default.SellExpiredItem && paperWidth > 400)
                            {
                                left += expirySize.Width;
                                e.Graphics?.DrawRectangle(Pens.Black, expirySize);
                                // Prints month and two-digit year, such as "Mar, 25".
                                e.Graphics?.DrawString(itemsToPrint[i].ExpiryDate.ToString("MMM, yy"), font8, Brushes.Black, expirySize, alignLeft);
                            }
                            break;
                        case 4:
                            left += quantityOnHandSize.Width;
                            e.Graphics?.DrawRectangle(Pens.Black, quantityOnHandSize);
                            e.Graphics?.DrawString(itemsToPrint[i].QuantityOnHand.ToString(), font8, Brushes.Black, quantityOnHandSize, alignLeft);
                            break;
                        case 5:
                            if (paperWidth > 400)
                            {
                                left += unitCostSize.Width;
                                e.Graphics?.DrawRectangle(Pens.Black, unitCostSize);
                                // N2 gives two decimals with group separators in the current
                                // culture.
                                e.Graphics?.DrawString(itemsToPrint[i].UnitCost.ToString("N2"), font8, Brushes.Black, unitCostSize, alignLeft);
                            }
                            break;
                        case 6:
                            left += unitPriceSize.Width;
                            e.Graphics?.DrawRectangle(Pens.Black, unitPriceSize);
                            e.Graphics?.DrawString(itemsToPrint[i].UnitPrice.ToString("N2"), font8, Brushes.Black, unitPriceSize, alignLeft);
                            break;
                    }
                    h = 20;
                }
                // Counts the row as printed, so a page break resumes at the following item.
                ++serialno;
                alignLeft.Alignment = StringAlignment.Near;
                y += h;
                // Breaks when a further 20-tall row would end below MarginBounds.Bottom. With
                // Bottom 1000, y reaching 990 gives 1010 > 1000, so the page ends. If this happens
                // after the last item, the next page holds only the column header, the summary and
                // the barcode.
                if (y + h > e.MarginBounds.Bottom)
                {
                    // Asks for another page and sets newpage so that page redraws the column
                    // header. Returning here skips the summary and the barcode.
                    e.HasMorePages = true;
                    newpage = true;
                    return;
                }
            }

            // Totals are read from InventoryCache, not summed from itemsToPrint, and appear only
            // after all rows are done.
            if (showSummary)
            {
                var valueAtCost = $"Value at Cost: {InventoryCache.InventoryValueAtCost:N2}";
                var valueAtSale = $"Value at Sale: {InventoryCache.InventoryValueAtSale:N2}";
                var averageMarkup = $"Average Markup: {InventoryCache.AverageMarkup:N2}%";
                var summaries = new string[] { valueAtCost, valueAtSale, averageMarkup };

                for (int i = 0; i < summaries.Length; i++)
                {
                    if (string.IsNullOrWhiteSpace(summaries[i])) continue;

                    if (summaries[i] != (0).ToString("N2"))
                    {
                        e.Graphics?.DrawString(summaries[i], headingFont, Brushes.Black,
                            (PrintDocument1.DefaultPageSettings.PaperSize.Width - TextRenderer.MeasureText(summaries[i], headingFont).Width) / 2, y);
                        y += TextRenderer.MeasureText(summaries[i], headingFont).Height;
                    }
                }
            }

            // The data includes the installation ID and the current tick count, so each job gets a
            // different code.
            var barCode = new BarCodeGenerator(new BarcodeSettings
            {
                Type = BarCodeType.Code128,
                Data = "FENSATIX-" + FensatixSettings.Default.InstallationID + "-PLT-" + DateTime.Now.Ticks.ToString(),
                Code128SetMode = Code128SetMode.SmartTableA
            });

            // Centres a 200 by 40 barcode image across the paper width, just below the last drawn
            // content.
            int x = (PrintDocument1.DefaultPageSettings.PaperSize.Width - 200) / 2;
            e.Graphics?.DrawImage(barCode.GenerateImage(), x, y, 200, 40);
        }

        /// <summary>
        /// Rewinds paging state so every job starts at page 1, item 1, with a header row.
        /// </summary>
        void PrintDocument1_BeginPrint(object sender, PrintEventArgs e)
        {
            newpage = true;
            mPageNumber = 1;
            serialno = 1;
        }

        /// <summary>
        /// A positive count prints straight to the document's current printer with that many
        /// copies. Zero or less shows the print dialog instead.
        /// </summary>
        public void Print(short copies)
        {
            if (copies > 0)
            {
                PrintDocument1.PrinterSettings.Copies = copies;
                PrintDocument1.Print();
            }
            else
            {
                // Lets the user choose a page range and uses the newer dialog style. Printing
                // happens only on OK.
                PrintDialog1 = new PrintDialog
                {
                    AllowSomePages = true
,
                    Document = PrintDocument1,
                    UseEXDialog = true
                };

                if (PrintDialog1.ShowDialog() == DialogResult.OK)
                {
                    PrintDocument1.Print();
                    PrintDocument1.Dispose();
                }
            }
        }

        /// <summary>
        /// Shows the document in a modal preview window. Rendering the preview runs a full print
        /// job, so BeginPrint and PrintPage fire as in printing.
        /// </summary>
        public void Preview()
        {
            this.PrintPreviewDialog1 = new PrintPreviewDialog
            {
                AutoScrollMargin = new Size(0, 0),
                AutoScrollMinSize = new Size(0, 0),
                ClientSize = new Size(400, 300),
                Document = PrintDocument1,
                Name = "PrintPreviewDialog1",
                Visible = false,
                Enabled = true
            };

            PrintPreviewDialog1.Visible = false;
            // Opens on the first page at full size.
            PrintPreviewDialog1.PrintPreviewControl.StartPage = 0;
            PrintPreviewDialog1.PrintPreviewControl.Zoom = 1.0;
            PrintPreviewDialog1.ShowDialog();
        }
    }
}
