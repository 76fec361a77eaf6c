/*
 * Lists business transactions of one kind, chosen by TransactionType, over a day range picked with
 * two date pickers that the constructor adds to the filter strip. ReloadDataAsync is the main
 * entry: it refills the filter combos, binds the grid columns, reads the transactions and writes
 * the count, total and profit labels. Sales arrive a page at a time, with TotalPages derived from
 * the reported count, while other kinds are read whole. Transactions keeps the last loaded set,
 * and the party, user, item and department combos each filter that set afresh into the grid. The
 * IsBusy flag keeps reloads from overlapping, the paging buttons reuse the sales query, and a
 * context menu views, reprints or deletes the selected rows.
 */
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions;
using Fensatix.DataAccess.Transactions.Inventory;
using Fensatix.DataAccess.Transactions.Monetary;
using FensatixUI.Controls;
using FensatixUI.NonUI_Classes;

namespace FensatixUI.Pages
{
    public partial class TransactionsPage : IFensatixPage, ISupportPaging
    {
        /// <summary>
        /// Rows per sales page; the constructor sets it to 50, and the sales count is divided by it
        /// to get the number of pages.
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// One-based page being shown; GotoPageAsync and ReloadDataAsync reject values outside 1 to
        /// TotalPages.
        /// </summary>
        public int PageNumber { get; set; }
        /// <summary>
        /// Kept as decimal because it is set with Math.Ceiling over a decimal division; after a
        /// sales load it is never below 1.
        /// </summary>
        public decimal TotalPages { get; set; }

        //Filter
        public Type TransactionType { get; set; }

        /// <summary>
        /// Created and hosted in the filter strip by the constructor; together with ToDatePicker it
        /// gives the range passed to every repository query.
        /// </summary>
        readonly DateTimePicker FromDatePicker;
        readonly DateTimePicker ToDatePicker;
        readonly ToolStripLabel DateLabel2;


        /// <summary>
        /// The full set from the last load or page change. Each combo filter starts from this set,
        /// so choosing one filter replaces the previous one rather than narrowing it.
        /// </summary>
        IEnumerable<BusinessTransaction> Transactions;

        /// <summary>
        /// Null until the first ReloadDataAsync sets it to the default location; the Get methods
        /// read its ID, so they must not run before that.
        /// </summary>
        private IBusinessLocation location;

        public TransactionsPage()
        {
            // Must run first, because the lines below add items to ToolStrip2, which it creates.
            InitializeComponent();

            // The repositories compare the full created time with BETWEEN, so the range runs from
            // the start of the first day to the last second of the last day. It opens on today.
            FromDatePicker = new DateTimePicker
            {
                Name = "FromDatePicker",
                Format = DateTimePickerFormat.Short,
                Width = 112,
                Value = DateTime.Today
            };
            ToDatePicker = new DateTimePicker
            {
                Name = "ToDatePicker",
                Format = DateTimePickerFormat.Short,
                Width = 112,
                Value = DateTime.Today.AddDays(1).AddSeconds(-1)
            };
            DateLabel2 = new ToolStripLabel
            {
                Name = "DateLabel2",
                Text = "End Date"
            };

            // The designer ends the filter strip with the "Start Date" label; the pickers follow it
            // as Start Date [from] End Date [to].
            ToolStrip2.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripControlHost(FromDatePicker) { Name = "FromDateHost" },
                DateLabel2,
                new ToolStripControlHost(ToDatePicker) { Name = "ToDateHost" }
            });

            // The grid shows only the designer's columns, not one more for every property of the
            // bound transactions.
            ItemsDgv.AutoGenerateColumns = false;

            // Wired after the first values are set, so building the page loads nothing.
            FromDatePicker.ValueChanged += DatePicker_ValueChanged;
            ToDatePicker.ValueChanged += DatePicker_ValueChanged;

            // Sales load one page at a time. TotalPages starts at 1 so that page 1 passes the range
            // check of the first load, which then sets it from the count.
            PageSize = 50;
            PageNumber = 1;
            TotalPages = decimal.One;
        }

        /// <summary>
        /// A new range starts the sales again at page 1. The times are set back to the whole days
        /// first; that set raises this handler again, and the inner call does the reload while the
        /// outer one finds the page busy and returns.
        /// </summary>
        private async void DatePicker_ValueChanged(object sender, EventArgs e)
        {
            FromDatePicker.Value = FromDatePicker.Value.Date;
            ToDatePicker.Value = ToDatePicker.Value.Date.AddDays(1).AddSeconds(-1);
            PageNumber = 1;
            await ReloadDataAsync();
        }

        /// <summary>
        /// Loads one page of sales for the current range, whatever TransactionType holds. It leaves
        /// TotalPages and the count, total and profit labels as the last full load set them, and it
        /// needs location to have been set by an earlier ReloadDataAsync.
        /// </summary>
        public async Task GotoPageAsync(int newPageNumber)
        {
            // Out-of-range pages are ignored, so Next on the last page or Previous on page 1 does
            // nothing; with TotalPages 3, a request for page 4 returns here.
            if (newPageNumber < 1 || newPageNumber > TotalPages)
                return;

             IsBusy = true;

            // Update the page number
            PageNumber = newPageNumber;

            // Create a Progress<int> instance to report progress
            Progress<int> progress = new(value =>
            {
                // Progress<T> runs this callback on the context captured when it was created, here
                // the UI thread, so the bar can be set directly. The bar keeps its default range
                // of 0 to 100, and ProgressBar throws on a Value outside it.
                progressBar1.Value = value; // Update the ProgressBar
            });

            // Fetch the sales data with pagination
            var data = await GetSalesAsync(FromDatePicker.Value, ToDatePicker.Value, PageNumber, PageSize, progress);

            // Update the current page text box
            CurrentPageTextBox.Text = PageNumber.ToString();

            // The page replaces Transactions, so the combo filters work only on the rows of this
            // page.
            Transactions = data.Transactions;
            ItemsDgv.DataSource = Transactions;

             IsBusy = false;
        }

        /// <summary>
        /// Reloads everything for the current TransactionType and date range. Sales go through the
        /// paged query; receipts and all other kinds are read whole. The finally block clears
        /// IsBusy on every exit, including the early return for an out-of-range page.
        /// </summary>
        public override async Task ReloadDataAsync()
        {
            // A reload that is already running takes precedence; this call returns without
            // touching the grid.
            if (IsBusy)
                return;

             IsBusy = true;
            try
            {
                // Set only once; later reloads keep whatever location is already stored.
                location ??= BusinessLocationSqlRepository.Default;

                // The combos are refilled on every reload, so their lists match the current
                // transaction kind and the database.
                LoadComboBoxItems();
                ConfigureDataGridView();

                // Reset so that a kind without profit does not keep the figure from an earlier
                // load.
                ProfitLabel.Text = 0.ToString("N2");

                DateTime fromDate = FromDatePicker.Value;
                DateTime toDate = ToDatePicker.Value;

                if (TransactionType == typeof(Sale))
                {
                    Progress<int> progress = new(value =>
                    {
                        progressBar1.Value = value; // Update the ProgressBar
                    });

                    // With PageNumber out of range, the grid and labels keep their earlier
                    // content, and the finally block still clears IsBusy.
                    if (PageNumber < 1 || PageNumber > TotalPages)
                        return;

                    var data = await GetSalesAsync(fromDate, toDate, PageNumber, PageSize, progress);
                    // For example, 120 sales with PageSize 50 gives 2.4, rounded up to 3 pages,
                    // while 100 sales gives exactly 2.
                    TotalPages = Math.Ceiling((decimal)data.NumberOfTransactions / (decimal)PageSize);
                    // No sales gives 0 pages, which is raised to 1 so that page 1 stays valid for
                    // the next load.
                    if (TotalPages<decimal.One)
                    {
                        TotalPages = decimal.One;
                    }

                    // Update the current page text box
                    CurrentPageTextBox.Text = PageNumber.ToString();
                    TotalPagesLabel.Text = "of " + TotalPages.ToString();

                    Transactions = data.Transactions;
                    // For sales, the profit, count and total come from the report returned by the
                    // query, not from summing the rows of the page.
                    ProfitLabel.Text = data.Profit.ToString("N2");
                    CountLabel.Text = data.NumberOfTransactions.ToString();
                    TotalLabel.Text = data.TotalOfTransactions.ToString("N2");


                }
                else if (TransactionType == typeof(Receipt))
                {
                    Transactions = await GetReceiptsAsync(fromDate, toDate);
                    // Only Receipt entries add profit, and a sum over an empty list gives 0.00;
                    // when Transactions is null, the labels get null text.
                    ProfitLabel.Text = Transactions?.OfType<Receipt>().Sum(x => x.Profit).ToString("N2");
                    CountLabel.Text = Transactions?.Count().ToString();
                    TotalLabel.Text = Transactions?.Sum(x => x.TotalAmount).ToString("N2");
                }
                else
                {

                    // Kinds other than sales and receipts leave the profit label at the 0.00 set
                    // above.
                    Transactions = await GetOtherTransactionsAsync(fromDate, toDate);
                    CountLabel.Text = Transactions?.Count().ToString();
                    TotalLabel.Text = Transactions?.Sum(x => x.TotalAmount).ToString("N2");

                }

                // The data source is set after all the branches, so every kind binds the same way,
                // and the column bindings from ConfigureDataGridView decide what is shown.
                ItemsDgv.DataSource = Transactions;
                // Profit is shown only for sales and receipts; for the other kinds the column is
                // hidden.
                ProfitColumn.Visible = TransactionType == typeof(Sale) || TransactionType == typeof(Receipt);
            }
            finally
            {
                 IsBusy = false;
            }
        }

        #region loaders

        /// <summary>
        /// Fills the party combo from the repository matching the kind: clients for Sale,
        /// ReturnsIn, Receipt and CustomerPayment; suppliers for Purchase, ReturnsOut,
        /// PurchaseOrder and SupplierPayment; expenses for ExpensePayment and Adjustment; locations
        /// for InventoryTransfer; cash accounts for CashTransfer. Any other kind leaves it empty.
        /// The department, user and item combos are filled the same way for every kind.
        /// </summary>
        void LoadComboBoxItems()
        {
            // Cleared first so that entries from an earlier kind never remain.
            PartyCombobox.Items.Clear();

            if (TransactionType == typeof(Sale) || TransactionType == typeof(ReturnsIn)
                || TransactionType == typeof(Receipt) || TransactionType == typeof(CustomerPayment))
            {
                PartyCombobox.Items.AddRange(ClientSqlRepository.All.ToArray());

            }
            else if (TransactionType == typeof(Purchase) || TransactionType == typeof(ReturnsOut)
                || TransactionType == typeof(PurchaseOrder) || TransactionType == typeof(SupplierPayment))
            {
                PartyCombobox.Items.AddRange(SupplierSqlRepository.All.ToArray());

            }
            else if (TransactionType == typeof(ExpensePayment) || TransactionType == typeof(Adjustment))
            {
                PartyCombobox.Items.AddRange(ExpenseSqlRepository.All.ToArray());

            }
            else if (TransactionType == typeof(InventoryTransfer))
            {
                PartyCombobox.Items.AddRange(BusinessLocationSqlRepository.All.ToArray());

            }
            else if (TransactionType == typeof(CashTransfer))
            {
                PartyCombobox.Items.AddRange(CashAccountSqlRepository.All.ToArray());

            }

            LocationToolStripComboBox.Items.Clear();
            LocationToolStripComboBox.Items.AddRange(BusinessLocationSqlRepository.All.ToArray());

            UserComboBox.Items.Clear();
            UserComboBox.Items.AddRange(ApplicationUserSqlRepository.All.ToArray());

            ItemComboBox.Items.Clear();
            ItemComboBox.Items.AddRange(InventorySqlRepository.All.ToArray());
        }

        /// <summary>
        /// Binds the designer columns to transaction properties by column name; with
        /// AutoGenerateColumns turned off, a column is filled only through this property name.
        /// LocationColumn keeps its designer binding, and DiscountColumn has none, so its cells
        /// stay empty.
        /// </summary>
        void ConfigureDataGridView()
        {
            ItemsDgv.Columns["IdColumn"].DataPropertyName = "ID";
            ItemsDgv.Columns["PartyColumn"].DataPropertyName = "Party";
            ItemsDgv.Columns["TotalColumn"].DataPropertyName = "TotalAmount";
            ItemsDgv.Columns["DateColumn"].DataPropertyName = "Created";
            // Bound to the creating user's id; ItemsDgv_CellFormatting replaces the id with the
            // user's name.
            ItemsDgv.Columns["UserColumn"].DataPropertyName = "AssociatedUser";
            ItemsDgv.Columns["ProfitColumn"].DataPropertyName = "Profit";
            ItemsDgv.Columns["StatusColumn"].DataPropertyName = "TransactionStatus";
        }

        /// <summary>
        /// Reads the chosen kind for the range and sets the page title to match. A kind without a
        /// branch here gives an empty list and leaves the title as it was.
        /// </summary>
        async Task<List<BusinessTransaction>> GetOtherTransactionsAsync(DateTime fromDate, DateTime toDate)
        {
            // At the default location every transaction is listed; at any other location only
            // those recorded there are kept.
            var isDefaultLocation = location.ID.Equals(BusinessLocationSqlRepository.Default.ID);

            // Awaits the typed query and returns its items as BusinessTransaction. Away from the
            // default location it drops null entries, entries without a location and entries from
            // other locations.
            async Task<List<BusinessTransaction>> FilterTransactions<T>(Func<Task<List<T>>> fetch) where T : BusinessTransaction
            {
                var data = await fetch();
                return isDefaultLocation
                    ? [.. data.Cast<BusinessTransaction>()]
                    : [.. data.Where(x => x?.Location?.Equals(location) ?? false).Cast<BusinessTransaction>()];
            }

            if (TransactionType == typeof(ReturnsIn))
            {
                TypeNameLabel.Text = "Returns Inwards";
                return await FilterTransactions(() => ReturnsInSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(Purchase))
            {
                TypeNameLabel.Text = "Purchases";
                return await FilterTransactions(() => PurchaseSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(ReturnsOut))
            {
                TypeNameLabel.Text = "Returns Outwards";
                return await FilterTransactions(() => ReturnsOutSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(Adjustment))
            {
                TypeNameLabel.Text = "Write Off";
                return await FilterTransactions(() => AdjustmentSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(PurchaseOrder))
            {
                TypeNameLabel.Text = "Orders";
                return await FilterTransactions(() => PurchaseOrderSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(InventoryTransfer))
            {
                TypeNameLabel.Text = "Inventory Transfers";
                return await FilterTransactions(() => InventoryTransferSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(CustomerPayment))
            {
                TypeNameLabel.Text = "Refunds";
                return await FilterTransactions(() => CustomerPaymentSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(ExpensePayment))
            {
                TypeNameLabel.Text = "Expenses";
                return await FilterTransactions(() => ExpensePaymentSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(SupplierPayment))
            {
                TypeNameLabel.Text = "Supplier Payments";
                return await FilterTransactions(() => SupplierPaymentSqlRepository.GetManyAsync(fromDate, toDate));
            }
            else if (TransactionType == typeof(CashTransfer))
            {
                TypeNameLabel.Text = "Cash Transfer";
                return await FilterTransactions(() => CashTransferSqlRepository.GetManyAsync(fromDate, toDate));
            }

            return [];
        }


        /// <summary>
        /// Sets the title and returns the repository's paged report for the range: the rows of one
        /// page plus the count used for paging. It reads location.ID, so location must be set
        /// first.
        /// </summary>
        async Task<SaleTransactionReport> GetSalesAsync(DateTime fromDate, DateTime toDate, int pageNumber, int pageSize, IProgress<int>? progress = null)
        {
            var isDefaultLocation = location.ID.Equals(BusinessLocationSqlRepository.Default.ID);
            TypeNameLabel.Text = "Sales Invoices";
            return await SaleSqlRepository.GetManyAsync(fromDate, toDate, pageNumber, pageSize, progress);
        }

        /// <summary>
        /// Sets the title and reads all receipts for the range; like GetSalesAsync, it needs
        /// location to be set first.
        /// </summary>
        async Task<List<Receipt>> GetReceiptsAsync(DateTime fromDate, DateTime toDate)
        {
            var isDefaultLocation = location.ID.Equals(BusinessLocationSqlRepository.Default.ID);
            TypeNameLabel.Text = "Receipts";
            return await ReceiptSqlRepository.GetManyAsync(fromDate, toDate);
        }

        #endregion

        #region inpc

        public override event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged only when the value differs, then returns
        /// whether it changed; an equal value raises nothing.
        /// </summary>
        protected override bool SetProperty<T>(T value, ref T storage, string propertyName)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected override void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new(propertyName));
        }

        #endregion

        /// <summary>
        /// Opens the first selected row in a window of its own, using a view for inventory or for
        /// monetary transactions; rows of any other type open nothing. The window is shown without
        /// blocking the page.
        /// </summary>
        private void ViewMenuItem_Click(object sender, EventArgs e)
        {
            if (ItemsDgv.SelectedRows.Count == 0)
            {
                return;
            }


            if (ItemsDgv.SelectedRows[0].DataBoundItem is InventoryTransaction item)
            {
                InventoryTransactionView itv = new(item);
                Form form = new();
                form.Height = itv.Height + 25;
                form.Width = itv.Width;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Controls.Add(itv);
                form.Show();
                return;
            }

            if (ItemsDgv.SelectedRows[0].DataBoundItem is MonetaryTransaction mtitem)
            {
                MonetaryTransactionView itv = new(mtitem);
                Form form = new();
                form.Height = itv.Height + 25;
                form.Width = itv.Width;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Controls.Add(itv);
                form.Show();
                return;
            }

        }

        /// <summary>
        /// Reprints only the first selected row, choosing the print helper by transaction kind;
        /// rows of other types are ignored.
        /// </summary>
        private void ReprintMenuItem1_Click(object sender, EventArgs e)
        {
            if (ItemsDgv.SelectedRows.Count == 0)
            {
                return;
            }


            if (ItemsDgv.SelectedRows[0].DataBoundItem is InventoryTransaction item)
            {
                InventoryTransactionPrintHelper printHelper = new(item);
                printHelper.Print();
                return;
            }

            if (ItemsDgv.SelectedRows[0].DataBoundItem is MonetaryTransaction trans)
            {
                MonetaryTransactionPrintHelper printHelper = new(trans);
                printHelper.Print(0);
                return;
            }
        }

        /// <summary>
        /// Asks once, then removes the selected rows one after another, awaiting each removal, and
        /// reports how many succeeded and how many failed. Inventory rows go through SellingSession
        /// and monetary rows through CashHandlingSession; rows of neither kind count toward neither
        /// total.
        /// </summary>
        private async void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            if (ItemsDgv.SelectedRows.Count == 0)
            {
                return;
            }

            var choice = MessageBox.Show("Selected Transaction(s) Will Be Deleted! Continue?", "Galrirex Says:", MessageBoxButtons.YesNo);

            // Any answer other than Yes cancels before anything is removed.
            if (choice != DialogResult.Yes)
            {
                return;
            }

            int succeeded = 0;
            int failed = 0;
            for (int i = 0; i < ItemsDgv.SelectedRows.Count; i++)
            {
                if (ItemsDgv.SelectedRows[i].DataBoundItem is InventoryTransaction item)
                {
                    var result = await SellingSession.RemoveTransactionAsync(ActivitySession.CurrentSession, item);
                    // succeeded counts removals that report Status true, and failed counts those
                    // that report false.
                    if (result.Status)
                    {
                        succeeded++;
                    }
                    else
                    {
                        failed++;
                    }
                    continue;
                }

                if (ItemsDgv.SelectedRows[i].DataBoundItem is MonetaryTransaction trans)
                {
                    var result = await CashHandlingSession.RemoveTransactionAsync(ActivitySession.CurrentSession, trans);
                    if (result.Status)
                    {
                        succeeded++;
                    }
                    else
                    {
                        failed++;
                    }
                }
            }

            MessageBox.Show(succeeded + " Succeeded, " + failed + " Failed!");

            // Deleted transactions are in the recycle bin now, so the list is read again without
            // them.
            if (succeeded > 0)
                await ReloadDataAsync();
        }

        /// <summary>
        /// Shows the loaded transactions whose party equals the chosen item. The profit label is
        /// not recomputed.
        /// </summary>
        private void PartyCombobox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var filtered = Transactions?.Where(x => x.Party.Equals(PartyCombobox.SelectedItem)).ToList();
            ItemsDgv.DataSource = filtered;
            // The count and total follow the rows shown.
            CountLabel.Text = filtered?.Count.ToString();
            TotalLabel.Text = filtered?.Sum(x => x.TotalAmount).ToString("N2");
        }

        private void UserComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // AssociatedUser holds a user id, so it is compared with the chosen user's ID rather
            // than with the user object.
            var filtered = Transactions?.Where(x => x.AssociatedUser.Equals((UserComboBox.SelectedItem as ApplicationUser)!.ID)).ToList();
            ItemsDgv.DataSource = filtered;
            CountLabel.Text = filtered?.Count.ToString();
            TotalLabel.Text = filtered?.Sum(x => x.TotalAmount).ToString("N2");
        }

        private void ItemComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Matches by the item name taken from the combo text. Only inventory transactions that
            // carry that item in their cart are kept, so monetary rows always drop out.
            var filtered = Transactions?.Where(x => x is InventoryTransaction tt && tt.CartItems.Any(y => y.Item.Name == ItemComboBox.Text)).ToList();
            ItemsDgv.DataSource = filtered;
            CountLabel.Text = filtered?.Count.ToString();
            TotalLabel.Text = filtered?.Sum(x => x.TotalAmount).ToString("N2");
        }

        private void ItemsDgv_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // The user column is bound to the creating user's id and shows that user's name.
            if (e.ColumnIndex == UserColumn.Index && e.Value is int userID
                && ApplicationUserSqlRepository.AllById.TryGetValue(userID, out var user))
            {
                e.Value = user.Name;
                return;
            }

            // Every other value is passed on as plain ToString text; a user id missing from
            // AllById also falls through here and shows as the number.
            e.Value = e.Value?.ToString();
        }

        private void LocationToolStripComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Filters by location; like the other combos, it starts from the whole loaded set.
            var filtered = Transactions?.Where(x => x.Location.Equals(LocationToolStripComboBox.SelectedItem)).ToList();
            ItemsDgv.DataSource = filtered;
            CountLabel.Text = filtered?.Count.ToString();
            TotalLabel.Text = filtered?.Sum(x => x.TotalAmount).ToString("N2");
        }

        private async void GotoNext_Click(object sender, EventArgs e)
        {
            // GotoPageAsync rejects the page after the last one, so on the last page this does
            // nothing.
            await GotoPageAsync(PageNumber + 1);
        }

        private async void GotoPrevious_Click(object sender, EventArgs e)
        {
            // On page 1 this asks for page 0, which GotoPageAsync ignores.
            await GotoPageAsync(PageNumber - 1);
        }

        private async void GotoLast_Click(object sender, EventArgs e)
        {
            // TotalPages is a whole number after Math.Ceiling, so the conversion does no rounding.
            await GotoPageAsync(Convert.ToInt32(TotalPages));
        }

        /// <summary>
        /// Returns to page 1 of sales and, unlike GotoPageAsync, recomputes TotalPages and the
        /// count, total and profit labels from the fresh report, as the sales branch of
        /// ReloadDataAsync does. It does not check IsBusy or the page range first, and it does not
        /// refill the combos.
        /// </summary>
        private async void GotoFirst_Click(object sender, EventArgs e)
        {
             IsBusy = true;

            // Update the page number
            PageNumber = 1;

            // Create a Progress<int> instance to report progress
            Progress<int> progress = new(value =>
            {
                progressBar1.Value = value; // Update the ProgressBar
            });

            // Fetch the sales data with pagination
            var data = await GetSalesAsync(FromDatePicker.Value, ToDatePicker.Value, PageNumber, PageSize, progress);

            // Same rule as in ReloadDataAsync: the count divided by the page size, rounded up, and
            // at least 1.
            TotalPages = Math.Ceiling((decimal)data.NumberOfTransactions / (decimal)PageSize);
            if (TotalPages < decimal.One)
            {
                TotalPages = decimal.One;
            }

            TotalPagesLabel.Text = "of " + TotalPages.ToString();
            CurrentPageTextBox.Text = PageNumber.ToString();

            // From here on, the combo filters work on the rows of page 1.
            Transactions = data.Transactions;
            ProfitLabel.Text = data.Profit.ToString("N2");
            CountLabel.Text = data.NumberOfTransactions.ToString();
            TotalLabel.Text = data.TotalOfTransactions.ToString("N2");

            ItemsDgv.DataSource = Transactions;

             IsBusy = false;
        }
    }
}
