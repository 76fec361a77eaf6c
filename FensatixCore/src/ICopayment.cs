/*
 * One coverage entry: the business object covered and the percentage paid.
 */
namespace Fensatix.Core
{
    public interface ICopayment
    {
        IBusinessObject Item { get; set; }
        decimal PercentageCovered { get; set; }
    }
}
