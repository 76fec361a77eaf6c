/*
 * Models one clinic visit for a patient at a clinic: the patient and clinic are read-only, the
 * intro and prognosis text are editable, and vital signs, complaints, assessment diagnoses, drugs,
 * imaging and lab tests are held in BindingList collections that data-bound views can observe for
 * changes.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace Fensatix.Core
{
    public interface IClinicVisit : IBusinessObject
    {
        IPatient Patient { get; }

        IClinic Clinic { get; }


        string Intro { get; set; }
        string Prognosis { get; set; }

        BindingList<IVitalSign> VitalSigns { get; }
        BindingList<ISymptom> Complaints { get; }

        BindingList<IDiagnosis> Assessment { get; }

        BindingList<IPatientDrug> Drugs { get; }
        BindingList<IPatientImaging> Imaging { get; }

        BindingList<IPatientLab> LabTests { get; }

        /// <summary>
        /// Notes and prognosis are saved by separate calls, each returning an FensatixResponse.
        /// </summary>
        Task<FensatixResponse> UpdateNotesAsync();
        Task<FensatixResponse> UpdatePrognosisAsync();
    }
}
