/*
 * Availability levels; the last four names alias the first four values, so for example Depleted
 * equals IsFinished (3).
 */
namespace Fensatix.Core
{
    public enum ProductAvailability
    {
        IsOptimal,
        IsAtOrder,
        IsAtEmergencyOrder,
        IsFinished,
        WarehouseOnly,
        Stock = IsOptimal,
        NeedsOrder = IsAtOrder,
        CriticalOrder = IsAtEmergencyOrder,
        Depleted = IsFinished
    }
}
