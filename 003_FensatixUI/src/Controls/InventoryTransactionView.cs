using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace FensatixUI.Controls;

/// <summary>
/// One inventory transaction shown read-only: its header, its party, its cart lines and its totals.
/// Sales and returns inwards total on the lines' prices and every other kind on their costs, so the
/// lines show whichever their kind totals on and add up to the total below them.
/// </summary>
public class InventoryTransactionView : UserControl
{
    private readonly InventoryTransaction transaction;
    private readonly bool atPrice;

    private TableLayoutPanel TableLayoutPanel1;
    private DataGridView LinesDgv;

    public InventoryTransactionView(InventoryTransaction transaction)
    {
        this.transaction = transaction;
        atPrice = transaction is Sale || transaction is ReturnsIn;
        InitializeComponent();
        ShowTransaction();
    }

    private void ShowTransaction()
    {
        AddRow("Type", transaction.TypeInfo?.FullyQualifiedName ?? transaction.TypeName);
        AddRow("Number", transaction.ID.ToString());
        AddRow("Date", transaction.TransactionDate.ToString("G"));
        AddRow("Department", transaction.Location?.Name);
        AddRow("User", ApplicationUserSqlRepository.AllById.TryGetValue(transaction.AssociatedUser, out var user) ? user.Name : null);
        AddRow("Status", transaction.TransactionStatus);
        AddRow("Party", transaction.Party?.Name);
        if (!string.IsNullOrWhiteSpace(transaction.Note))
            AddRow("Note", transaction.Note);

        // The lines take all the height the header and totals leave.
        int row = TableLayoutPanel1.RowCount++;
        TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        TableLayoutPanel1.Controls.Add(LinesDgv, 0, row);
        TableLayoutPanel1.SetColumnSpan(LinesDgv, 2);

        LinesDgv.Columns[2].HeaderText = atPrice ? "Unit Price" : "Unit Cost";
        foreach (ICartItem line in transaction.CartItems)
        {
            LinesDgv.Rows.Add(line.Item?.Name,
                line.Quantity.ToString("N2"),
                (atPrice ? line.UnitPrice : line.UnitCost).ToString("N2"),
                (atPrice ? line.LineTotal : line.TotalCost).ToString("N2"));
        }

        AddRow("Other Charges", transaction.OtherCharges.ToString("N2"));
        AddRow("Discount", transaction.Discount.ToString("N2"));
        AddRow("Total", transaction.TotalAmount.ToString("N2"), true);
    }

    /// <summary>
    /// Adds a caption and its value as the next row; a null value shows as blank.
    /// </summary>
    private void AddRow(string caption, string? value, bool large = false)
    {
        int row = TableLayoutPanel1.RowCount++;
        TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        TableLayoutPanel1.Controls.Add(new Label
        {
            AutoSize = true,
            Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold),
            ForeColor = Color.Maroon,
            Margin = new Padding(4, 3, 4, 3),
            Text = caption + ":"
        }, 0, row);
        TableLayoutPanel1.Controls.Add(new Label
        {
            AutoSize = true,
            Font = large ? new Font("Microsoft Sans Serif", 12F, FontStyle.Bold) : new Font("Microsoft Sans Serif", 8.25F),
            Margin = new Padding(4, 3, 4, 3),
            MaximumSize = new Size(420, 0),
            Text = value ?? ""
        }, 1, row);
    }

    private void InitializeComponent()
    {
        TableLayoutPanel1 = new TableLayoutPanel();
        LinesDgv = new DataGridView();
        ((System.ComponentModel.ISupportInitialize)LinesDgv).BeginInit();
        SuspendLayout();
        // 
        // TableLayoutPanel1
        // 
        TableLayoutPanel1.ColumnCount = 2;
        TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        TableLayoutPanel1.Dock = DockStyle.Fill;
        TableLayoutPanel1.Name = "TableLayoutPanel1";
        TableLayoutPanel1.Padding = new Padding(8);
        TableLayoutPanel1.RowCount = 0;
        // 
        // LinesDgv
        // 
        LinesDgv.AllowUserToAddRows = false;
        LinesDgv.AllowUserToDeleteRows = false;
        LinesDgv.AllowUserToResizeRows = false;
        LinesDgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        LinesDgv.BackgroundColor = SystemColors.Control;
        LinesDgv.BorderStyle = BorderStyle.None;
        LinesDgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        LinesDgv.Columns.Add("ItemColumn", "Item");
        LinesDgv.Columns.Add("QuantityColumn", "Quantity");
        LinesDgv.Columns.Add("UnitPriceColumn", "Unit Price");
        LinesDgv.Columns.Add("LineTotalColumn", "Line Total");
        LinesDgv.Columns[0].FillWeight = 250F;
        for (int i = 1; i < LinesDgv.Columns.Count; i++)
            LinesDgv.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        LinesDgv.Dock = DockStyle.Fill;
        LinesDgv.Name = "LinesDgv";
        LinesDgv.ReadOnly = true;
        LinesDgv.RowHeadersVisible = false;
        LinesDgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        // 
        // InventoryTransactionView
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(TableLayoutPanel1);
        // Fills the host form, whose client area is a little smaller than the size it is given.
        Dock = DockStyle.Fill;
        Name = "InventoryTransactionView";
        Size = new Size(560, 480);
        ((System.ComponentModel.ISupportInitialize)LinesDgv).EndInit();
        ResumeLayout(false);
    }
}
