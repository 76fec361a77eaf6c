/*
 * An imaging ordered in a visit: who prescribed it, its result status with three read-only
 * progress flags, and the imaging request behind it.
 */
using System;

namespace Fensatix.Core
{
    public interface IPatientImaging
    {
        int ID { get; set; }
        DateTime Created { get; set; }
        int PrescribedBy { get; set; }
        int VisitID { get; set; }

        string Imaging { get; set; }
        TestResultStatus Status { get; set; }
        bool IsNotStarted { get; }
        bool IsInProgress { get; }
        bool Isready { get; }
        IImagingRequest Request { get; set; }
    }
}
