/*
 * Derives per-location figures for a product from inventory rows whose product ID and location ID
 * both match. The quantity, sale-value and cost-value sums all start from
 * GetInventoryItemsByLocation. The availability check classifies the summed on-hand balance
 * against the product's order thresholds.
 */
using System.Collections.Generic;
using System.Linq;
using Fensatix.Core;

namespace Fensatix.DataAccess.Inventory;

public static class ProductExtension
{
    public static IEnumerable<Core.Inventory> GetInventoryItemsByLocation(this IProduct product, int locationId)
    {
        // Scans every inventory row and materializes the matches, so an empty list, and sums of
        // zero, result when nothing matches.
        return InventorySqlRepository.All.Where 
            (x => 
                x.Product.ID == product.ID && 
                x.Location.ID == locationId
            ).ToList();
    }

    public static decimal GetCurrentBalanceAtLocation(this IProduct product, int locationId)
    {
        return product.GetInventoryItemsByLocation(locationId).Sum(x => x.QuantityOnHand);
    }

    public static decimal GetTotalValueAtSaleForLocation(this IProduct product, int locationId)
    {
        return product.GetInventoryItemsByLocation(locationId).Sum(x => x.QuantityOnHand * x.UnitPrice);
    }

    public static decimal GetTotalValueAtCostForLocation(this IProduct product, int locationId)
    {
        return product.GetInventoryItemsByLocation(locationId).Sum(x => x.QuantityOnHand * x.UnitCost);
    }

    public static ProductAvailability GetAvailabilityAtLocation(this IProduct product, int locationId)
    {
        var balance = product.GetCurrentBalanceAtLocation(locationId);

        // With OrderLevel 10 and EmergencyOrderLevel 4, a balance of 6 or 4 is NeedsOrder and 3 is
        // CriticalOrder. A balance of 0 or below is Depleted, and 10 or more is Stock.
        if (balance < product.OrderLevel && balance >= product.EmergencyOrderLevel && balance > 0)
            return ProductAvailability.NeedsOrder;
        else if (balance < product.EmergencyOrderLevel && balance > 0)
            return ProductAvailability.CriticalOrder;
        else if (balance <= 0)
            return ProductAvailability.Depleted;
        else
            return ProductAvailability.Stock;
    }
}
