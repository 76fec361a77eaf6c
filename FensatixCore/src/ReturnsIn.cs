/*
 * Models goods returned by a customer, tracking the refund status, the amount refunded and the ID
 * of the sale the goods came from. A change to Discount or OtherCharges recounts the total from
 * the lines' LineTotal. Cart changes go to the inherited collection handler. Balance is the total
 * still owed after AmountPaid, and DeepCopy copies the customer and rebuilds the lines.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Fensatix.Core
{
    public class ReturnsIn : InventoryTransaction, IPayableTransaction
    {
        protected RefundStatus refundStatus;
        protected IClient customer;
        protected decimal amountpaid;
        protected int referenceSaleID;

        public RefundStatus Status { get => refundStatus; set => SetProperty(value, ref refundStatus, "Status"); }
        public IClient Customer { get => customer; set => SetProperty(value, ref customer, "Customer"); }
        public decimal AmountPaid { get => amountpaid; set => SetProperty(value, ref amountpaid, "AmountPaid"); }
        public int ReferenceSale { get => referenceSaleID; set => SetProperty(value, ref referenceSaleID, "ReferenceSale"); }
        /// <summary>
        /// With a total of 80 and 30 already paid, Balance is 50.
        /// </summary>
        public decimal Balance => TotalAmount - amountpaid;
        public override string TypeName => typeInfo.ShortName;
        public override INamedBusinessObject Party => customer;
        /// <summary>
        /// Every refund status other than Completed counts as pending.
        /// </summary>
        public override bool IsPending => !(refundStatus == RefundStatus.Completed);
        public override string TransactionStatus => Status.ToString();

        public ReturnsIn(IClient client, int createdBy, IBusinessLocation location)
        {
            typeInfo = new TransactionTypeInfo("Returns In", "Returns In", "RTI");
            customer = client;
            associatedUser = createdBy;
            this.location = location;
            sessionID = ActivitySession.CurrentSession.ID;
            TransactionDate = DateTime.Now;
            CartItems.CollectionChanged += Cartitems_CollectionChanged;
            PropertyChanged += ReturnsIn_PropertyChanged;
        }

        private void ReturnsIn_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Discount" || e.PropertyName == "OtherCharges")
            {
                // Sums LineTotal, where the supplier-side types sum TotalCost.
                TotalAmount = CartItems.Select(x => x.LineTotal).Sum() + OtherCharges - Discount;
            }
        }

        public ReturnsIn ShallowCopy()
        {
            return (ReturnsIn)this.MemberwiseClone();
        }
        public ReturnsIn DeepCopy()
        {
            var other = (ReturnsIn)this.MemberwiseClone();
            // Rebinding makes Discount and OtherCharges changes on the copy recount the copy
            // rather than the original.
            other.PropertyChanged -= ReturnsIn_PropertyChanged;
            other.PropertyChanged += other.ReturnsIn_PropertyChanged;
            // Throws NullReferenceException when Customer is null. The rebuilt lines take only
            // item, quantity and discount settings, so their prices come from the CartItem
            // constructor.
            other.Customer = this.Customer.ShallowCopy();
            other.CartItems = new(CartItems.Select(x => new CartItem(x.Item, x.Quantity, x.DiscountType, x.DiscountAmount)).ToList());
            return other;
        }
    }
}
