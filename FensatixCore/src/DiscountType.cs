/*
 * Discount kinds with only two distinct values, 0 for amount and 1 for percent.
 */
namespace Fensatix.Core
{
    public enum DiscountType
    {
        Amount = 0,
        Percent = 1,
        Percentage = Percent,
        Value = Amount,
        CashAmount = Amount,
        Fixed = Amount,
        None = Amount
    }
}
