/*
 * Models a supplier invoice whose TotalAmount is the sum of the cart lines' TotalCost plus
 * OtherCharges minus Discount, kept current by event handlers. The constructor subscribes to the
 * cart collection and to the invoice's own PropertyChanged. Each line added with an Add action is
 * then hooked to the inherited line handler, so adding lines, editing them or changing Discount or
 * OtherCharges reprices the invoice. AmountPaid drives Balance, Status decides IsPending, and
 * DeepCopy rebinds the property handler so the copy updates itself.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Collections.Specialized;

namespace Fensatix.Core
{
    /// <summary>
    /// Implements IPayableTransaction through AmountCharged, AmountPaid and Balance.
    /// </summary>
    public class Purchase : InventoryTransaction, IPayableTransaction
    {
        protected ISupplier supplier;
        protected decimal amountPaid;
        protected string externalReference;
        public InvoiceStatus Status { get; set; }

        public ISupplier Supplier { get => supplier; set => SetProperty(value, ref supplier, "Supplier"); }
        protected DateTime dueDate = DateTime.Today;

        public DateTime DueDate
        {
            get => dueDate;
            set => SetProperty(value, ref dueDate, "DueDate");
        }
        public decimal AmountPaid
        {
            get => amountPaid;
            set => SetProperty(value, ref amountPaid, "AmountPaid");
        }

        public decimal Balance
        {
            // The charged total less what has been paid: with 95 charged and 50 paid this gives
            // 45, and it turns negative on overpayment.
            get => AmountCharged - amountPaid;
        }
        public decimal AmountCharged => TotalAmount;

        public override string TransactionStatus => Status.ToString();
        public string ExternalReference { get => externalReference; set => SetProperty(value, ref externalReference, "ExternalReference"); }
        public override string TypeName => typeInfo.ShortName;
        /// <summary>
        /// Only an Unpaid invoice counts as pending; every other status does not.
        /// </summary>
        public override bool IsPending => Status == InvoiceStatus.Unpaid;
        public override INamedBusinessObject Party => supplier;

        public Purchase(ISupplier supplier, int createdBy, IBusinessLocation location) : base()
        {
            typeInfo = new TransactionTypeInfo("Purchase Invoice", "Purchase", "PUR");
            this.supplier = supplier;
            associatedUser = createdBy;
            this.location = location;
            // Tags the invoice with the ID of the current activity session.
            sessionID = ActivitySession.CurrentSession.ID;
            TransactionDate = DateTime.Now;
            // Both subscriptions are needed for TotalAmount to follow the cart and the Discount
            // and OtherCharges properties.
            CartItems.CollectionChanged += Cartitems_CollectionChanged;
            PropertyChanged += Purchase_PropertyChanged;
        }
        /// <summary>
        /// Copies all fields, so the copy shares the supplier, the cart collection and the event
        /// subscribers with this invoice.
        /// </summary>
        public Purchase ShallowCopy()
        {
            return (Purchase)this.MemberwiseClone();
        }
        /// <summary>
        /// Requires a non-null Supplier. The copy gets its own supplier copy and new cart lines
        /// built from item, quantity, discount settings and the lines' own prices.
        /// </summary>
        public Purchase DeepCopy()
        {
            var other = (Purchase)this.MemberwiseClone();
            // The clone starts with this object's subscribers, including the handler bound to the
            // original. Swapping that handler for the clone's own makes Discount or OtherCharges
            // changes on the copy reprice the copy rather than the original.
            other.PropertyChanged -= Purchase_PropertyChanged;
            other.PropertyChanged += other.Purchase_PropertyChanged;
            other.Supplier = this.Supplier.ShallowCopy();
            other.CartItems = new(CartItems.Select(x => new CartItem(x.Item, x.Quantity, x.DiscountType, x.DiscountAmount) { UnitPrice = x.UnitPrice, UnitCost = x.UnitCost }).ToList());
            return other;
        }

        private void Purchase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two names trigger a recount. For example, lines of 40 and 60 with
            // OtherCharges 5 and Discount 10 give 95.
            if (e.PropertyName == "Discount" || e.PropertyName == "OtherCharges")
            {
                TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges-Discount;
            }
        }

        public override void Cartitems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals and resets, so those only recompute the total; lines
            // arriving through other actions are not subscribed.
            if (e.NewItems != null)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var item in e.NewItems)
                    {
                        ((CartItem)item).PropertyChanged += CartItem_PropertyChanged;
                    }
                }
            }
            // Recomputed for every collection change, so removing a line lowers the total at once.
            TotalAmount = cartitems.Select(x => x.TotalCost).Sum() + OtherCharges-Discount;

        }
    }
}
