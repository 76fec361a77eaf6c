/*
 * Represents one suggested prescription line: a dosage form, a drug, a dose and a schedule, with
 * change notification on the wrapped properties. On first use of the type, the static constructor
 * loads every suggestion from a tab-separated text file into a shared static list. Equality and
 * hashing are field-wise over the four prescription fields, and the text form joins them with
 * spaces.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fensatix.Core
{
    public class PrescriptionLine(string dosageForm, IDrug drug, IDrugDose dose, IDosageSchedule dosageSchedule) : IPrescriptionLine, IEquatable<PrescriptionLine?>, INotifyPropertyChanged
    {
        private string dosageForm = dosageForm;
        private IDrug drug = drug;
        private IDrugDose dose = dose;
        private IDosageSchedule dosageSchedule = dosageSchedule;
        private static List<PrescriptionLine>? suggestions;
        /// <summary>
        /// Exposes the shared list instance itself, so any change made through it is seen by every
        /// caller.
        /// </summary>
        public static List<PrescriptionLine>? Suggestions => suggestions;


        public string DosageForm { get => dosageForm; set => SetProperty(value, ref dosageForm); }

        public IDrug Drug
        { get => drug; set => SetProperty(value, ref drug); }

        public IDrugDose Dose
        { get => dose; set => SetProperty(value, ref dose);}

        public IDosageSchedule DosageSchedule
        { get => dosageSchedule; set => SetProperty(value, ref dosageSchedule);}

        public IDrugDose GetTotalDrugAmount
        {
            get
            {
                return new DrugDosage(dose.Amount * dosageSchedule.GetTotalDoses(), dose.Unit);
            }
        }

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
        /// Runs once, before the type is first used. The relative file name resolves against the
        /// process's current directory, and if this constructor throws, the type can no longer be
        /// used and later uses fail with a type-initialization exception.
        /// </summary>
        static PrescriptionLine()
        {
            suggestions = [];
            // Splitting on '\n' and trimming each entry also strips the '\r' of CRLF line endings,
            // and blank lines are skipped below.
            var lines = new StreamReader("prescriptionlines.txt").ReadToEnd().Split('\n').Select(x => x.Trim());
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                // Columns: 0 dosage form, 1 drug name, 2 dose text, 3 schedule text, optional 4
                // comma-separated indications. A non-blank line with fewer than four columns makes
                // the indexing throw. For example, a fifth column "a,b" adds the indications "a"
                // and "b", which are not trimmed.
                var pl = line.Split('\t');
                var drug = new Drug(pl[1]);
                if (pl.Length > 4 && !string.IsNullOrWhiteSpace(pl[4]))
                {
                    foreach (var str in pl[4].Split(','))
                    {
                        drug.Indications.Add(new DrugIndication(str));
                    }
                }

                // A new Drug is built for every line, so two lines naming the same drug hold
                // separate Drug instances.
                suggestions.Add(new PrescriptionLine(pl[0], drug, DrugDosage.FromString(pl[2]), Fensatix.Core.DosageSchedule.FromString(pl[3])));
            }
        }

        /// <summary>
        /// Compares only the four prescription fields, so the status flags play no part in
        /// equality.
        /// </summary>
        public bool Equals(PrescriptionLine? other)
        {
            return other is not null &&
                   other.dosageForm == dosageForm &&
                   other.drug == drug &&
                   other.dose == dose &&
                   other.dosageSchedule == dosageSchedule;
        }

        public override bool Equals(object? obj)
        {
            return (obj is PrescriptionLine other) && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(dosageForm.GetHashCode(), drug.GetHashCode(), dose.GetHashCode(), dosageSchedule.GetHashCode());
        }

        public override string? ToString()
        {
            return dosageForm + " " + drug.ToString() + " " + dose.ToString() + " " + dosageSchedule.ToString();
        }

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
    }
}
