using System.Collections.Generic;

namespace Fensatix.Core
{
    /// <summary>
    /// ClinicDays is a plain list, so this contract does not prevent duplicate days.
    /// </summary>
    public interface IClinic : IBusinessObject
    {
        /// <summary>
        /// The days in a week the clinic operates
        /// </summary>
        List<System.DayOfWeek> ClinicDays { get; set; }

        /// <summary>
        /// The maximum number of patients per day
        /// </summary>
        int MaximumNumberOfPatientsPerClinicDay { get; set; }
    }
}
