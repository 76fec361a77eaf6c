/*
 * A drug quantity given as a decimal amount plus a unit.
 */
namespace Fensatix.Core
{
    public interface IDrugDose
    {
        decimal Amount { get; set; }
        string Unit { get; set; }
    }
}
