/*
 * Models one drug prescribed to a patient: a dosage form, a drug, a dose and a schedule, plus ID,
 * patient, visit, prescriber and status fields. Each wrapped property setter goes through
 * SetProperty, which raises PropertyChanged only when the stored value really changes. There are
 * two notions of equality: comparing with another PatientDrug looks at the four prescription
 * fields, while comparing through IPatientDrug looks at ID alone. The hash and the text form are
 * built from the four prescription fields.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fensatix.Core
{
    /// <summary>
    /// The primary constructor only fills the four prescription fields; ID, Created, PatientID,
    /// VisitID and PrescribedBy start at their defaults until set.
    /// </summary>
    public class PatientDrug(string dosageForm, IDrug drug, IDrugDose dose, IDosageSchedule dosageSchedule) : IPatientDrug, IFormattable, IEquatable<IPatientDrug?>, IEquatable<PatientDrug?>, INotifyPropertyChanged
    {
        private int id;
        private string dosageForm = dosageForm;
        private IDrug drug = drug;
        private IDrugDose dose = dose;
        private IDosageSchedule dosageSchedule = dosageSchedule;
        private DateTime created;
        private int patientID;
        private int visitID;
        private int prescribedBy;

        public int ID { get => id; set => SetProperty(value, ref id); }
        public string DosageForm { get => dosageForm; set => SetProperty(value, ref dosageForm); }

        public IDrug Drug
        { get => drug; set => SetProperty(value, ref drug); }

        public IDrugDose Dose
        { get => dose; set => SetProperty(value, ref dose);}

        public IDosageSchedule DosageSchedule
        { get => dosageSchedule; set => SetProperty(value, ref dosageSchedule);}

        public DateTime Created
        { get => created; set => SetProperty(value, ref created); }

        public int PatientID
        { get => patientID; set => SetProperty(value, ref patientID); }
        public int VisitID
        {get => visitID; set => SetProperty(value, ref visitID);}

        public int PrescribedBy
        { get => prescribedBy; set => SetProperty(value, ref prescribedBy);}

        /// <summary>
        /// Multiplies the per-dose amount by the schedule's total dose count and keeps the dose
        /// unit; for example, an Amount of 2 over a schedule with 15 total doses gives 30 of that
        /// unit.
        /// </summary>
        public IDrugDose GetTotalDrugAmount
        {
            get
            {
                return new DrugDosage(dose.Amount* dosageSchedule.GetTotalDoses(), dose.Unit);
            }
        }

        /// <summary>
        /// The four status flags are plain auto-properties, so changing them raises no
        /// PropertyChanged event.
        /// </summary>
        public bool IsDispensed
        {
            get; set;
        }

        public bool IsServing
        {
            get; set;
        }

        public bool IsServed
        {
            get; set;
        }

        public bool IsDiscontinued
        {
            get; set;
        }


        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Field-wise comparison that ignores ID, patient, visit, prescriber, creation time and the
        /// status flags.
        /// </summary>
        public bool Equals(PatientDrug? other)
        {
            return other is not null &&
                   other.dosageForm == dosageForm &&
                   other.drug == drug &&
                   other.dose == dose &&
                   other.dosageSchedule == dosageSchedule;
        }

        /// <summary>
        /// A PatientDrug argument takes the field-wise path before the IPatientDrug check, so the
        /// ID-only comparison applies only to other IPatientDrug implementations.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if(obj is PatientDrug other) return Equals(other);
            if(obj is IPatientDrug pt) return Equals(pt);
            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(dosageForm.GetHashCode(), drug.GetHashCode(), dose.GetHashCode(), dosageSchedule.GetHashCode());
        }

        public override string? ToString()
        {
            return dosageForm + " " + drug.ToString() + " " + dose.ToString() + " " + dosageSchedule.ToString();
        }

        /// <summary>
        /// object.Equals handles null on either side; when the values match, nothing is stored, no
        /// event fires and false is returned, otherwise the caller's property name is sent with the
        /// notification.
        /// </summary>
        protected bool SetProperty<T>(T value, ref T storage, [CallerMemberName] string propertyName = "")
        {
            if (object.Equals(storage, value)) return false;
            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The format string and provider are ignored; the result is the same as the parameterless
        /// ToString.
        /// </summary>
        public string ToString(string? format, IFormatProvider? formatProvider)
        {
            return ToString();
        }

        public bool Equals(IPatientDrug? other)
        {
            return other is not null && other.ID == this.ID;
        }
    }
}
