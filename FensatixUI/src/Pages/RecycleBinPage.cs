/*
 * Lists soft-deleted transactions of seven kinds in one read-only grid, and lets the user purge or
 * restore each one from a right-click menu. ReloadDataAsync fills the shared Items list from each
 * kind's repository and binds it to dgvBin. A right click records the row in requestedRow, and the
 * Delete and Restore handlers later read that row's bound item to pick the repository of its
 * class. A row leaves Items only after its repository reports success, so the grid keeps matching
 * storage. A restored inventory transaction of the current session is also handed back to
 * SellingSession.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fensatix.Core;
using Fensatix.Core.MyBin;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Transactions.Inventory;
using FensatixUI.NonUI_Classes;

namespace FensatixUI.Pages;

public class RecycleBinPage : IFensatixPage
{
    /// <summary>
    /// The grid's data source, cleared and refilled on each load, so removing an entry here removes
    /// its row. Assigning a plain BindingList through the setter would lose the column typing of
    /// DeletedTransactionList.
    /// </summary>
    public BindingList<IDeletedBusinessTransaction> Items { get; set; } = new DeletedTransactionList();

    /// <summary>
    /// The bin holds several kinds at once. Without ITypedList, Mono's binding takes the columns'
    /// properties from the first row's class (say DeletedSale), and reading them on a row of
    /// another kind throws; these are the interface's properties, which every row has.
    /// </summary>
    private class DeletedTransactionList : BindingList<IDeletedBusinessTransaction>, ITypedList
    {
        /// <summary>
        /// listAccessors is ignored and the interface's properties are always returned, so each
        /// column's DataPropertyName (TypeName, ID, Party, TotalAmount, DeletedOn, DeletedByName)
        /// has to name a property of IDeletedBusinessTransaction.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[]? listAccessors) =>
            TypeDescriptor.GetProperties(typeof(IDeletedBusinessTransaction));

        public string GetListName(PropertyDescriptor[]? listAccessors) => nameof(IDeletedBusinessTransaction);
    }

    public RecycleBinPage()
    {
        InitializeComponent();
    }

    private void RecycleBinPage_Load(object sender, EventArgs e)
    {
        // ParentForm is read with no null check, so the page must already sit on a form when Load
        // fires.
        dgvBin.BackgroundColor = ParentForm.BackColor;
    }

    /// <summary>
    /// Set by a right click and read by both menu handlers. It is null until the first right click,
    /// and then neither handler does anything. It also stays set after the menu closes, so a later
    /// action applies to the last row right-clicked.
    /// </summary>
    DataGridViewRow? requestedRow;
    private void DgvBin_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
    {
        // Header cells report RowIndex -1, so right-clicking a header opens no menu.
        if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
        {
            var dgv = (DataGridView)sender;
            requestedRow = dgv.Rows[e.RowIndex];
            // MousePosition is in screen coordinates, which is what Show(Point) takes.
            ContextMenuStrip1.Show(MousePosition);
        }
    }

    /// <summary>
    /// Runs only after the user answers Yes. Only the first branch whose class matches the bound
    /// item runs, and it passes the whole object to that repository.
    /// </summary>
    private async void DeleteMenuItem_Click(object? sender, EventArgs e)
    {
        if (MessageBox.Show("Do You Want to Permanently Delete Transaction?", "Galrirex Says:", MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
            // A refusal (only the "Super" role may purge) or a failure comes back as a response
            // with Status false, not as an exception.
            FensatixResponse? response = null;

            if (requestedRow?.DataBoundItem is DeletedSale deletedSale)
            {
                response = await DeletedSaleSqlRepository.DeleteAsync(deletedSale);
                if (response.Status)
                    Items.Remove(deletedSale);
            }

            else if (requestedRow?.DataBoundItem is DeletedReturnsIn deletedReturnIn)
            {
                response = await DeletedReturnsInSqlRepository.DeleteAsync(deletedReturnIn);
                if (response.Status)
                    Items.Remove(deletedReturnIn);
            }

            else if (requestedRow?.DataBoundItem is DeletedPurchase deletedPurchase)
            {
                response = await DeletedPurchaseSqlRepository.DeleteAsync(deletedPurchase);
                if (response.Status)
                    Items.Remove(deletedPurchase);
            }

            else if (requestedRow?.DataBoundItem is DeletedReturnsOut deletedReturnOut)
            {
                response = await DeletedReturnsOutSqlRepository.DeleteAsync(deletedReturnOut);
                if (response.Status)
                    Items.Remove(deletedReturnOut);
            }

            else if (requestedRow?.DataBoundItem is DeletedWriteOff deletedWriteOff)
            {
                response = await DeletedWriteOffSqlRepository.DeleteAsync(deletedWriteOff);
                if (response.Status)
                    Items.Remove(deletedWriteOff);
            }

            else if (requestedRow?.DataBoundItem is DeletedPurchaseOrder deletedPurchaseOrder)
            {
                response = await DeletedPurchaseOrderSqlRepository.DeleteAsync(deletedPurchaseOrder);
                if (response.Status)
                    Items.Remove(deletedPurchaseOrder);
            }

            else if (requestedRow?.DataBoundItem is DeletedInventoryTransfer deletedInventoryTransfer)
            {
                response = await DeletedInventoryTransferSqlRepository.DeleteAsync(deletedInventoryTransfer);
                if (response.Status)
                    Items.Remove(deletedInventoryTransfer);
            }

            // response stays null when no branch matched, and then no message appears. A success
            // is also silent, since its row has already gone.
            if (response is { Status: false })
                MessageBox.Show(response.Response, "Galrirex Says:");
        }
    }
    
    /// <summary>
    /// The database restore is awaited before the row is removed, so if it throws or fails, the
    /// entry stays listed. Each kind is restored through the repository of its own kind. Only a
    /// transaction whose sessionID matches the current session is re-attached to it; others are
    /// restored in storage only.
    /// </summary>
    private async void restoreToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        if (requestedRow?.DataBoundItem is IDeletedBusinessTransaction businessTransaction)
        {
            // The repository is chosen by the item's runtime class and receives only its ID. An
            // unlisted class gets a failure response without any call to storage.
            FensatixResponse response = businessTransaction switch
            {
                DeletedSale => await DeletedSaleSqlRepository.RestoreAsync(businessTransaction.ID),
                DeletedReturnsIn => await DeletedReturnsInSqlRepository.RestoreAsync(businessTransaction.ID),
                DeletedPurchase => await DeletedPurchaseSqlRepository.RestoreAsync(businessTransaction.ID),
                DeletedReturnsOut => await DeletedReturnsOutSqlRepository.RestoreAsync(businessTransaction.ID),
                DeletedWriteOff => await DeletedWriteOffSqlRepository.RestoreAsync(businessTransaction.ID),
                DeletedPurchaseOrder => await DeletedPurchaseOrderSqlRepository.RestoreAsync(businessTransaction.ID),
                DeletedInventoryTransfer => await DeletedInventoryTransferSqlRepository.RestoreAsync(businessTransaction.ID),
                _ => new FensatixResponse(false, "Unknown transaction type")
            };

            // Returning here leaves the row listed, so the user can try again.
            if (!response.Status)
            {
                MessageBox.Show(response.Response, "Galrirex Says:");
                return;
            }

            // The row is removed before re-attaching, so it stays gone from the bin even if
            // AddTransactionAsync below throws.
            Items.Remove(businessTransaction);       
        
            if (businessTransaction is InventoryTransaction transaction && transaction.sessionID == ActivitySession.CurrentSession.ID)
            {
              // It is stored again already. Marked saved, it is only entered into the session's
              // lists; unsaved, AddTransactionAsync would save it a second time.
              transaction.Saved = true;
              await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, transaction);
            }
        }
    }

    /// <summary>
    /// Each repository is awaited in turn, so the grid is grouped by kind in this order: sales,
    /// purchases, returns in, returns out, write-offs, transfers, purchase orders. It always
    /// returns true, and an exception from a repository reaches ReloadDataAsync with the list only
    /// partly filled.
    /// </summary>
    private async Task<bool> LoadDeletedTransactionsAsync()
    {
        // Emptied first, so a second load lists each entry once instead of appending it again.
        Items.Clear();

        foreach (DeletedSale businessTransaction in await DeletedSaleSqlRepository.GetAllAsync())
        {
            Items.Add(businessTransaction);
        }        
        foreach (DeletedPurchase businessTransaction in await DeletedPurchaseSqlRepository.GetAllAsync())
        {
            Items.Add(businessTransaction);
        }        
        foreach (DeletedReturnsIn businessTransaction in await DeletedReturnsInSqlRepository.GetAllAsync())
        {
            Items.Add(businessTransaction);
        }        
        foreach (DeletedReturnsOut businessTransaction in await DeletedReturnsOutSqlRepository.GetAllAsync())
        {
            Items.Add(businessTransaction);
        }        
        foreach (DeletedWriteOff businessTransaction in await DeletedWriteOffSqlRepository.GetAllAsync())
        {
            Items.Add(businessTransaction);
        }        
        foreach (DeletedInventoryTransfer businessTransaction in await DeletedInventoryTransferSqlRepository.GetAllAsync())
        {
            Items.Add(businessTransaction);
        }        
        foreach (DeletedPurchaseOrder businessTransaction in await DeletedPurchaseOrderSqlRepository.GetAllAsync())
        {
            Items.Add(businessTransaction);
        }

        return true;
    }
    
    public override async Task ReloadDataAsync()
    {
        // A call made while a load is running returns at once instead of filling Items twice.
        if (IsBusy) return;
        IsBusy = true;

        await LoadDeletedTransactionsAsync();
        // With auto-generation off, only the six designer columns show, rather than one column per
        // interface property.
        dgvBin.AutoGenerateColumns = false;
        dgvBin.DataSource = Items;

        IsBusy = false;
    }
    
    #region PropertyChanged
    public override event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Equals treats two nulls as equal, so assigning null over null returns false and raises
    /// nothing. Otherwise the value is stored first and the event is raised after, so handlers read
    /// the new value.
    /// </summary>
    protected override bool SetProperty<T>(T value, ref T storage, string propertyName)
    {
        if (Equals(storage, value))
        {
            return false;
        }

        storage = value;
        NotifyPropertyChanged(propertyName);

        return true;
    }
    /// <summary>
    /// CallerMemberName supplies the calling property's name when none is passed.
    /// </summary>
    protected override void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    } 
    #endregion

    private void dgvBin_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
        // A null value stays null, and any other value shows as its ToString text.
        e.Value = e.Value?.ToString(); //Let ToString  Handle Everything for Me
    }

    #region Designer
    private IContainer? components;
    internal TableLayoutPanel TableLayoutPanel3;
    internal DataGridView dgvBin;
    internal ContextMenuStrip ContextMenuStrip1;
    internal ToolStripMenuItem DeleteMenuItem;
    private ToolStripMenuItem restoreToolStripMenuItem;
    private DataGridViewTextBoxColumn TypeColumn;
    private DataGridViewTextBoxColumn IDColumn;
    private DataGridViewTextBoxColumn PartyColumn;
    private DataGridViewTextBoxColumn AmountColumn;
    private DataGridViewTextBoxColumn DateColumn;
    private DataGridViewTextBoxColumn DeletedByColumn;

    /// <summary>
    /// components owns the context menu, so disposing it frees the menu. The grid and panel are in
    /// Controls and are left to base.Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The layout here is fixed: the grid fills the one cell of the panel, is read-only, and hides
    /// row headers and the new-row line. The handlers for formatting, right clicks and both menu
    /// items are wired here.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        TableLayoutPanel3 = new TableLayoutPanel();
        dgvBin = new DataGridView();
        TypeColumn = new DataGridViewTextBoxColumn();
        IDColumn = new DataGridViewTextBoxColumn();
        PartyColumn = new DataGridViewTextBoxColumn();
        AmountColumn = new DataGridViewTextBoxColumn();
        DateColumn = new DataGridViewTextBoxColumn();
        DeletedByColumn = new DataGridViewTextBoxColumn();
        ContextMenuStrip1 = new ContextMenuStrip(components);
        DeleteMenuItem = new ToolStripMenuItem();
        restoreToolStripMenuItem = new ToolStripMenuItem();
        TableLayoutPanel3.SuspendLayout();
        ((ISupportInitialize)dgvBin).BeginInit();
        ContextMenuStrip1.SuspendLayout();
        SuspendLayout();
        // 
        // TableLayoutPanel3
        // 
        TableLayoutPanel3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        TableLayoutPanel3.ColumnCount = 1;
        TableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        TableLayoutPanel3.Controls.Add(dgvBin, 0, 0);
        TableLayoutPanel3.Location = new Point(15, 63);
        TableLayoutPanel3.Margin = new Padding(4, 3, 4, 3);
        TableLayoutPanel3.Name = "TableLayoutPanel3";
        TableLayoutPanel3.RowCount = 1;
        TableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        TableLayoutPanel3.Size = new Size(787, 418);
        TableLayoutPanel3.TabIndex = 3;
        // 
        // dgvBin
        // 
        dgvBin.AllowUserToAddRows = false;
        dgvBin.AllowUserToDeleteRows = false;
        dgvBin.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dgvBin.BorderStyle = BorderStyle.None;
        dgvBin.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvBin.Columns.AddRange(new DataGridViewColumn[] { TypeColumn, IDColumn, PartyColumn, AmountColumn, DateColumn, DeletedByColumn });
        dgvBin.Dock = DockStyle.Fill;
        dgvBin.Location = new Point(4, 3);
        dgvBin.Margin = new Padding(4, 3, 4, 3);
        dgvBin.Name = "dgvBin";
        dgvBin.ReadOnly = true;
        dgvBin.RowHeadersVisible = false;
        dgvBin.Size = new Size(779, 412);
        dgvBin.TabIndex = 0;
        dgvBin.CellFormatting += dgvBin_CellFormatting;
        dgvBin.CellMouseUp += DgvBin_CellMouseUp;
        // 
        // TypeColumn
        // 
        TypeColumn.DataPropertyName = "TypeName";
        TypeColumn.HeaderText = "Type";
        TypeColumn.Name = "TypeColumn";
        TypeColumn.ReadOnly = true;
        // 
        // IDColumn
        // 
        IDColumn.DataPropertyName = "ID";
        IDColumn.HeaderText = "ID";
        IDColumn.Name = "IDColumn";
        IDColumn.ReadOnly = true;
        // 
        // PartyColumn
        // 
        PartyColumn.DataPropertyName = "Party";
        PartyColumn.HeaderText = "Party";
        PartyColumn.Name = "PartyColumn";
        PartyColumn.ReadOnly = true;
        // 
        // AmountColumn
        // 
        AmountColumn.DataPropertyName = "TotalAmount";
        AmountColumn.HeaderText = "Amount";
        AmountColumn.Name = "AmountColumn";
        AmountColumn.ReadOnly = true;
        // 
        // DateColumn
        // 
        DateColumn.DataPropertyName = "DeletedOn";
        DateColumn.HeaderText = "Deleted On";
        DateColumn.Name = "DateColumn";
        DateColumn.ReadOnly = true;
        // 
        // DeletedByColumn
        // 
        DeletedByColumn.DataPropertyName = "DeletedByName";
        DeletedByColumn.HeaderText = "Deleted By";
        DeletedByColumn.Name = "DeletedByColumn";
        DeletedByColumn.ReadOnly = true;
        // 
        // ContextMenuStrip1
        // 
        ContextMenuStrip1.Items.AddRange(new ToolStripItem[] { DeleteMenuItem, restoreToolStripMenuItem });
        ContextMenuStrip1.Name = "ContextMenuStrip1";
        ContextMenuStrip1.Size = new Size(114, 48);
        // 
        // DeleteMenuItem
        // 
        DeleteMenuItem.Name = "DeleteMenuItem";
        DeleteMenuItem.Size = new Size(113, 22);
        DeleteMenuItem.Text = "Delete";
        DeleteMenuItem.Click += DeleteMenuItem_Click;
        // 
        // restoreToolStripMenuItem
        // 
        restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
        restoreToolStripMenuItem.Size = new Size(113, 22);
        restoreToolStripMenuItem.Text = "Restore";
        restoreToolStripMenuItem.Click += restoreToolStripMenuItem_Click;
        // 
        // RecycleBinPage
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(TableLayoutPanel3);
        Name = "RecycleBinPage";
        Size = new Size(816, 489);
        Load += RecycleBinPage_Load;
        TableLayoutPanel3.ResumeLayout(false);
        ((ISupportInitialize)dgvBin).EndInit();
        ContextMenuStrip1.ResumeLayout(false);
        ResumeLayout(false);
    }
    #endregion
}
