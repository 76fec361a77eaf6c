/*
 * One batch of a product at one location, with its shelf, dates, costs, prices and quantity on
 * hand. Name, Description, Barcode and Group are read through the product each time, so the
 * product must not be null, and a renamed product shows at once in every batch. The quantity moves
 * through RaiseQuantityOnHand and CutQuantityOnHand, both by way of the QuantityOnHand setter.
 */
using System;

namespace Fensatix.Core;

/// <summary>
/// A batch of a product held at a location: what the carts sell, buy and move. Name, barcode and
/// group come from the product.
/// </summary>
public class Inventory : NamedBusinessObject, ISaleable
{
    protected Product product;
    protected IBusinessLocation location;
    protected string shelf;
    protected string batchNo;
    protected DateTime manufacturingDate;
    protected DateTime expiryDate;
    protected DateTime lastUsed;
    protected decimal unitCost, unitPrice, wholesalePrice, markUp, quantityOnHand;
    protected string unitOfSale;
    protected int usageIndex;

    public Inventory(Product product, int createdBy, IBusinessLocation location, string shelf)
    {
        this.product = product;
        associatedUser = createdBy;
        this.location = location;
        this.shelf = shelf;
    }

    public Product Product { get => product; set => SetProperty(value, ref product); }
    public IBusinessLocation Location { get => location; set => SetProperty(value, ref location); }
    public string Shelf { get => shelf; set => SetProperty(value, ref shelf); }
    public string BatchNo { get => batchNo; set => SetProperty(value, ref batchNo); }
    public DateTime ManufacturingDate { get => manufacturingDate; set => SetProperty(value, ref manufacturingDate); }
    public DateTime ExpiryDate { get => expiryDate; set => SetProperty(value, ref expiryDate); }
    public DateTime LastUsed { get => lastUsed; set => SetProperty(value, ref lastUsed); }
    public decimal UnitCost { get => unitCost; set => SetProperty(value, ref unitCost); }
    public decimal UnitPrice { get => unitPrice; set => SetProperty(value, ref unitPrice); }
    public decimal WholesalePrice { get => wholesalePrice; set => SetProperty(value, ref wholesalePrice); }
    public decimal MarkUp { get => markUp; set => SetProperty(value, ref markUp); }
    public decimal QuantityOnHand { get => quantityOnHand; set => SetProperty(value, ref quantityOnHand); }
    public string UnitOfSale { get => unitOfSale; set => SetProperty(value, ref unitOfSale); }
    public int UsageIndex { get => usageIndex; set => SetProperty(value, ref usageIndex); }

    public override string Name => product.Name;
    public string Barcode => product.Barcode;
    public string Group => product.Group;
    public string Description => product.Name;

    /// <summary>
    /// Both values multiply the current quantity by the unit cost or the unit price: 12 on hand at
    /// a cost of 2.50 gives 30.00.
    /// </summary>
    public decimal TotalValueAtCost => quantityOnHand * unitCost;
    public decimal TotalValueAtSale => quantityOnHand * unitPrice;

    public bool RaiseQuantityOnHand(decimal quantityToAdd)
    {
        // Writes through the QuantityOnHand setter rather than the field, so the same path runs as
        // for any other edit; the result is true in every case.
        QuantityOnHand += quantityToAdd;
        return true;
    }

    public bool CutQuantityOnHand(decimal quantityToRemove)
    {
        QuantityOnHand -= quantityToRemove;
        return true;
    }

    public Inventory ShallowCopy()
    {
        // MemberwiseClone shares the product and location with the original, so only this batch's
        // own numbers and text are independent in the copy.
        return (Inventory)MemberwiseClone();
    }

    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        // format and formatProvider are not used; the result is the plain ToString.
        return ToString();
    }
}
