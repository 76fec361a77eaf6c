using System;

namespace Fensatix.Core
{
    /// <summary>
    /// Represents a drug that is prescribed to a patient with all relevant information ready for printing and presentation
    /// </summary>
    public interface IPatientDrug : System.IFormattable, IEquatable<IPatientDrug>
    {
        // properties
        public int ID { get; set; }
        string DosageForm { get; set; }
        public IDrug Drug { get; set; }
        IDrugDose? Dose { get; set; }
        IDosageSchedule? DosageSchedule { get; set; }
        public IDrugDose GetTotalDrugAmount { get; }
        public bool IsDispensed { get; set; }
        bool IsServing { get; set; }
        public bool IsServed { get; set; }
        bool IsDiscontinued { get; set; }
        public DateTime Created { get; set; }
        public int PatientID { get; set; }
        public int PrescribedBy { get; set; }
        public int VisitID { get; set; }

        /// <summary>
        /// Both checks exclude served and discontinued drugs, so at present they are always equal.
        /// </summary>
        public bool CanServe => !IsDiscontinued && !IsServed;
        public bool CanDiscontinue => !IsServed && !IsDiscontinued;
    }
}
