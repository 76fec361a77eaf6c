/*
 * A lab test ordered for a patient in a visit: who prescribed it, its result status with three
 * read-only progress flags, and the lab request.
 */
using System;

namespace Fensatix.Core
{
    public interface IPatientLab
    {
        bool IsNotStarted { get; }
        bool IsInProgress { get; }
        bool Isready { get; }
        int ID { get; set; }
        string LabTest { get; set; }
        TestResultStatus Status { get; set; }
        DateTime Created { get; set; }
        int PatientID { get; set; }
        int PrescribedBy { get; set; }
        int VisitID { get; set; }

        ILabRequest Result { get; set; }
    }
}
