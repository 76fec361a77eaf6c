/*
 * Links an admitted patient to the admitting clinician, ward, notes and admission ID.
 */
namespace Fensatix.Core
{
    public interface IAdmittedPatient
    {
        IPatient Patient { get; set; }

        IClinician AdmittingClinician { get; }

        string AdmissionNotes { get; set; }

        IWard Ward { get; }

        int AdmissionID { get; set; }
    }
}
