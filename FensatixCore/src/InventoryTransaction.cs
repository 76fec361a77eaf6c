/*
 * Keeps a running total for an inventory transaction by listening to its cart. Adding lines or
 * editing any line recomputes TotalAmount as the sum of line values plus OtherCharges minus
 * Discount. The collection handler values lines at LineTotal, while the line-edit handler uses
 * TotalCost when the runtime type is exactly Purchase; both handlers are virtual so subclasses can
 * change the valuation. A static search ranks saleable items against a query text by a tiered
 * score, and ISaleableResultItem carries each item with its score.
 */
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Threading.Tasks;
using System.Linq;

namespace Fensatix.Core
{
    /// <summary>
    /// Represents a transaction that affects inventory located at a 
    /// specific geographic location
    /// </summary>
    public abstract class InventoryTransaction : BusinessTransaction, IInventoryTransaction
    {
        // fields
        protected string note;
        protected decimal otherCharges, discount;

        // properties
        public ObservableCollection<ICartItem> CartItems
        {
            get => cartitems;
            set
            {
                // Assigning a new collection subscribes to each existing line and to the
                // collection's changes, so later edits and additions keep TotalAmount current.
                SetProperty(value, ref cartitems, nameof(CartItems));
                foreach (var item in cartitems)
                    item.PropertyChanged += CartItem_PropertyChanged;
                cartitems.CollectionChanged += Cartitems_CollectionChanged;
            }
        }
        public override decimal TotalAmount
        {
            get => totalAmount;
            set => SetProperty(value, ref totalAmount, nameof(TotalAmount));
        }
        public string Note
        {
            get => note;
            set => SetProperty(value, ref note, nameof(Note));
        }
        public decimal OtherCharges
        {
            get => otherCharges;
            set => SetProperty(value, ref otherCharges, nameof(OtherCharges));
        }
        public decimal Discount
        {
            get => discount;
            set => SetProperty(value, ref discount, nameof(Discount));
        }

        public decimal CumulativeDiscountAllowed
        {
            // Adds the transaction-level discount to every line's own discount; with Discount 5
            // and lines discounted 2 and 3 it yields 10.
            get => discount + cartitems.Sum(x => x.TotalDiscount);
        }

        public virtual void Cartitems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added lines are subscribed, but every other action still falls through to the
            // recalculation below. Each new item must be a CartItem or the cast throws.
            if (e.NewItems is not null && e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var _item in e.NewItems)
                {
                    var item = (CartItem)_item;
                    item.PropertyChanged += CartItem_PropertyChanged;
                }
            }
            // Changing Discount or OtherCharges alone does not reach this line; it runs only on
            // collection changes.
            TotalAmount = cartitems.Select(x => x.LineTotal).Sum() + OtherCharges - Discount;
        }

        /// <summary>
        /// The check is on the exact runtime type, so a subclass of Purchase takes the LineTotal
        /// branch.
        /// </summary>
        public virtual void CartItem_PropertyChanged(object? sender, PropertyChangedEventArgs e) =>
            _ = GetType() == typeof(Purchase) ?
            TotalAmount = cartitems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount :
            TotalAmount = cartitems.Select(x => x.LineTotal).Sum() + OtherCharges - Discount;

        /// <summary>
        /// The first item is always the best match
        /// </summary>
        public static Task<List<ISaleableResultItem>> FindMatchesAsync(List<ISaleable> list,
            string query, int numberOfItemsToReturn = -1)
        {
            // Each item lands in at most one tier, ignoring case: exact match 100, a whole word
            // equal to the query 90, a word starting or ending with it 85, either text containing
            // the other 80.
            var matches = new List<ISaleableResultItem>();

            foreach (var item in list)
            {
                // Check for a 100% match
                if (item.ToString().ToLower() == query.ToLower())
                {
                    matches.Add(new ISaleableResultItem(item, 100));
                    continue;
                }

                // Breaks the items into words for better match accuracy
                var words = item.ToString().Split();

                // Check for word matches after breaking the item into words
                if (words.Any(x => x.ToLower() == query.ToLower()))
                {
                    matches.Add(new ISaleableResultItem(item, 90));
                    continue;
                }
                else if (words.Any(x => x.StartsWith(query, StringComparison.OrdinalIgnoreCase) ||
                               x.EndsWith(query, StringComparison.OrdinalIgnoreCase)))
                {
                    // An empty query lands here for every item that is not an exact match, since
                    // any text starts with an empty string.
                    matches.Add(new ISaleableResultItem(item, 85));
                    continue;
                }
                else if (item.ToString().Contains(query, StringComparison.OrdinalIgnoreCase)
                    || query.Contains(item.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    matches.Add(new ISaleableResultItem(item, 80));
                    continue;
                }

                // Check for a partial match
                var wordArray = query.ToCharArray();
                // Each query character found anywhere in the item adds 70 divided by the query
                // length; for query "tab", an item containing t and a but not b scores 46.67.
                var charScore = (1.0 / wordArray.Length) * 70;
                var matchItem = new ISaleableResultItem(item, 0);
                for (int i = 0; i < wordArray.Length; i++)
                {
                    if (item.ToString().Contains(wordArray[i], StringComparison.OrdinalIgnoreCase))
                    {
                        matchItem.Item = item;
                        matchItem.Score += charScore;
                        wordArray.SetValue(null, i);
                    }
                }
                // Items containing none of the query's characters are left out of the result.
                if (matchItem.Score > 0)
                    matches.Add(matchItem);
            }

            // If we are returning all items, then sort
            // them in order of the highest score
            if (numberOfItemsToReturn == -1)
                return Task.FromResult(matches.OrderByDescending(x => x.Score).ToList());

            // Else return all items until the number specified
            return Task.FromResult(matches.OrderByDescending(x => x.Score).Take(numberOfItemsToReturn).ToList());
        }


        /// <summary>
        /// Starts empty, so totals and CumulativeDiscountAllowed work before any collection is
        /// assigned.
        /// </summary>
        protected ObservableCollection<ICartItem> cartitems = new();
    }

    /// <summary>
    /// Pairs a saleable item with its match score, from 0 up to 100.
    /// </summary>
    public class ISaleableResultItem
    {
        public ISaleableResultItem(ISaleable item, double score)
        {
            Item = item;
            Score = score;
        }
        public ISaleable Item { get; set; }
        public double Score { get; set; }
    }
}
