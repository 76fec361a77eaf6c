/*
 * One drug on a medication chart: its identity, whether it is active, the patient drug, when the
 * first dose is due, and the list of scheduled medication points.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Fensatix.Core
{
    public interface IMedicationChartDrug : IEquatable<IMedicationChartDrug>
    {
        int ID { get; set; }

        bool Active { get; set; }

        IPatientDrug Drug { get; set; }

        DateTime TimeOfFirstDose { get; set; }

        List<IMedicationPoint> MedicationPoints { get; set; }
    }
}
