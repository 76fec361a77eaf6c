/*
 * Aggregates a stock take: dates, creator, participants and an observable collection of counted
 * items, with totals at cost and at selling price summed from the items on each read. Collection
 * changes and item property changes both end in PropertyChanged for the two totals, the only
 * notifications the document raises; the identity, date and creator setters raise none.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Fensatix.Core.StockTaking
{
    public class StockTakeDocument : INotifyPropertyChanged
    {
        public StockTakeDocument()
        {
            // Needs ActivitySession.CurrentSession to be set, since its host user becomes the
            // creator.
            createdBy = ActivitySession.CurrentSession.HostUser;
            // Replaces the DateTime.Now field initializer with today's date at midnight.
            stockDate = DateTime.Today;
            participants = new List<ApplicationUser>();
            items = new ObservableCollection<IStockItem>();
            items.CollectionChanged += Items_CollectionChanged;
        }

        public int ID
        {
            get { return id; }
            set
            {
                id = value;
            }
        }

        public DateTime StockDate
        {
            get { return stockDate; }
            set
            {
                this.stockDate = value;
            }
        }

        public DateTime DocumentDate
        {
            get { return docDate; }
            set
            {
                this.docDate = value;
            }
        }

        public IApplicationUser CreatedBy
        {
            get { return createdBy; }
            set
            {
                this.createdBy = value;
            }
        }

        public List<ApplicationUser> Participants
        {
            get { return participants; }
        }

        public ObservableCollection<IStockItem> Items
        {
            get { return this.items; }
            // Hooks every item already in the new collection and the collection itself, so later
            // edits and additions reach the totals; replacing the collection raises no total
            // notification by itself.
            set
            {
                items = value;
                foreach (var item in items)
                    item.PropertyChanged += StockItem_PropertyChanged;
                items.CollectionChanged += Items_CollectionChanged;
            }
        }


        public decimal TotalValueAtCost
        {
            get
            {
                // Recomputed on each read and cached in the field, so a value written through the
                // setter lasts only until the next read. E.g. lines costing 7.00 and 3.00 give
                // 10.00; an empty collection gives 0.
                this.totalValueAtCost = this.items.Sum(x => x.TotalCost);
                return totalValueAtCost;
            }
            set
            {
                this.totalValueAtCost = value;
            }
        }

        public decimal TotalValueAtSale
        {
            get
            {
                // Same pattern over TotalPrice, e.g. lines priced 10.00 and 4.50 give 14.50.
                this.totalValueAtSale = this.items.Sum(x => x.TotalPrice);
                return totalValueAtSale;
            }
            set
            {
                this.totalValueAtSale = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        private int id;
        private DateTime stockDate = DateTime.Now;
        private DateTime docDate;
        private IApplicationUser createdBy;
        private List<ApplicationUser> participants;
        private ObservableCollection<IStockItem> items;
        private decimal totalValueAtCost;
        private decimal totalValueAtSale;

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every added item must be a StockItem, because the foreach cast throws on any other
        /// IStockItem type. Any collection change, or any change to a hooked item, raises
        /// PropertyChanged on the document for both totals.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions hook item handlers; Remove, Replace, Move and Reset still refresh
            // both totals but attach nothing.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (StockItem item in e.NewItems)
                    {
                        item.PropertyChanged += StockItem_PropertyChanged;
                    }
                }
            }
            NotifyPropertyChanged(nameof(TotalValueAtCost));
            NotifyPropertyChanged(nameof(TotalValueAtSale));
        }

        /// <summary>
        /// Any item property, even CountedBy or ExpiryDate, triggers both total notifications,
        /// since neither sender nor property name is inspected.
        /// </summary>
        private void StockItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(TotalValueAtCost));
            NotifyPropertyChanged(nameof(TotalValueAtSale));
        }
    }
}
