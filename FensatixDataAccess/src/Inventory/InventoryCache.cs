/*
 * Holds inventory-wide collections and totals derived from InventorySqlRepository.All, recomputing
 * each one lazily. Each getter rebuilds its value only while both the shared isDirty flag and its
 * own flag are set, then clears its own flag. MarkDirty sets every flag again, so callers must
 * invoke it after the inventory or the session's location changes to get fresh values.
 */
using System.ComponentModel;
using Fensatix.Core;

namespace Fensatix.DataAccess.Inventory
{
    /// <summary>
    /// Caches computed collections and totals from InventorySqlRepository.
    /// </summary>
    public static class InventoryCache
    {
        /// <summary>
        /// MarkDirty sets this along with every per-value flag; no getter clears it.
        /// </summary>
        private static bool isDirty = true;

        private static BindingList<Core.Inventory> activeInventoryValue = [];
        private static bool activeInventoryDirty = true;

        private static List<string> unitsValue = [];
        private static bool unitsDirty = true;

        private static List<Core.Inventory> expiryValue = null!;
        private static bool expiryDirty = true;

        private static decimal inventoryValueAtCostValue;
        private static bool inventoryValueAtCostDirty = true;

        private static decimal inventoryValueAtSaleValue;
        private static bool inventoryValueAtSaleDirty = true;

        private static decimal averageMarkupValue;
        private static bool averageMarkupDirty = true;

        /// <summary>
        /// Marks all cached collections as dirty, forcing recomputation on next access.
        /// </summary>
        public static void MarkDirty()
        {
            isDirty = true;
            activeInventoryDirty = true;
            unitsDirty = true;
            expiryDirty = true;
            inventoryValueAtCostDirty = true;
            inventoryValueAtSaleDirty = true;
            averageMarkupDirty = true;
        }

        /// <summary>
        /// Not cached: sums UsageIndex over the product's inventory items at the current session's
        /// location each time it is called.
        /// </summary>
        public static double UsageScore(Product p)
        {
            return p.GetInventoryItemsByLocation(ActivitySession.CurrentSession.Location.ID).Sum(x => x.UsageIndex);
        }

        public static BindingList<Core.Inventory> ActiveInventory
        {
            get
            {
                if (isDirty && activeInventoryDirty)
                {
                    // An item is dropped only when both it and its product are inactive.
                    activeInventoryValue = [.. InventorySqlRepository.All.Where(x => !x.IsInactive || !x.Product.IsInactive).ToList()];
                    activeInventoryDirty = false;
                }
                return activeInventoryValue;
            }
        }

        public static List<string> Units
        {
            get
            {
                if (isDirty && unitsDirty)
                {
                    unitsValue = InventorySqlRepository.Units;
                    unitsDirty = false;
                }
                return unitsValue;
            }
        }

        public static decimal InventoryValueAtCost
        {
            get
            {
                if (isDirty && inventoryValueAtCostDirty)
                {
                    // The total covers only the location current when it is computed, and it keeps
                    // that value after a location change until MarkDirty runs.
                    inventoryValueAtCostValue = InventorySqlRepository.All
                        .Where(y => y.Location.ID == ActivitySession.CurrentSession.Location.ID)
                        .Sum(x => x.TotalValueAtCost);
                    inventoryValueAtCostDirty = false;
                }
                return inventoryValueAtCostValue;
            }
        }

        public static decimal InventoryValueAtSale
        {
            get
            {
                if (isDirty && inventoryValueAtSaleDirty)
                {
                    inventoryValueAtSaleValue = InventorySqlRepository.All
                        .Where(y => y.Location.ID == ActivitySession.CurrentSession.Location.ID)
                        .Sum(x => x.TotalValueAtSale);
                    inventoryValueAtSaleDirty = false;
                }
                return inventoryValueAtSaleValue;
            }
        }

        public static List<Core.Inventory> Expiry
        {
            get
            {
                if (isDirty && expiryDirty)
                {
                    // Takes stocked items that expire within three months of today, already
                    // expired ones included, earliest first, at most ten.
                    expiryValue = [.. InventorySqlRepository.All
                        .Where(x => x.QuantityOnHand > 0 && x.ExpiryDate < DateTime.Today.AddMonths(3))
                        .OrderBy(x => x.ExpiryDate)
                        .Take(10)];
                    expiryDirty = false;
                }
                return expiryValue;
            }
        }

        public static decimal AverageMarkup
        {
            get
            {
                if (isDirty && averageMarkupDirty)
                {
                    // Reads the two cached totals, refreshing them first if they are dirty. For
                    // example, cost 200 and sale 250 give (250 − 200) / 200 × 100 = 25. A zero
                    // cost gives 0 instead of dividing by zero.
                    averageMarkupValue = InventoryValueAtCost > 0
                        ? (InventoryValueAtSale - InventoryValueAtCost) / InventoryValueAtCost * 100M
                        : 0;
                    averageMarkupDirty = false;
                }
                return averageMarkupValue;
            }
        }
    }
}
