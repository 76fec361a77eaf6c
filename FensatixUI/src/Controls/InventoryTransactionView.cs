using Fensatix.Core;

namespace FensatixUI.Controls;

/// <summary>
/// One inventory transaction shown read-only: its header, its party, its cart lines and its totals.
/// Sales and returns inwards total on the lines' prices and every other kind on their costs, so the
/// lines show whichever their kind totals on and add up to the total below them.
/// </summary>
public class InventoryTransactionView : TransactionView
{
    private readonly DataGridView LinesDgv = new()
    {
        AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
        AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = SystemColors.Control,
        BorderStyle = BorderStyle.None, ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
        Dock = DockStyle.Fill, Name = "LinesDgv", ReadOnly = true, RowHeadersVisible = false,
        SelectionMode = DataGridViewSelectionMode.FullRowSelect
    };

    public InventoryTransactionView(InventoryTransaction transaction) : base(transaction, new Size(560, 480))
    {
        bool atPrice = transaction is Sale || transaction is ReturnsIn;
        if (!string.IsNullOrWhiteSpace(transaction.Note))
            AddRow("Note", transaction.Note);

        LinesDgv.Columns.Add("ItemColumn", "Item");
        LinesDgv.Columns.Add("QuantityColumn", "Quantity");
        LinesDgv.Columns.Add("UnitPriceColumn", atPrice ? "Unit Price" : "Unit Cost");
        LinesDgv.Columns.Add("LineTotalColumn", "Line Total");
        LinesDgv.Columns[0].FillWeight = 250F;
        for (int i = 1; i < LinesDgv.Columns.Count; i++)
            LinesDgv.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        // The lines take all the height the header and totals leave.
        TableLayoutPanel1.Controls.Add(LinesDgv, 0, AddFillRow());
        TableLayoutPanel1.SetColumnSpan(LinesDgv, 2);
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
}
