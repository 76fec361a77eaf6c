/*
 * Models a store receipt voucher: stock received at this transaction's location from a source
 * given as free text, so the receiving Location is its Party. It follows the issue voucher, except
 * that every total sums each line's TotalCost rather than its LineTotal. Three handlers keep
 * TotalAmount current: the voucher's own Discount and OtherCharges changes, changes to the cart
 * collection, and edits to any hooked line.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace Fensatix.Core;

public class SRV : InventoryTransaction
{
    protected string? source;
    protected InvoiceStatus invoiceStatus = InvoiceStatus.Unpaid;
    private int localID;

    public int LocalID { get => localID; set => SetProperty(value, ref localID, "LocalID"); }

    public string? Source { get => source; set => SetProperty(value, ref source, "Source"); }
    public override INamedBusinessObject? Party => Location;
    public InvoiceStatus Status
    {
        get => invoiceStatus;
        set => SetProperty(value, ref invoiceStatus, "Status");
    }

    public override string TypeName => typeInfo.ShortName;
    public override bool IsPending => invoiceStatus == InvoiceStatus.Unpaid;
    public override string TransactionStatus => "";

    public SRV(string source, int createdBy, IBusinessLocation location)
    {
        typeInfo = new(
            typeName: "Store Receipt Voucher",
            shortName: "Store Receipt Voucher",
            abbreviation: "SRV"
        );
        this.source = source;
        associatedUser = createdBy;
        this.location = location;
        sessionID = ActivitySession.CurrentSession.ID;
        TransactionDate = DateTime.Now;
        CartItems.CollectionChanged += Cartitems_CollectionChanged;
        PropertyChanged += SRV_PropertyChanged;
    }

    /// <summary>
    /// Uses the same formula as the other two handlers: lines costing 30 and 70 with OtherCharges 5
    /// and Discount 10 give a TotalAmount of 95.
    /// </summary>
    private void SRV_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Discount" || e.PropertyName == "OtherCharges")
        {
            TotalAmount = cartitems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }
    }

    public SRV DeepCopy()
    {
        SRV copy = (SRV)MemberwiseClone();
        copy.PropertyChanged -= SRV_PropertyChanged;
        copy.PropertyChanged += copy.SRV_PropertyChanged;
        // Lines are rebuilt with both UnitPrice and UnitCost carried over, since totals here
        // depend on cost.
        copy.CartItems = new(
            CartItems.Select(x => new CartItem(x.Item, x.Quantity, x.DiscountType, x.DiscountAmount)
            {
                UnitPrice = x.UnitPrice, UnitCost = x.UnitCost
            }).ToList()
        );
        return copy;
    }

    /// <summary>
    /// Only Add actions hook the new lines, so later edits to them re-total the voucher; every
    /// collection change, removals included, recomputes TotalAmount.
    /// </summary>
    public override void Cartitems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not null && e.Action == NotifyCollectionChangedAction.Add)
        {
            foreach (CartItem item in e.NewItems)
            {
                item.PropertyChanged += CartItem_PropertyChanged;
            }
        }

        TotalAmount = cartitems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
    }
    /// <summary>
    /// Fires for any property of a hooked line, not just cost fields, and recomputes the whole
    /// total each time.
    /// </summary>
    public override void CartItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        TotalAmount = cartitems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
    }
}
