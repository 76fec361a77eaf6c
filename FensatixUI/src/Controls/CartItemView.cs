using System.ComponentModel;
using Fensatix.Core;

namespace FensatixUI.Controls;

/// <summary>
/// One line of a cart: the item, its quantity, the unit price, the line total and a button that
/// takes the line out of the cart panel (the screen's ControlRemoved handler then drops it from the
/// transaction). The quantity changes only through the screen, which checks stock: a further pick
/// of the item merges into the line, and removing the line gives its quantity back. The price boxes
/// write straight to the CartItem, and changes made to the CartItem elsewhere (a merged add,
/// wholesale repricing) are shown again.
/// </summary>
public class CartItemView : UserControl
{
    protected readonly TableLayoutPanel LinePanel = new() { Dock = DockStyle.Fill, RowCount = 1 };
    private readonly Label NameLabel = new() { Dock = DockStyle.Fill, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft };
    private readonly Label QuantityLabel = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight };
    private readonly Label PriceLabel = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight };
    private readonly Label TotalLabel = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight };
    internal readonly Button RemoveButton = new() { Dock = DockStyle.Fill, Text = "X" };

    public CartItem CartItem { get; }

    public CartItemView(CartItem cartItem) : this(cartItem, false)
    {
    }

    /// <summary>
    /// With editable prices, the unit cost and unit price are boxes and the total is the line's
    /// total cost; otherwise the price is shown and the total is the line total.
    /// </summary>
    protected CartItemView(CartItem cartItem, bool editablePrices)
    {
        CartItem = cartItem;
        Height = 32;
        Margin = new Padding(0, 0, 0, 2);
        BorderStyle = BorderStyle.FixedSingle;

        var cells = new List<(Control control, ColumnStyle style)>
        {
            (NameLabel, new ColumnStyle(SizeType.Percent, 100F)),
            (QuantityLabel, new ColumnStyle(SizeType.Absolute, 70F)),
        };
        if (editablePrices)
        {
            cells.Add((UnitCostNumericUpDown = NewMoneyBox(), new ColumnStyle(SizeType.Absolute, 90F)));
            cells.Add((UnitPriceNumericUpDown = NewMoneyBox(), new ColumnStyle(SizeType.Absolute, 90F)));
        }
        else
        {
            cells.Add((PriceLabel, new ColumnStyle(SizeType.Absolute, 80F)));
        }
        cells.Add((TotalLabel, new ColumnStyle(SizeType.Absolute, 90F)));
        cells.Add((RemoveButton, new ColumnStyle(SizeType.Absolute, 30F)));

        LinePanel.ColumnCount = cells.Count;
        for (int i = 0; i < cells.Count; i++)
        {
            LinePanel.ColumnStyles.Add(cells[i].style);
            LinePanel.Controls.Add(cells[i].control, i, 0);
        }
        Controls.Add(LinePanel);

        NameLabel.Text = cartItem.Item.Name;
        ShowLine();
        if (UnitCostNumericUpDown is not null && UnitPriceNumericUpDown is not null)
        {
            UnitCostNumericUpDown.ValueChanged += (_, _) => CartItem.UnitCost = UnitCostNumericUpDown.Value;
            UnitPriceNumericUpDown.ValueChanged += (_, _) => CartItem.UnitPrice = UnitPriceNumericUpDown.Value;
        }
        CartItem.PropertyChanged += CartItem_PropertyChanged;
        RemoveButton.Click += (_, _) => Parent?.Controls.Remove(this);
    }

    internal NumericUpDown? UnitCostNumericUpDown { get; }
    internal NumericUpDown? UnitPriceNumericUpDown { get; }

    private void CartItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        ShowLine();
    }

    /// <summary>
    /// Setting a box to the value it already has raises nothing, so showing the line does not
    /// write back to it.
    /// </summary>
    private void ShowLine()
    {
        QuantityLabel.Text = CartItem.Quantity.ToString("0.##");
        if (UnitCostNumericUpDown is not null && UnitPriceNumericUpDown is not null)
        {
            UnitCostNumericUpDown.Value = CartItem.UnitCost;
            UnitPriceNumericUpDown.Value = CartItem.UnitPrice;
            TotalLabel.Text = CartItem.TotalCost.ToString("N2");
        }
        else
        {
            PriceLabel.Text = CartItem.UnitPrice.ToString("N2");
            TotalLabel.Text = CartItem.LineTotal.ToString("N2");
        }
    }

    private static NumericUpDown NewMoneyBox() => new()
    {
        Dock = DockStyle.Fill,
        DecimalPlaces = 2,
        Maximum = 1000000000M,
        ThousandsSeparator = true,
    };
}
