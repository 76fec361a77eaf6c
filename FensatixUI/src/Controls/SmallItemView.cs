using System.ComponentModel;
using Fensatix.Core;

namespace FensatixUI.Controls;

/// <summary>
/// One tile of the cart screens' item list: the item's name, its price and, when asked for, its
/// quantity on hand. Clicking the tile raises AddToCart and gives it the focus, so its KeyDown
/// carries the screen's shortcuts.
/// </summary>
public class SmallItemView : UserControl
{
    private readonly Label NameLabel = new() { Dock = DockStyle.Fill, AutoEllipsis = true };
    private readonly Label PriceLabel = new() { Dock = DockStyle.Bottom, Height = 17 };
    private readonly Label QuantityLabel = new() { Dock = DockStyle.Bottom, Height = 17 };

    public ISaleable Item { get; private set; } = null!;

    public event EventHandler? AddToCart;

    public SmallItemView(ISaleable item, bool showQuantity)
    {
        Size = new Size(150, 70);
        Margin = new Padding(3);
        BorderStyle = BorderStyle.FixedSingle;
        Cursor = Cursors.Hand;
        QuantityLabel.Visible = showQuantity;
        Controls.Add(NameLabel);
        Controls.Add(PriceLabel);
        Controls.Add(QuantityLabel);
        foreach (Control control in Controls)
        {
            control.Click += Tile_Click;
        }
        Click += Tile_Click;
        SetItem(item);
    }

    /// <summary>
    /// Shows another object for the tile's item, e.g. the one a reload of the caches made. The
    /// quantity shown follows the item's QuantityOnHand from then on.
    /// </summary>
    public void SetItem(ISaleable item)
    {
        if (Item is not null)
        {
            Item.PropertyChanged -= Item_PropertyChanged;
        }
        Item = item;
        Item.PropertyChanged += Item_PropertyChanged;
        NameLabel.Text = item.Name;
        PriceLabel.Text = item.UnitPrice.ToString("N2");
        SetActualQuantity(item.QuantityOnHand);
    }

    public void SetActualQuantity(decimal quantity)
    {
        QuantityLabel.Text = $"On hand: {quantity:0.##}";
    }

    private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ISaleable.QuantityOnHand))
        {
            SetActualQuantity(Item.QuantityOnHand);
        }
        else if (e.PropertyName == nameof(ISaleable.UnitPrice))
        {
            PriceLabel.Text = Item.UnitPrice.ToString("N2");
        }
    }

    private void Tile_Click(object? sender, EventArgs e)
    {
        Focus();
        AddToCart?.Invoke(this, EventArgs.Empty);
    }
}
