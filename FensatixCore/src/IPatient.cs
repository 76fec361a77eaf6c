/*
 * Extends a client with clinical details: age, sex, unique identifiers, blood group, genotype,
 * patient type, assigned clinician, creator, and next-of-kin information held as flat strings
 * rather than an INextOfKin. Its async members admit and discharge the patient, reload it, and
 * fetch the visits, drugs, medication chart, labs, imaging and active diagnoses tied to it.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;

namespace Fensatix.Core
{
    public interface IPatient : IClient
    {
        Age Age { get; set; }

        string Sex { get; set; }

        List<UniqueID> UniqueIdentifiers { get; set; }

        string NextOfKinName { get; set; }

        string NextOfKinAddress { get; set; }

        string NextOfKinRelationship { get; set; }

        string NextOfKinPhone { get; set; }

        string BloodGroup { get; set; }

        string Genotype { get; set; }

        PatientType PatientType { get; set; }

        IClinician Clinician { get; set; }

        ApplicationUser CreatedBy { get; }

        /// <summary>
        /// Admission needs the visit, notes, clinician and ward, and returns an FensatixResponse.
        /// </summary>
        Task<FensatixResponse> AdmitAsync(IClinicVisit visit, string admissionNotes, IClinician admittingClinician, IWard ward);

        Task<FensatixResponse> DischargeAsync();

        /// <summary>
        /// Visits come back as a BindingList that a UI can bind to directly, while drugs, labs,
        /// imaging and diagnoses come back as plain enumerables.
        /// </summary>
        Task<BindingList<IClinicVisit>> GetClinicVisitsAsync();

        Task<IEnumerable<IPatientDrug>> GetDrugsAsync();

        Task<IMedicationChart> GetMedicationChartAsync();

        Task<IEnumerable<IPatientLab>> GetLabsAsync();

        Task<IEnumerable<IPatientImaging>> GetImagingAsync();

        Task<IEnumerable<IDiagnosis>> GetActiveDiagnosesAsync();

        Task RefreshAsync();
    }
}
