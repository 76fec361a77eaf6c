/*
 * Records one counted line of a stock take: the quantity actually found against an Inventory
 * record, and the resulting differences in quantity, cost and price.
 */
using System;

namespace Fensatix.Core.StockTaking
{
    // Child/detail class implementing IDiscrepancyReportItem.
    public class DiscrepancyReportItem : IDiscrepancyReportItem
    {
        public Inventory InventoryItem { get; }
        public decimal ActualStockBalance { get; }
        public decimal DifferenceInQuantity { get; }
        public decimal DifferenceInTotalCost { get; }
        public decimal DifferenceInTotalPrice { get; }

        public DiscrepancyReportItem(Inventory item, decimal actualQuantity)
        {
            InventoryItem = item ?? throw new ArgumentNullException(nameof(item));
            ActualStockBalance = actualQuantity;
            // Positive means more was counted than recorded. Example: on hand 10, counted 8, unit
            // cost 5, unit price 7 gives -2, -10 and -14.
            DifferenceInQuantity = actualQuantity - item.QuantityOnHand;
            DifferenceInTotalCost = DifferenceInQuantity * item.UnitCost;
            DifferenceInTotalPrice = DifferenceInQuantity * item.UnitPrice;
        }

        // Convenience constructor that accepts computed differences
        public DiscrepancyReportItem(
            Inventory item,
            decimal actualQuantity,
            decimal differenceInQuantity,
            decimal differenceInTotalCost,
            decimal differenceInTotalPrice)
        {
            // Stores the given differences as passed; nothing checks that they agree with the
            // item's on-hand quantity or unit prices.
            InventoryItem = item ?? throw new ArgumentNullException(nameof(item));
            ActualStockBalance = actualQuantity;
            DifferenceInQuantity = differenceInQuantity;
            DifferenceInTotalCost = differenceInTotalCost;
            DifferenceInTotalPrice = differenceInTotalPrice;
        }
    }
}
