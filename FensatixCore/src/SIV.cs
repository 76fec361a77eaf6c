/*
 * Models a store issue voucher that sends stock from this transaction's location to a destination,
 * which is also its Party. The constructor records the creator, the current activity session and
 * the time. It then hooks cart and property changes so that TotalAmount stays equal to the line
 * totals plus OtherCharges minus Discount. The voucher counts as pending while its status is
 * Unpaid.
 */
using System.ComponentModel;
using System.Linq;

namespace Fensatix.Core;

public class SIV : InventoryTransaction
{
    protected IBusinessLocation? destination;
    protected InvoiceStatus invoiceStatus
        = InvoiceStatus.Unpaid;

    private int localID;

    public int LocalID { get => localID; set => SetProperty(value, ref localID, "LocalID"); }

    public IBusinessLocation? Destination { get => destination; set => SetProperty(value, ref destination, "Destination"); }
    public override INamedBusinessObject? Party => destination;

    public InvoiceStatus Status
    {
        get => invoiceStatus;
        set => SetProperty(value, ref invoiceStatus, "Status");
    }

    public override string TypeName => typeInfo.ShortName;
    public override bool IsPending => invoiceStatus == InvoiceStatus.Unpaid;
    public override string TransactionStatus => "";

    public SIV(IBusinessLocation destination, int createdBy, IBusinessLocation location)
    {
        typeInfo = new(
            typeName: "Store Issue Voucher",
            shortName: "Store Issue Voucher",
            abbreviation: "SIV"
        );
        this.destination = destination;
        associatedUser = createdBy;
        this.location = location;
        sessionID = ActivitySession.CurrentSession.ID;
        TransactionDate = DateTime.Now;
        CartItems.CollectionChanged += Cartitems_CollectionChanged;
        PropertyChanged += SIV_PropertyChanged;
    }

    private void SIV_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // TotalAmount is outside this filter, so its own change notice does not loop back here.
        // Example: lines of 40 and 60 with OtherCharges 5 and Discount 10 give 95.
        if (e.PropertyName == "Discount" || e.PropertyName == "OtherCharges")
        {
            TotalAmount = cartitems.Select(x => x.LineTotal).Sum() + OtherCharges - Discount;
        }
    }

    public SIV DeepCopy()
    {
        SIV copy = (SIV)MemberwiseClone();
        copy.PropertyChanged -= SIV_PropertyChanged;
        copy.PropertyChanged += copy.SIV_PropertyChanged;
        // Lines are rebuilt with UnitPrice carried over, so editing the copy's lines leaves the
        // original's lines alone; Destination is still the same object.
        copy.CartItems = new(
            CartItems
                .Select(x => new CartItem(x.Item, x.Quantity, x.DiscountType, x.DiscountAmount) { UnitPrice = x.UnitPrice })
                .ToList()
        );
        return copy;
    }
}
