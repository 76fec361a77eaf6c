/*
 * A cart line pairing a saleable item with quantity, unit price, unit cost and discount settings;
 * its line total, total cost and total discount are read-only.
 */
using System;
using System.ComponentModel;

namespace Fensatix.Core
{
    public interface ICartItem : INotifyPropertyChanged, IEquatable<ICartItem>
    {
        ISaleable Item { get; set; }

        decimal Quantity { get; set; }

        decimal UnitPrice { get; set; }

        decimal UnitCost { get; set; }

        DiscountType DiscountType { get; set; }

        decimal DiscountAmount { get; set; }

        decimal LineTotal { get; }

        decimal TotalCost { get; }

        decimal TotalDiscount { get; }

    }
}
