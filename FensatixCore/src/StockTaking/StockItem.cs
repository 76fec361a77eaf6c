/*
 * One counted line of a stock take: an inventory item, the quantity counted and who counted it,
 * plus expiry date, cost and selling price copied from the item when the line is built. Each
 * setter raises PropertyChanged only when its value actually changes, and both totals are computed
 * afresh on every read. Equality and hashing go by the inventory item's ID alone, so a collection
 * treats two lines for the same item as duplicates.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fensatix.Core.StockTaking
{
    public class StockItem : IStockItem
    {
        private Inventory inventoryItem;
        private decimal quantity;
        private DateTime expiryDate;
        private decimal costPrice;
        private decimal sellingPrice;
        private IApplicationUser countedBy;

        /// <summary>
        /// Expiry, cost and price are snapshotted here; later edits to the Inventory object, or
        /// assigning a different InventoryItem, leave them unchanged. A null item throws at the
        /// first member access.
        /// </summary>
        public StockItem(Inventory item, decimal qty, IApplicationUser countedBy)
        {
            inventoryItem = item;
            quantity = qty;
            this.expiryDate = item.ExpiryDate;
            this.costPrice = item.UnitCost;
            this.sellingPrice = item.UnitPrice;
            this.countedBy = countedBy;
        }

        public Inventory InventoryItem
        {
            get
            {
                return inventoryItem;
            }
            set
            {
                // An unchanged value returns early so bindings get no redundant change event; the
                // same guard appears in every setter.
                if (inventoryItem == value) return;
                inventoryItem = value;
                NotifyPropertyChanged();
            }
        }

        public decimal Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                if (quantity == value) return;
                quantity = value;
                NotifyPropertyChanged();
            }
        }

        public DateTime ExpiryDate
        {
            get
            {
                return expiryDate;
            }
            set
            {
                if (expiryDate == value) return;
                expiryDate = value;
                NotifyPropertyChanged();
            }
        }

        public decimal CostPrice
        {
            get
            {
                return costPrice;
            }
            set
            {
                if (costPrice == value) return;
                costPrice = value;
                NotifyPropertyChanged();
            }
        }

        public decimal SellingPrice
        {
            get
            {
                return sellingPrice;
            }
            set
            {
                if (sellingPrice == value) return;
                sellingPrice = value;
                NotifyPropertyChanged();
            }
        }

        public IApplicationUser CountedBy
        {
            get
            {
                return countedBy;
            }
            set
            {
                if (countedBy == value) return;
                countedBy = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Computed per read, e.g. quantity 4 at selling price 2.50 gives 10.00, and TotalCost at
        /// cost 1.75 gives 7.00; neither raises its own event, so listeners must react to the
        /// Quantity or price notifications.
        /// </summary>
        public decimal TotalPrice
        {
            get
            {
                return quantity * sellingPrice;
            }
        }

        public decimal TotalCost
        {
            get
            {
                return quantity * costPrice;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's name, so setters pass no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only the inventory item IDs are compared; quantity, prices and counter are ignored, and
        /// both lines must have an InventoryItem set.
        /// </summary>
        public bool Equals(IStockItem other)
        {
            if (other is null) return false;
            return this.inventoryItem.ID.Equals(other.InventoryItem.ID);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            // The exact same runtime type is required before deferring to the ID comparison.
            if (obj.GetType() != this.GetType())
                return false;
            return this.Equals(obj as IStockItem);
        }

        public override int GetHashCode()
        {
            // Hashes the same ID that Equals compares, so equal lines land in the same bucket.
            return inventoryItem.ID.GetHashCode();
        }

        public override string ToString()
        {
            // Falls back to fixed text when no item is set or its name is null.
            return inventoryItem?.Name ?? "Dranerel.Inventory.StockTaking.StockItem";
        }
    }
}
