/*
 * One indication for a drug: the condition, dose and age.
 */
namespace Fensatix.Core
{
    public interface IIndication
    {
        string Condition { get; set; }
        IDrugDose Dosage { get; set; }
        Age Age { get; set; }
    }
}
