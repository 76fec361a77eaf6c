/*
 * Describes an item that can be sold, combining naming, formatting and change notification with
 * prices, stock quantity, expiry date and two quantity-adjusting methods that each return a bool.
 */
using Fensatix.Core;
using System.ComponentModel;

namespace Fensatix.Core;

public interface ISaleable : IBusinessObject, INotifyPropertyChanged, INamedBusinessObject, IFormattable
{
    string Barcode { get; }
    decimal UnitPrice { get; set; }
    decimal WholesalePrice { get; }
    decimal UnitCost { get; set; }
    string UnitOfSale { get; set; }
    decimal QuantityOnHand { get; set; }
    DateTime ExpiryDate { get; set; }
    string Group { get; }
    string Description { get; }
    int UsageIndex { get; }
    bool RaiseQuantityOnHand(decimal quantityToAdd);
    bool CutQuantityOnHand(decimal quantityToRemove);
}
