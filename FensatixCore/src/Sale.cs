/*
 * Models a sales invoice to a client, tracking due date, payment, balance owed and profit against
 * line costs. TotalAmount is the line totals plus OtherCharges minus Discount, recomputed when
 * either adjustment changes and when the cart changes. While id is still 0 and the client has a
 * copayer, each added line's price is cut by the covered share. GetCopayerCharges later sums those
 * cuts.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Fensatix.Core;

public class Sale : InventoryTransaction, IPayableTransaction, ISale
{
    protected IClient customer = null;
    protected InvoiceStatus invoiceStatus = InvoiceStatus.Unpaid;
    private decimal amountpaid;
    private int localID;
    private DateTime duedate = DateTime.Today;

    public Sale(IClient client, int createdBy, IBusinessLocation location)
    {
        typeInfo = new(
            typeName: "Sales Invoice",
            shortName: "Sale",
            abbreviation: "INV"
        );
        customer = client;
        associatedUser = createdBy;
        this.location = location;
        sessionID = ActivitySession.CurrentSession.ID;
        TransactionDate = DateTime.Now;
        CartItems.CollectionChanged += Cartitems_CollectionChanged;
        PropertyChanged += Sale_PropertyChanged;
    }

    public int LocalID { get => localID; set => SetProperty(value, ref localID, "LocalID"); }
    public InvoiceStatus Status { get => invoiceStatus; set => SetProperty(value, ref invoiceStatus, "Status"); }

    public IClient Customer { get => customer; set => SetProperty(value, ref customer, "Customer"); }
    public DateTime DueDate { get => duedate; set => SetProperty(value, ref duedate, "DueDate"); }
    public decimal AmountPaid { get => amountpaid; set => SetProperty(value, ref amountpaid, "AmountPaid"); }
    /// <summary>
    /// Example: TotalAmount 150 with AmountPaid 100 leaves 50. Profit subtracts the summed line
    /// TotalCost from TotalAmount, so Discount and OtherCharges flow into it.
    /// </summary>
    public decimal Balance => TotalAmount - AmountPaid;
    public decimal Profit => TotalAmount - CartItems.Sum(x => x.TotalCost);

    public override string TypeName => typeInfo.ShortName;
    public override bool IsPending => invoiceStatus == InvoiceStatus.Unpaid;
    public override INamedBusinessObject Party => customer;
    public override string TransactionStatus => Status.ToString();

    private void Sale_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Discount" || e.PropertyName == "OtherCharges")
        {
            TotalAmount = cartitems.Select(x => x.LineTotal).Sum() + OtherCharges - Discount;
        }
    }

    public ISale DeepCopy()
    {
        // MemberwiseClone shares the cart collection, customer and property handler with the
        // original, so all three are replaced below to keep edits to the copy off the original.
        Sale copy = (Sale)MemberwiseClone();
        copy.PropertyChanged -= Sale_PropertyChanged;
        copy.PropertyChanged += copy.Sale_PropertyChanged;
        copy.Customer = Customer.ShallowCopy();
        // UnitPrice carries over as is, so copayer reductions already applied stay on the copy's
        // lines.
        copy.CartItems = new(
            CartItems
                .Select(x => new CartItem(x.Item, x.Quantity, x.DiscountType, x.DiscountAmount)
                {
                    UnitPrice = x.UnitPrice
                })
                .ToList()
        );
        return copy;
    }

    /// <summary>
    /// Because this is async void, it returns to whoever raised the event at the first pending
    /// coverage lookup. Lines are then priced and hooked in turn, and TotalAmount is set only after
    /// all lookups finish.
    /// </summary>
    public override async void Cartitems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not null && e.Action == NotifyCollectionChangedAction.Add)
        {
            foreach (CartItem item in e.NewItems)
            {
                if (Customer.Copayer is not null && id == 0)
                {
                    var p = await Customer.Copayer.Covers(item.Item);
                    if (p is not null)
                        item.UnitPrice = (100m - p.PercentageCovered) / 100m * item.UnitPrice;
                }
                item.PropertyChanged += CartItem_PropertyChanged;
            }
        }

        TotalAmount = cartitems.Select(x => x.LineTotal).Sum() + OtherCharges - Discount;
    }

    public decimal GetCopayerCharges()
    {
        if (Customer.Copayer is null) return decimal.Zero;
        // Any line priced differently from its item counts. Example: item price 200, line price
        // 140 and quantity 3 add (200 - 140) × 3 = 180.
        return CartItems.Where(x => x.UnitPrice != x.Item.UnitPrice)
            .Select(x => (x.Item.UnitPrice - x.UnitPrice) * x.Quantity).Sum();
    }

    void ISale.Cartitems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Cartitems_CollectionChanged(sender, e);
}
