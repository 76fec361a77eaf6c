/*
 * Stores, clears and restores a single signed-in activity session in a local SQLite file under the
 * user's roaming ApplicationData folder. Saving creates the session table if needed, replaces any
 * row with the same session ID and inserts the new row. Loading reads the stored row back,
 * resolves the user through ApplicationUserSqlRepository and the location through
 * BusinessLocationSqlRepository.AllById, then installs the user as the AppDomain's thread
 * principal. Clearing and loading both check first that the file exists and that sqlite_master
 * lists the table, so a machine with nothing saved gets a failure response or null instead of an
 * exception.
 */
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Fensatix.Core;

namespace Fensatix.DataAccess.Base;

/// <summary>
/// Keeps the signed-in session in a SQLite file, fensatix_local.db, under the user's ApplicationData
/// folder, in a table named session.
/// </summary>
public class ActivitySessionSqliteRepository 
{
    /// <summary>
    /// Empties the whole session table, not only the current session's row, and reports a missing
    /// file or table as a failure response rather than throwing.
    /// </summary>
    public static async Task<FensatixResponse> TryClearLocalSessionAsync()
    {
        if(!File.Exists(Path.Combine(
             Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Worxpace", @"fensatix_local.db")))
            return new FensatixResponse(false, "Cannot find a local session object!");

        string source = "Data Source=" + Path.Combine(
             Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Worxpace", @"fensatix_local.db");

        await using SqliteConnection connection = new SqliteConnection(source);
        await using SqliteCommand command = connection.CreateCommand();
        await connection.OpenAsync();

        // Any returned row means the table exists; running the delete against a missing table
        // would throw instead of giving the failure response below.
        command.CommandText = @"select * from sqlite_master where type = 'table' and name = 'session'";

        using (var reader0 = await command.ExecuteReaderAsync())
        {
            if (!reader0.HasRows)
            {
                await reader0.CloseAsync();
                return new FensatixResponse(false, "Cannot find the table specified!" );
            }

            // The schema reader is closed before the same command gets new text and is executed
            // again.
            await reader0.CloseAsync();

            command.CommandText = @"delete from session";
            await command.ExecuteNonQueryAsync();
        }

        return FensatixResponse.Success;
    }

    /// <summary>
    /// Forwards to SaveLocalAsync unchanged, so both names write the same row.
    /// </summary>
    public static async Task SaveAutoLoginInfo(ActivitySession session)
    {
        await SaveLocalAsync(session);
    }

    public static async Task SaveLocalAsync(ActivitySession session)
    {
        string source = @$"Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
            @"Galrirex Worxpace", @"fensatix_local.db");
        using SqliteConnection newcon = new SqliteConnection(source);
        using SqliteCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();

        // The columns have no declared types, so SQLite keeps each value with the type it was
        // bound with; LoadLocalSessionAsync reads them back with GetInt32, GetString and
        // GetDateTime.
        command.CommandText = @"CREATE TABLE IF NOT EXISTS session (
                        id,
                        locationid,
                        userid,
                        device,
                        starttime
                    );";

        await command.ExecuteNonQueryAsync();

        // remove previously saved sessions
        command.Parameters.AddWithValue("@id", session.ID);
        // Only a row with this session's ID is removed, so rows saved under other IDs stay in the
        // table alongside the new one.
        command.CommandText = "delete from session where id = @id";
        await command.ExecuteNonQueryAsync();

        var transaction = newcon.BeginTransaction();
        // Microsoft.Data.Sqlite requires a command on a connection with an open transaction to be
        // enlisted in it, so this assignment must come before the insert runs.
        command.Transaction = transaction;

        // The @id parameter added for the delete is still on the command and supplies the insert's
        // id column.
        command.Parameters.AddWithValue("@locationid", session.Location.ID);
        command.Parameters.AddWithValue("@userid", session.HostUser.ID);
        command.Parameters.AddWithValue("@device", session.HostDevice);
        command.Parameters.AddWithValue("@starttime", session.StartTime);

        command.CommandText = @"insert into session ([id], [locationid]
                  ,[userid]
                  ,[device], [starttime]) values 
	              (@id, @locationid, @userid, @device, @starttime)";

        await command.ExecuteNonQueryAsync();
        await transaction.CommitAsync();
    }

    /// <summary>
    /// Returns null when the file, the table or any row is missing, or when the stored user ID
    /// finds no user.
    /// </summary>
    public static async Task<ActivitySession?> LoadLocalSessionAsync()
    {
        if(!File.Exists(Path.Combine(
             Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Worxpace", @"fensatix_local.db")))
            return null;

        string source = "Data Source=" + Path.Combine(
             Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Worxpace", @"fensatix_local.db");

        await using SqliteConnection connection = new SqliteConnection(source);
        await using SqliteCommand command = connection.CreateCommand();
        await connection.OpenAsync();

        command.CommandText = @"select * from sqlite_master where type = 'table' and name = 'session'";

        using (var reader0 = await command.ExecuteReaderAsync())
        {
            if (!reader0.HasRows)
            {
                await reader0.CloseAsync();
                return null;
            }

            await reader0.CloseAsync();

            command.CommandText = @"select [id], [locationid]
                  ,[userid]
                  ,[device], [starttime] from session";

            using (var reader = await command.ExecuteReaderAsync())
            {
                if (!reader.HasRows)
                {
                    await reader.CloseAsync();
                    return null;
                }

                ActivitySession session;
                int id = 0;
                int locationId = 0, userId = 0;
                string device = string.Empty;
                DateTime startTime = DateTime.MinValue;

                // Each row overwrites the locals, so when several rows exist the last one SQLite
                // returns wins; for rows with ids 3 then 7 the session gets id 7.
                while (await reader.ReadAsync())
                {
                    id = reader.GetInt32(0);
                    locationId = reader.GetInt32(1);
                    userId = reader.GetInt32(2);
                    device = reader.GetString(3);
                    startTime = reader.GetDateTime(4);
                }

                await reader.CloseAsync();

                // The user comes from the SQL Server user repository by the stored ID, so loading
                // needs that database reachable as well as the local file.
                var user = await new ApplicationUserSqlRepository().RetrieveAsync(userId);

                if (user != null)
                {
                    // The framework lets the AppDomain's default thread principal be set only
                    // once; a second call in the same process throws.
                    AppDomain.CurrentDomain.SetThreadPrincipal(user);
                    // The dictionary indexer throws KeyNotFoundException when the location ID is
                    // absent, so the location cache must be filled before this runs.
                    var location = BusinessLocationSqlRepository.AllById[locationId];
                    session = new ActivitySession(user, location) { ID = id, HostDevice = device, StartTime = startTime };
                    return session;
                }
            }
        }

        return null;
    }
}
