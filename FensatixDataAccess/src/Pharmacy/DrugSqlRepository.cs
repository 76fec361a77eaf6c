/*
 * Keeps process-wide static lists of drugs, dosage forms, drug classes, strengths and schedules,
 * and reloads the drug list from SQL Server. The static constructor seeds the fixed form and class
 * lists; RefreshAsync reads every drug row and replaces the shared list's contents in place.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using Fensatix.Core;

namespace Fensatix.DataAccess.Pharmacy
{
    public class DrugSqlRepository
    {
        /// <summary>
        /// One list instance lives for the whole process, so callers holding KnownDrugs see each
        /// refresh.
        /// </summary>
        static List<Drug> knownDrugs;
        public static List<Drug> KnownDrugs { get { return knownDrugs; } }

        public static List<string> KnownClasses { get; private set; }

        public static List<string> AvailableDosageForms { get; private set; }

        public static List<IDrugDose> AvailableStrengths { get; private set; }

        public static List<IDosageSchedule> ApprovedSchedules { get; private set; }

        static DrugSqlRepository()
        {
            knownDrugs = new List<Drug>();
            AvailableDosageForms = new List<string>() { "Other", "Tablets/Capsules", "Syrups/Suspensions", "IV Fluids", "Injectables", "Creams/Ointments/Lotions", "Eye/Ear Drops" };
            AvailableStrengths = new List<IDrugDose>();
            ApprovedSchedules = new List<IDosageSchedule>();
            KnownClasses = new List<string>() { "Pain Killers", "Antibiotics", "Antidiabetics", "Antihypertensives", "Antiulcer" };
        }

        public static async Task RefreshAsync()
        {
            using (SqlConnection connection = new SqlConnection(FensatixSettings.ConnectionString))
            using (SqlCommand command = connection.CreateCommand())
            {
                await connection.OpenAsync();

                command.CommandText = "select id, drug_name, max_daily_dose from drug";
                SqlDataReader reader = await command.ExecuteReaderAsync();

                List<Drug> drugs = new List<Drug>();

                while (await reader.ReadAsync())
                {
                    // A NULL max_daily_dose gives a drug with a null dose; other values are parsed
                    // by DrugDosage.FromString.
                    drugs.Add(new Drug(reader.GetString("drug_name"), reader["max_daily_dose"] is DBNull ? null : DrugDosage.FromString(reader.GetString("max_daily_dose"))) { ID = reader.GetInt32("id") });
                }

                // An empty result leaves the previous drugs untouched rather than clearing the
                // cache.
                if (drugs.Count > 0)
                {
                    knownDrugs.Clear();
                    foreach (Drug drug in drugs)
                        knownDrugs.Add(drug);
                }
            }
        }
    }
}
