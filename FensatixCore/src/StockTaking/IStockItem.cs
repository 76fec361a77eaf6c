/*
 * A counted entry for an inventory item: quantity, expiry, cost and selling prices, who counted
 * it, read-only totals, equality and change notification.
 */
using Fensatix.Core;
using System.ComponentModel;

namespace Fensatix.Core.StockTaking;

public interface IStockItem : IEquatable<IStockItem>, INotifyPropertyChanged
{
    Inventory InventoryItem { get; set; }
    decimal Quantity { get; set; }
    DateTime ExpiryDate { get; set; }
    decimal CostPrice { get; set; }
    decimal SellingPrice { get; set; }
    IApplicationUser CountedBy { get; set; }
    decimal TotalPrice { get; }
    decimal TotalCost { get; }

}
