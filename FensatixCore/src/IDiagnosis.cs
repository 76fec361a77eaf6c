/*
 * One diagnosis recorded for a patient during a visit, with its recorder, extra information,
 * certainty type and an inactive flag.
 */
using System;
namespace Fensatix.Core
{
    public interface IDiagnosis
    {
        string Name { get; set; }
        DateTime Created { get; set; }
        int PatientID { get; set; }
        int TakenBy { get; set; }
        int VisitID { get; set; }
        string AdditionalInfo { get; set; }
        DiagnosisType DiagnosisType { get; set; }
        bool IsInactive { get; set; }
    }
}
