/*
 * A cart line that pairs a saleable item with a quantity and a discount, plus unit price and cost
 * copied from the item at construction. LineTotal, TotalCost and TotalDiscount are worked out
 * again on every read. Each setter raises PropertyChanged only when the value actually changes.
 * The instance subscribes to its own event, so edits to the inputs also announce the dependent
 * totals. Equality and hashing follow the item's ID only.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fensatix.Core;

public class CartItem : ICartItem,IEquatable<CartItem>
{
    private ISaleable item;
    public ISaleable Item
    {
        get => item;
        set
        {
            // Interface-typed operands compare by reference here, so a different instance with the
            // same ID still replaces the item and notifies. UnitPrice and UnitCost are not re-read
            // from the new item.
            if( item == value )
            {
                return;
            }
            item = value; NotifyPropertyChanged("Item");
        }
    }

    private decimal quantity = 0;
    /// <summary>
    /// the number of items of the same <see cref="Item"/>
    /// </summary>
    public decimal Quantity
    {
        get => quantity;
        set
        {
            if( quantity == value )
                return;
            quantity = value;
            NotifyPropertyChanged("Quantity");
        }
    }
    /// <summary>
    /// How to interpret <see cref="DiscountAmount"/>
    /// </summary>
    private DiscountType discounttype;
    public DiscountType DiscountType
    {
        get => discounttype;
        set
        {
            if( discounttype == value )
                return;
            discounttype = value;
            NotifyPropertyChanged("DiscountType");
        }
    }
    /// <summary>
    /// The discount to give to <see cref="Item"/>
    /// </summary>
    private decimal discountamount;
    public decimal DiscountAmount
    {
        get => discountamount;
        set
        {
            if( discountamount == value )
                return;
            discountamount = value;
            NotifyPropertyChanged("DiscountAmount");
        }
    }
    private decimal unitPrice;
    public decimal UnitPrice
    {
        get => unitPrice;
        set
        {
            if( unitPrice == value )
                return;
            unitPrice = value;
            NotifyPropertyChanged("UnitPrice");
        }
    }
    private decimal unitCost;
    public decimal UnitCost
    {
        get => unitCost;
        set
        {
            if( unitCost == value )
                return;
            unitCost = value;
            NotifyPropertyChanged("UnitCost");
        }
    }
    /// <summary>
    /// Amount treats DiscountAmount as a flat sum off the whole line. Any other DiscountType treats
    /// it as a percent of Quantity × UnitPrice: 10 with quantity 3 at 20 gives 10 × 60 / 100 = 6.
    /// </summary>
    public decimal TotalDiscount
    {
        get
        {
            if( DiscountType == DiscountType.Amount ) //net amount off
            {
                return DiscountAmount;
            }
            else
            {
                return DiscountAmount * (Quantity * unitPrice) / 100;
            }
        }
    }
    public decimal LineTotal
    {
        get
        {// when discount amount is nothing
            // A zero discount returns the gross line value whatever the DiscountType. With
            // quantity 2 at 50, Amount 10 gives 100 − 10 = 90, and a 10 percent discount also
            // gives 100 − 10 = 90.
            if( discountamount == 0.0m )
                return quantity * unitPrice;
            else // when the discount amount is something
            {
                if( discounttype == DiscountType.Amount ) //net amount off
                {
                    return (quantity * unitPrice) - DiscountAmount;
                }
                else
                {
                    return (quantity * unitPrice) - (DiscountAmount * (Quantity * unitPrice)) / 100;
                }
            }
        }
    }

    /// <summary>
    /// The discount is applied to cost the same way it is applied to price. A flat Amount is
    /// subtracted from the cost as is. A percent is taken of Quantity × UnitCost: 5 percent of 2 ×
    /// 30 gives 60 − 3 = 57.
    /// </summary>
    public decimal TotalCost
    {
        get
        {
            if( discountamount == 0.0m )
                return Quantity * unitCost;
            else
            {
                if( discounttype == DiscountType.Amount ) //net amount off
                {
                    return Quantity * unitCost - DiscountAmount;
                }
                else
                {
                    return (quantity * unitCost) - (DiscountAmount * (Quantity * unitCost)) / 100;
                }
            }
        }
    }

    public CartItem(ISaleable item, decimal qty = 1, DiscountType discountType = DiscountType.Amount, decimal discountAmount = 0.0m)
    {
        // Fields are written directly, and no handler is attached yet, so construction raises no
        // events. The item must be non-null because its prices are read here.
        this.item = item;
        discounttype = discountType;
        discountamount = discountAmount;
        unitPrice = item.UnitPrice;
        unitCost = item.UnitCost;
        Quantity = qty;
        // Subscribing last keeps construction silent. From now on, changes to the inputs are
        // routed to the dependent-total notifications.
        this.PropertyChanged += CartItem_PropertyChanged;
    }

    /// <summary>
    /// The LineTotal and TotalCost notifications raised here re-enter this handler but match no
    /// branch, so the recursion stops after one level.
    /// </summary>
    private void CartItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if( e.PropertyName == "Quantity"
            || e.PropertyName == "DiscountAmount"
            || e.PropertyName == "DiscountType" )
        {
            NotifyPropertyChanged("LineTotal");
            NotifyPropertyChanged("TotalCost");
        }
        if( e.PropertyName == "UnitPrice" )
        {
            NotifyPropertyChanged("LineTotal");
        }
        if( e.PropertyName == "UnitCost" )
        {
            NotifyPropertyChanged("TotalCost");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
	private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
    #region IEquatable<CartItem> Implementation
    public bool Equals(CartItem other)
    {
        // Only the runtime type and the item IDs are compared; quantity, discount and prices are
        // ignored. Both carts must hold a non-null Item.
        return other != null && other.GetType() == this.GetType() && this.Item.ID == other.Item.ID;
	}
	public bool Equals(ICartItem other)
	{
		return other != null && other.GetType() == this.GetType() && this.Item.ID == other.Item.ID;
	}

	public override bool Equals(object obj)
    {
        CartItem val = obj as CartItem;
        return val != null && Equals(val);
    }

    /// <summary>
    /// Hashes on the item ID alone, which keeps it consistent with Equals for lines holding the
    /// same item.
    /// </summary>
    public override int GetHashCode()
    {
        return item.ID.GetHashCode();
    }
    #endregion
    public override string ToString()
    {
        return item.Name;
    }
}
