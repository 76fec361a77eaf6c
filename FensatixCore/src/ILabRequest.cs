using System.Collections.Generic;

namespace Fensatix.Core
{
    /// <summary>
    /// Holds several investigations and links to an ISale as its receipt.
    /// </summary>
    public interface ILabRequest : IBusinessObject
    {
        string LabNumber { get; set; }
        string ClinicalDiagnosis { get; set; }
        ISale Receipt { get; set; }
        List<IMedLabInvestigation> Investigations { get; set; }


        /// <summary>
        /// For patient test mapping purposes
        /// </summary>
        IPatient Patient { get; set; }

        /// <summary>
        /// For patient test mapping purposes
        /// </summary>
        ILabResult Result { get; set; }
    }
}
