/*
 * Models a purchase order for a supplier whose TotalAmount is recomputed from the lines' TotalCost
 * plus OtherCharges minus Discount. The constructor hooks the cart collection and the order's own
 * PropertyChanged. Lines added with an Add action are hooked to the overridden line handler, so
 * list changes, line edits and any property change all reprice the order. Status decides
 * IsPending, and DeepCopy rebinds the property handler to the copy. RawMaterial is an Inventory
 * subtype built from a product, a user, a location and a shelf.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Fensatix.Core
{
    public class PurchaseOrder : InventoryTransaction
    {
        private ISupplier _supplier;
        public ISupplier Supplier { get => _supplier; set => SetProperty(value, ref _supplier, "Supplier"); }

        private DateTime duedate = DateTime.Today;

        public OrderStatus Status { get; set; }
        public DateTime DueDate { get => duedate; set => SetProperty(value, ref duedate, "DueDate"); }
        /// <summary>
        /// Only orders still in the Default status count as pending.
        /// </summary>
        public override bool IsPending => Status == OrderStatus.Default;
        public override string TypeName => typeInfo.ShortName;
        public override INamedBusinessObject Party => _supplier;

        public override string TransactionStatus => Status.ToString();

        /// <summary>
        /// Builds an order with no supplier, user 0 and no location; Supplier must be set before
        /// DeepCopy, which dereferences it.
        /// </summary>
        public PurchaseOrder() : this(null, 0, null)
        {
        }

        public PurchaseOrder(ISupplier supplier, int createdBy, IBusinessLocation location) : base()
        {
            typeInfo = new TransactionTypeInfo("Purchase Order", "Order", "LPO");
            _supplier = supplier;
            associatedUser = createdBy;
            this.location = location;
            sessionID = ActivitySession.CurrentSession.ID;
            TransactionDate = DateTime.Now;
            CartItems.CollectionChanged += Cartitems_CollectionChanged;
            PropertyChanged += PurchaseOrder_PropertyChanged;
        }

        private void PurchaseOrder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unlike the invoice handler, this recounts on every property name, so a change to
            // Supplier or DueDate also reprices the order.
            TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }

        public override void Cartitems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets carry no NewItems and only recompute; lines added by an Add
            // action are subscribed so later edits to them reprice the order.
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
            TotalAmount = CartItems.Select(x => x.TotalCost).Sum()+OtherCharges-Discount;
        }

        public override void CartItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {            
            // An edit to any subscribed line recounts the whole cart rather than adjusting the
            // total by the changed line.
            TotalAmount = CartItems.Select(x => x.TotalCost).Sum()+OtherCharges-Discount;
        }
        /// <summary>
        /// Shares the supplier, the cart collection and the subscribers with this order.
        /// </summary>
        public PurchaseOrder ShallowCopy()
        {
            return (PurchaseOrder)this.MemberwiseClone();
        }
        /// <summary>
        /// Requires a non-null Supplier. New cart lines are built from item, quantity, discount
        /// settings and the lines' own prices.
        /// </summary>
        public PurchaseOrder DeepCopy()
        {
            var other = (PurchaseOrder)this.MemberwiseClone();
            // The clone starts with the original's handler, and replacing it makes property
            // changes on the copy recount the copy's lines. Setting Supplier on the next line
            // already fires this handler, before the copy has its own cart.
            other.PropertyChanged -= PurchaseOrder_PropertyChanged;
            other.PropertyChanged += other.PurchaseOrder_PropertyChanged;
            other.Supplier = this.Supplier.ShallowCopy();
            other.CartItems = new(CartItems.Select(x => new CartItem(x.Item, x.Quantity, x.DiscountType, x.DiscountAmount) { UnitPrice = x.UnitPrice, UnitCost = x.UnitCost }).ToList());
            return other;
        }
    }
    public class RawMaterial : Inventory
    {
        /// <summary>
        /// Passes the product, user, location and shelf to the Inventory base constructor before
        /// its own body runs.
        /// </summary>
        public RawMaterial(Product product, int createdBy, BusinessLocation _location, string shelf) : base(product,createdBy, _location, shelf)
        {
            throw new Exception("Jordan Example");
        }
    }
}
