/*
 * Keeps a shared in-memory cache of clinicians and writes new clinicians to SQL Server. SaveAsync
 * inserts a person row, a users row with a hashed passcode, one userlocations row per location and
 * a clinician row, all in one transaction through a single reused command whose parameters
 * accumulate from one statement to the next. Only after the commit does it add the clinician to
 * the static list and dictionary. RefreshAsync reads every person joined to users and clinician
 * and replaces both caches with the result. Both caches are static, so every instance and caller
 * shares them.
 */
using Microsoft.Data.SqlClient;
using System.ComponentModel;
using System.Data;
using Fensatix.Core;

namespace Fensatix.DataAccess.Clinic;

public class ClinicianSqlRepository
{
    /// <summary>
    /// A BindingList raises ListChanged, so anything bound to it sees the adds in SaveAsync and the
    /// Clear in RefreshAsync.
    /// </summary>
    private static readonly BindingList<Clinician> all = [];
    /// <summary>
    /// Keyed by person id, and kept in step with the list by both SaveAsync and RefreshAsync.
    /// </summary>
    private static readonly Dictionary<int, Clinician> allById = [];

    public static BindingList<Clinician> All
    {
        get { return all; }
    }

    public static Dictionary<int, Clinician> AllById
    {
        get { return allById; }
    }

    public async Task<FensatixResponse> SaveAsync(Clinician clinician, string passCode, List<int> locationIDs)
    {
        using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await newcon.OpenAsync();
        // If any statement throws before Commit, the exception propagates and disposing the
        // connection rolls back the uncommitted inserts, so no rows and no cache entries are
        // added.
        SqlTransaction transaction = newcon.BeginTransaction();
        SqlCommand command;
        SqlDataReader reader;

        command = newcon.CreateCommand();
        command.Transaction = transaction;
        command.Connection = newcon;
        command.Parameters.AddWithValue("@firstname", clinician.FirstName);
        // Optional text that is null, empty or whitespace is stored as NULL rather than as an
        // empty string.
        command.Parameters.AddWithValue("@othernames", string.IsNullOrWhiteSpace(clinician.OtherNames) ? (object)DBNull.Value : clinician.OtherNames);
        command.Parameters.AddWithValue("@email", string.IsNullOrWhiteSpace(clinician.Email) ? (object)DBNull.Value : clinician.Email);
        command.Parameters.AddWithValue("@address", string.IsNullOrWhiteSpace(clinician.Address) ? (object)DBNull.Value : clinician.Address);
        command.Parameters.AddWithValue("@phone", string.IsNullOrWhiteSpace(clinician.Phone) ? (object)DBNull.Value : clinician.Phone);
        command.Parameters.AddWithValue("@country", string.IsNullOrWhiteSpace(clinician.Country) ? (object)DBNull.Value : clinician.Country);
        command.Parameters.AddWithValue("@city", string.IsNullOrWhiteSpace(clinician.City) ? (object)DBNull.Value : clinician.City);
        command.Parameters.AddWithValue("@isinactive", clinician.IsInactive);
        // An AssociatedUser of 0 means none and is stored as NULL.
        command.Parameters.AddWithValue("@userass", clinician.AssociatedUser == 0 ? DBNull.Value : clinician.AssociatedUser);
        // The OUTPUT clause returns the generated id and created time, which the loop below copies
        // into the clinician.
        command.CommandText = @"insert into person (firstname, othernames, email, address, phone, country, city, isinactive, userass) output inserted.id, inserted.created values (
                            @firstname, @othernames, @email, @address, @phone, @country, @city, @isinactive, @userass)";
        reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            clinician.ID = reader.GetInt32(0);
            clinician.Created = reader.GetDateTime(1);
        }

        // The reader must be closed before the same command can run again on this connection.
        await reader.CloseAsync();
        // Parameters from the person insert stay on the command, and the users insert reuses
        // @email from it.
        command.Parameters.AddWithValue("@person_id", clinician.ID);
        command.Parameters.AddWithValue("@passcode", Security.GetHashString(passCode));
        command.CommandText = @"insert into users (person_id, email, passcode) values (
                            @person_id, @email, @passcode)";
        reader = await command.ExecuteReaderAsync();
        await reader.CloseAsync();
        // One parameter object gets a new Value for each location, so one row is inserted per id,
        // and an empty list inserts none.
        SqlParameter locid = command.Parameters.Add("@locid", System.Data.SqlDbType.Int);
        // With no column list, values go in table column order: person id, then location id.
        command.CommandText = @"insert into userlocations values (@person_id, @locid)";
        foreach (int locationID in locationIDs)
        {
            locid.Value = locationID;
            await command.ExecuteNonQueryAsync();
        }

        command.CommandText = @"insert into clinician (person_id, is_consultant, specialty, qualification, department, title, fees, follow_up_fees) values (
                            @person_id, @is_consultant, @specialty, @qualification, @department, @title, @fees, @follow_up_fees)";
        // Parameters are bound when the command executes, so adding them after setting CommandText
        // works.
        command.Parameters.AddWithValue("@is_consultant", clinician.IsConsultant);
        command.Parameters.AddWithValue("@specialty", clinician.Specialty);
        // A null title becomes an empty string, while the other clinician fields are passed as
        // they are.
        command.Parameters.AddWithValue("@title", clinician.Title ?? string.Empty);
        command.Parameters.AddWithValue("@qualification", clinician.Qualification);
        command.Parameters.AddWithValue("@department", clinician.Department);
        command.Parameters.AddWithValue("@fees", clinician.Fees);
        command.Parameters.AddWithValue("@follow_up_fees", clinician.FollowUpFees);
        await command.ExecuteNonQueryAsync();

        // The caches are updated only after the commit succeeds.
        transaction.Commit();
        all.Add(clinician);
        // Assigning through the indexer overwrites an existing entry with the same id rather than
        // throwing.
        allById[clinician.ID] = clinician;
        // A failure surfaces as an exception, so a returned response is always a success.
        return new FensatixResponse(true, "Success");
    }

    public static async Task RefreshAsync()
    {
        await using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = connection.CreateCommand();
        await connection.OpenAsync();
        command.CommandText = @"select firstname, othernames, a.email, [address], phone, country, city, isinactive, userass, 
                                created, id, qualification, title, specialty, is_consultant, department, fees, follow_up_fees
                                from (person a inner join users b on a.id = b.person_id) inner join clinician c on a.id = c.person_id";
        SqlDataReader reader = await command.ExecuteReaderAsync();
        // Rows are read into a local list first, so an exception while reading leaves the caches
        // as they were.
        List<Clinician> list = [];
        while (await reader.ReadAsync())
        {
            // Null email and othernames stay null, while null address, phone, country and city
            // become empty strings; null userass becomes 0, matching how saving turns 0 into null.
            Clinician record = new(reader.GetString("firstname"), reader["email"] is DBNull ? null : reader.GetString("email"), reader["othernames"] is DBNull ? null : reader.GetString("othernames"), reader["userass"] is DBNull ? 0 : reader.GetInt32("userass"))
            {
                Address = reader["address"] is DBNull ? string.Empty : reader.GetString("address"),
                Phone = reader["phone"] is DBNull ? string.Empty : reader.GetString("phone"),
                Country = reader["country"] is DBNull ? string.Empty : reader.GetString("country"),
                City = reader["city"] is DBNull ? string.Empty : reader.GetString("city"),
                IsInactive = reader.GetBoolean("isinactive"),
                Created = reader.GetDateTime("created"),
                ID = reader.GetInt32("id"),
                Qualification = reader.GetString("qualification"),
                Title = reader.GetString("title"),
                Specialty = reader.GetString("specialty"),
                IsConsultant = reader.GetBoolean("is_consultant"),
                Department = (Department)reader.GetInt32("department"),
                Fees = reader.GetDecimal("fees"),
                FollowUpFees = reader.GetDecimal("follow_up_fees")
            };
            list.Add(record);
        }

        // An empty result leaves the previous caches in place instead of clearing them.
        if (list.Count > 0)
        {
            All.Clear();
            AllById.Clear();
            foreach (var record in list)
            {
                All.Add(record);
                AllById[record.ID] = record;
            }
        }

        await reader.CloseAsync();
    }
}
