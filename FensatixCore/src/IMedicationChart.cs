/*
 * A patient's medication chart holding the list of charted drugs.
 */
using System.Collections.Generic;

namespace Fensatix.Core
{
    public interface IMedicationChart : IBusinessObject
    {
        List<IMedicationChartDrug> Medications { get; set; }
        IPatient Patient { get; set; }
    }
}
