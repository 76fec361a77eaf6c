/*
 * Models stock moving from one business location to another, valuing every total at cost
 * (TotalCost) rather than at sale price. The constructor wires the cart collection and the
 * object's own property changes. As a result, adding lines, editing them, or changing Discount or
 * OtherCharges all recompute TotalAmount as line costs plus OtherCharges minus Discount. Copies
 * either share the cart with the source or rebuild it with fresh lines.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Fensatix.Core
{
    /// <summary>
    /// Represents a transaction that moves inventory located at a 
    /// specific geographic location to another geographic location
    /// </summary>
    public class InventoryTransfer : InventoryTransaction
    {
        // fields
        private IBusinessLocation toLocation, fromLocation;

        // properties
        public IBusinessLocation FromLocation
        {
            get => fromLocation;
            set => SetProperty(value, ref fromLocation, nameof(FromLocation));
        }
        public IBusinessLocation ToLocation
        {
            get => toLocation;
            set => SetProperty(value, ref toLocation, nameof(ToLocation));
        }      
        public RefundStatus Status { get; set; }
        public override string TypeName =>typeInfo.ShortName;
        /// <summary>
        /// The destination location is reported as the transaction's counterparty.
        /// </summary>
        public override INamedBusinessObject Party => toLocation;
        /// <summary>
        /// A transfer stays pending until its status is Completed.
        /// </summary>
        public override bool IsPending => Status != RefundStatus.Completed;
        public override string TransactionStatus => Status.ToString();

        public InventoryTransfer(IBusinessLocation fromLoc, IBusinessLocation toLoc, int createdBy, IBusinessLocation location)
        {
            typeInfo = new TransactionTypeInfo("Inventory Transfer", "Transfer", "INT");
            fromLocation = fromLoc;
            toLocation = toLoc;
            associatedUser = createdBy;
            this.location = location;
            // Needs a current activity session; if CurrentSession is null, reading ID throws.
            sessionID = ActivitySession.CurrentSession!.ID;
            TransactionDate = DateTime.Now;
            CartItems.CollectionChanged += Cartitems_CollectionChanged;
            // Base property setters do not recompute the total, so this handler covers Discount
            // and OtherCharges.
            PropertyChanged += InventoryTransfer_PropertyChanged;
        }

        private void InventoryTransfer_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Discount) || e.PropertyName == nameof(OtherCharges))
                TotalAmount = cartitems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }

        public override void Cartitems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null && e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var _item in e.NewItems)
                {
                    var item = (CartItem)_item;
                    item.PropertyChanged += CartItem_PropertyChanged;
                }
            }
            TotalAmount = cartitems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }

        /// <summary>
        /// A line edit values the transfer at cost as well; the base handler would use sale price.
        /// </summary>
        public override void CartItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            TotalAmount = cartitems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }

        public InventoryTransfer ShallowCopy()
        {
            // The copy shares the cart collection, its lines and both locations with the source.
            return (InventoryTransfer)MemberwiseClone();
        }

        public InventoryTransfer DeepCopy()
        {
            var other = (InventoryTransfer)MemberwiseClone();
            // Swaps the handler so that a Discount or OtherCharges change on the copy recalculates
            // the copy's total, not the source's.
            other.PropertyChanged -= InventoryTransfer_PropertyChanged;
            other.PropertyChanged += other.InventoryTransfer_PropertyChanged;
            // Each line is rebuilt from its item, quantity and discount settings, and the
            // CartItems setter subscribes the copy to the new lines and collection.
            other.CartItems = new ObservableCollection<ICartItem>(CartItems.Select(x => new CartItem(x.Item, x.Quantity,
                x.DiscountType, x.DiscountAmount)).ToList());
            return other;
        }
    }
}
