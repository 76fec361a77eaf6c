/*
 * Models an internal stock requisition sent to a named destination, totalled from the lines'
 * TotalCost plus OtherCharges minus Discount. The constructor hooks the cart collection and the
 * requisition's own PropertyChanged. That handler recounts only when Discount or OtherCharges
 * change. The requisition's party is its own location, and its status text is empty.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Fensatix.Core
{
    public class Requisition : InventoryTransaction
    {
        protected string destination;
        protected InvoiceStatus invoiceStatus;
        private int localID;

        public int LocalID { get => localID; set => SetProperty(value, ref localID, "LocalID"); }
        public string Destination { get => destination; set => SetProperty(value, ref destination, "Destination"); }
        public override INamedBusinessObject Party => Location;
        public InvoiceStatus Status { get => invoiceStatus; set => SetProperty(value, ref invoiceStatus, "Status"); }
        public override string TypeName => typeInfo.ShortName;
        /// <summary>
        /// Pending while the stored status is Unpaid.
        /// </summary>
        public override bool IsPending => invoiceStatus == InvoiceStatus.Unpaid;

        public override string TransactionStatus => "";

        public Requisition(string destination, int createdBy, IBusinessLocation location) : base()
        {
            typeInfo = new TransactionTypeInfo("Requisition", "Requisition", "RQS");
            this.destination = destination;
            associatedUser = createdBy;
            this.location = location;
            sessionID = ActivitySession.CurrentSession.ID;
            TransactionDate = DateTime.Now;
            CartItems.CollectionChanged += Cartitems_CollectionChanged;
            PropertyChanged += Requisition_PropertyChanged;
        }

        private void Requisition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Discount" || e.PropertyName == "OtherCharges")
            {
                TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
            }
        }

        /// <summary>
        /// The copy gets its own property handler in place of the original's, and new lines that
        /// keep item, quantity, discount settings and UnitPrice; there is no party object to copy.
        /// </summary>
        public Requisition DeepCopy()
        {
            var other = (Requisition)this.MemberwiseClone();
            other.PropertyChanged -= Requisition_PropertyChanged;
            other.PropertyChanged += other.Requisition_PropertyChanged;
            other.CartItems = new(CartItems.Select(x => new CartItem(x.Item, x.Quantity, x.DiscountType, x.DiscountAmount) { UnitPrice = x.UnitPrice }).ToList());
            return other;
        }

        /// <summary>
        /// Recounts on every collection change; this override attaches no handler to added lines.
        /// </summary>
        public override void Cartitems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }
    }
}
