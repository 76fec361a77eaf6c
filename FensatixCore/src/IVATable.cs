/*
 * Contract for VAT-bearing items: an applicability flag, a rate, and a method deriving the VAT
 * from a base amount.
 */
namespace Fensatix.Core
{
    public interface IVATable
    {
        bool Vatable { get; set; }
        decimal VatRate { get; set; }
        decimal GetVatAmount(decimal baseAmount);
    }
}
