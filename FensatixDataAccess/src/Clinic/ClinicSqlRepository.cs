/*
 * Writes new clinics to SQL Server and loads all clinics back into a static in-process cache made
 * of a BindingList and an ID dictionary. SaveAsync runs three inserts in one transaction: a
 * business_location row whose new id and creation time come back through OUTPUT, a clinic row
 * keyed by that id, and one clinic_days row per clinic day. It adds the clinic to the cache only
 * after commit. RefreshAsync joins business_location to clinic, finds each administrator in
 * ApplicationUserSqlRepository.All, then runs one query per clinic for its days. It replaces the
 * cache contents only when at least one clinic came back. SaveAsync also needs
 * ActivitySession.CurrentSession set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.ComponentModel;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace Fensatix.DataAccess.Clinic;

public class ClinicSqlRepository : SqlRepository<Core.Clinic>
{
    /// <summary>
    /// A BindingList raises ListChanged on Add and Clear, so bound controls follow the cache; both
    /// methods keep it in step with allById.
    /// </summary>
    private static readonly BindingList<Core.Clinic> all = [];
    private static readonly Dictionary<int, Core.Clinic> allById = [];

    public static BindingList<Core.Clinic> All => all;

    public static Dictionary<int, Core.Clinic> AllById => allById;

    /// <summary>
    /// One command object serves all three inserts, so parameters pile up on it and each later
    /// statement uses only the names it refers to.
    /// </summary>
    public override async Task<FensatixResponse> SaveAsync(Core.Clinic clinic)
    {
        using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        var command = newcon.CreateCommand();
        command.Transaction = transaction;
        command.Connection = newcon;

        command.Parameters.AddWithValue("@locationname", clinic.Name);
        command.Parameters.AddWithValue("@administrator", clinic.Administrator.ID);
        command.Parameters.AddWithValue("@isstore", clinic.IsStore);
        // Blank or whitespace-only text is stored as NULL, and RefreshAsync turns NULL back into
        // an empty string, so such fields come back as "".
        command.Parameters.AddWithValue("@email",
            !string.IsNullOrWhiteSpace(clinic.Email) ? clinic.Email : DBNull.Value);
        command.Parameters.AddWithValue("@containsInventory", clinic.ContainsInventory);
        command.Parameters.AddWithValue("@phone",
            !string.IsNullOrWhiteSpace(clinic.Phone) ? clinic.Phone : DBNull.Value);
        command.Parameters.AddWithValue("@address", !string.IsNullOrWhiteSpace(clinic.Address)
            ? clinic.Address : DBNull.Value);
        command.Parameters.AddWithValue("@city", !string.IsNullOrWhiteSpace(clinic.City)
            ? clinic.City : DBNull.Value);
        command.Parameters.AddWithValue("@country", !string.IsNullOrWhiteSpace(clinic.Country)
            ? clinic.Country : DBNull.Value);
        command.Parameters.AddWithValue("@isinactive", clinic.IsInactive);
        command.Parameters.AddWithValue("@userass", clinic.AssociatedUser);
        // The new row's business_location column gets the current session's location ID, so saving
        // with no current session fails here.
        command.Parameters.AddWithValue("@location", ActivitySession.CurrentSession.Location.ID);

        command.CommandText = @"insert into business_location ([loc_name],
                [administrator], [is_store], [email], [contains_inventory], [phone], [loc_address], [city], 
                [country], [business_location], [is_inactive], [userass]) output inserted.id, inserted.created values (@locationname, @administrator, @isstore,
                @email, @containsinventory, @phone, @address, @city, @country, @location, @isinactive, @userass)";

        // OUTPUT returns one row holding the generated id and created value; copying the id onto
        // the clinic lets the next two inserts use it.
        SqlDataReader reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            clinic.ID = reader.GetInt32(0);
            clinic.Created = reader.GetDateTime(1);
        }

        await reader.CloseAsync();

        command.CommandText = "insert into clinic (location_id, maximum_patients) values (@id, @maximum_patients)";

        // @id can only be added now, because the id exists only after the first insert returned
        // it.
        command.Parameters.AddWithValue("@id", clinic.ID);
        command.Parameters.AddWithValue("@maximum_patients", clinic.MaximumNumberOfPatientsPerClinicDay);

        await command.ExecuteNonQueryAsync();

        command.CommandText = @"insert into clinic_days (clinic_id, day_of_week) values (@id, @day_of_week)";
        // One typed parameter is reused across the loop; for ClinicDays {Monday, Friday} it writes
        // rows (id, 1) and (id, 5).
        SqlParameter? dayParameter = command.Parameters.Add("@day_of_week", SqlDbType.Int);

        foreach (var day in clinic.ClinicDays)
        {
            dayParameter.Value = day;
            await command.ExecuteNonQueryAsync();
        }

        // The cache is touched only after commit, so an insert that throws leaves All and AllById
        // without the clinic.
        transaction.Commit();
        All.Add(clinic);
        AllById[clinic.ID] = clinic;
        return new FensatixResponse(true, "Success");
    }

    public static async Task RefreshAsync()
    {
        using var connection = new SqlConnection(FensatixSettings.ConnectionString);
        using SqlCommand command = connection.CreateCommand();
        await connection.OpenAsync();

        // Values below are read by ordinal, so this column order must be kept: 10 (userass) and 12
        // (business_location) feed the constructor and 13 is the clinic id.
        command.CommandText = @"select [loc_name], [administrator], [is_store], [email], [contains_inventory],
                  [phone], [loc_address], [city], [country], [is_inactive], [userass], [created], [business_location], 
                id, maximum_patients from business_location a inner join clinic b on a.id = b.location_id;select id from business_location where isdefault = 1;";

        var reader = await command.ExecuteReaderAsync();

        List<Core.Clinic> clinics = [];

        while (await reader.ReadAsync())
        {
            // First throws when the administrator ID is absent from
            // ApplicationUserSqlRepository.All, so the user cache must be loaded before clinics.
            clinics.Add(new Core.Clinic(reader.GetString(0), 
                ApplicationUserSqlRepository.All.Where(x=> x.ID == reader.GetInt32(1)).First(), reader.GetInt32(10), reader.GetInt32(12))
            {
                IsStore = reader.GetBoolean(2),
                Email = reader[3] is DBNull ? string.Empty : reader.GetString(3),
                ContainsInventory = reader.GetBoolean(4),
                Phone = reader[5] is DBNull ? string.Empty : reader.GetString(5),
                Address = reader[6] is DBNull ? string.Empty : reader.GetString(6),
                City = reader[7] is DBNull ? string.Empty : reader.GetString(7),
                Country = reader[8] is DBNull ? string.Empty : reader.GetString(8),
                IsInactive = reader.GetBoolean(9),
                Created = reader.GetDateTime(11),
                ID = reader.GetInt32(13),
                MaximumNumberOfPatientsPerClinicDay = reader.GetInt32(14)
            });
        }

        await reader.CloseAsync();

        // The parameter is added once and only its value changes, giving one extra query per
        // clinic; three clinics mean three day queries.
        var IdParameter = command.Parameters.Add("@id", SqlDbType.Int);

        foreach (var clinic in clinics)
        {
            IdParameter.Value = clinic.ID;
            command.CommandText = @"select day_of_week from clinic_days where clinic_id = @id";

            var reader2 = await command.ExecuteReaderAsync();

            while (await reader2.ReadAsync())
            {
                // The stored integer is cast straight to DayOfWeek, matching SaveAsync, which
                // writes the enum values (0 Sunday to 6 Saturday).
                clinic.ClinicDays.Add((DayOfWeek)reader2.GetInt32(0));
            }

            await reader2.CloseAsync();
        }

        // An empty result keeps the previous cache; otherwise both collections are cleared and
        // refilled with new Clinic objects, so objects held from earlier are no longer in them.
        if(clinics.Count > 0)
        {
            All.Clear();
            AllById.Clear();

            foreach (var clinic in clinics)
            {
                All.Add(clinic);
                AllById[clinic.ID] = clinic;
            }
        }
    }
}
