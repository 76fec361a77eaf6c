using Fensatix.Core;

namespace FensatixUI.Controls;

/// <summary>
/// A cart line whose unit cost and unit price can be edited, for the
/// screens that buy, order, receive or move stock. Its total is the line's total cost.
/// </summary>
public class PurchaseItemView : CartItemView
{
    public PurchaseItemView(CartItem cartItem) : base(cartItem, true)
    {
    }
}
