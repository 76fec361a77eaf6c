/*
 * Models goods sent back to a supplier against a referenced purchase, with a refund status and an
 * amount paid. Totals are costed from the lines' TotalCost plus OtherCharges minus Discount. Three
 * handlers recompute them: the cart collection handler, which also subscribes added lines; the
 * line handler; and the return's own PropertyChanged for Discount and OtherCharges. DeepCopy
 * copies the supplier and rebuilds the lines.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Fensatix.Core
{
    public class ReturnsOut : InventoryTransaction
    {
        protected ISupplier supplier;
        protected decimal amountpaid;
        protected int referencePurchaseID;

        public RefundStatus Status { get; set; }
        public ISupplier Supplier { get => supplier; set => SetProperty(value, ref supplier, "Supplier"); }
        public decimal AmountPaid { get => amountpaid; set => SetProperty(value, ref amountpaid, "AmountPaid"); }
        /// <summary>
        /// Reads the stored total directly: with 120 and 20 paid, Balance is 100.
        /// </summary>
        public decimal Balance => totalAmount - amountpaid;
        public int ReferencePurchase { get => referencePurchaseID; set => SetProperty(value, ref referencePurchaseID, "ReferencePurchase"); }
        public override string TypeName => typeInfo.ShortName;
        public override INamedBusinessObject Party => supplier;
        /// <summary>
        /// Only a return awaiting approval is pending; every other status is not.
        /// </summary>
        public override bool IsPending => Status == RefundStatus.AwaitingApproval;
        public override string TransactionStatus => Status.ToString();

        public ReturnsOut(ISupplier supplier, int createdBy, IBusinessLocation location) : base()
        {
            typeInfo = new TransactionTypeInfo("Returns Out", "Returns Out", "RTO");
            this.supplier = supplier;
            associatedUser = createdBy;
            this.location = location;
            sessionID = ActivitySession.CurrentSession.ID;
            TransactionDate = DateTime.Now;
            CartItems.CollectionChanged += Cartitems_CollectionChanged;
            PropertyChanged += ReturnsOut_PropertyChanged;
        }

        private void ReturnsOut_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties trigger a recount here; line edits arrive through the
            // overridden line handler.
            if (e.PropertyName == "Discount" || e.PropertyName == "OtherCharges")
            {
                TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
            }
        }

        public override void Cartitems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets only recompute; lines added with an Add action are hooked so
            // their edits reprice the return.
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
            TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }

        /// <summary>
        /// A line edit totals on cost as well; the base handler would total on sale price.
        /// </summary>
        public override void CartItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }

        /// <summary>
        /// Shares the supplier, the cart collection and the subscribers with this return.
        /// </summary>
        public ReturnsOut ShallowCopy()
        {
            return (ReturnsOut)this.MemberwiseClone();
        }
        public ReturnsOut DeepCopy()
        {
            var other = (ReturnsOut)this.MemberwiseClone();
            // Swaps the inherited handler bound to the original for the copy's own, so the copy
            // recounts itself.
            other.PropertyChanged -= ReturnsOut_PropertyChanged;
            other.PropertyChanged += other.ReturnsOut_PropertyChanged;
            // Needs a non-null Supplier. Lines are rebuilt from item, quantity and discount
            // settings only, with no prices carried over.
            other.Supplier = this.Supplier.ShallowCopy();
            other.CartItems = new(CartItems.Select(x => new CartItem(x.Item, x.Quantity, x.DiscountType, x.DiscountAmount)).ToList());
            return other;
        }
    }
}
