/*
 * One drug line on a prescription: form, drug, dose, schedule, a read-only total drug amount, and
 * flags tracking dispensing, serving and discontinuation.
 */
namespace Fensatix.Core
{
    public interface IPrescriptionLine
    {
        string DosageForm { get; set; }
        IDrug Drug { get; set; }
        IDrugDose Dose { get; set; }
        IDosageSchedule DosageSchedule { get; set; }

        IDrugDose GetTotalDrugAmount { get; }
        bool IsDispensed { get; set; }
        bool IsServing { get; set; }
        bool IsServed { get; set; }
        bool IsDiscontinued { get; set; }
    }
}
