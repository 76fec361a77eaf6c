/*
 * Tracks activity sessions per user and per location in the SQL Server session_data table, where
 * CloseAsync writes session_status 1 and ReOpenAsync writes it back to 0. InitializeAsync and
 * GetCurrentSessionAsync both find the row with status 0 for a user and location, or insert a new
 * one. Only InitializeAsync also registers the result with ActivitySession.SetCurrentSession, and
 * when it inserts a row it also hands the session to ActivitySessionSqliteRepository. The three
 * list methods first read ids and then load each row through RetrieveAsync, so every listed
 * session costs one more connection and query.
 */
using Microsoft.Data.SqlClient;

using System.Data;


using Fensatix.Core;

namespace Fensatix.DataAccess.Base;

/// <summary>
/// SQL Server Implementation of the ActivitySessionRepository
/// </summary>
public class ActivitySessionSqlRepository
{
    public static async Task<bool> InitializeAsync(IApplicationUser user, IBusinessLocation location)
    {
        using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await connection.OpenAsync();

        SqlCommand command = connection.CreateCommand();

        // An inactive user or location ends the call with an exception, so no session row is read
        // or created for it.
        if (user.IsInactive)
            throw new System.Exception("User is Inactive");

        if (location.IsInactive)
            throw new System.Exception("Location is Inactive");


        // Both parameters stay attached to the command and are reused by the insert in the else
        // branch, which only adds @device.
        command.Parameters.AddWithValue("@userid", user.ID);
        command.Parameters.AddWithValue("@location", location.ID);

        command.CommandText = @"SELECT id, starttime FROM session_data
                where userid = @userid and locationid = @location and session_status = 0";
        ActivitySession? session = null;

        var reader = await command.ExecuteReaderAsync();

        if (reader.HasRows)
        {
            // If several rows with status 0 match, each read replaces session, so the last row
            // returned is kept. Because HasRows is true, the loop runs at least once and session
            // is set before SetCurrentSession.
            while (await reader.ReadAsync())
            {
                session = new(user, location)
                {
                    ID = reader.GetInt32(0),
                    StartTime = reader.GetDateTime(1)
                };
            }

            ActivitySession.SetCurrentSession(session);

            await reader.CloseAsync();
        }
        else
        {
            // The reader is closed before the same command runs again, since a connection serves
            // one open reader at a time unless multiple active result sets are enabled.
            await reader.CloseAsync();

            command.Parameters.AddWithValue("@device", Environment.MachineName);

            // The OUTPUT clause returns the new id and starttime in the same round trip, so the
            // insert is executed as a reader rather than as a non-query.
            command.CommandText = @"insert into session_data ([locationid]
                  ,[userid]
                  ,[device]) output inserted.id, inserted.starttime values 
	              (@location, @userid, @device)";

            session = new(user, location);
            var reader1 = await command.ExecuteReaderAsync();

            while (await reader1.ReadAsync())
            {
                session.ID = (int)reader1[0];
                session.StartTime = (DateTime)reader1[1];
            }

            // HostDevice is set locally to the same machine name that was sent as @device, not
            // read back from the inserted row.
            session.HostDevice = Environment.MachineName;

            //Apply to Local Repository
            await ActivitySessionSqliteRepository.SaveAutoLoginInfo(session);

            ActivitySession.SetCurrentSession(session);

            await reader1.CloseAsync();
        }

        // Every path that returns gives true; failures surface as exceptions instead.
        return true;
    }
    /// <summary>
    /// Retrieves teh activity session
    /// </summary>
    /// <param name="connectionString">Connection String</param>
    /// <param name="sessionID">Session ID</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static async Task<ActivitySession> RetrieveAsync(string connectionString, int sessionID)
    {
        ActivitySession? session = null;

        using SqlConnection newcon = new(connectionString);
        await newcon.OpenAsync();
        using SqlCommand command = newcon.CreateCommand();

        command.Parameters.AddWithValue("@sessionid", sessionID);

        command.CommandText = @"select locationid, userid, starttime, endtime, session_status, device 
                                    from session_data where id = @sessionid";

        var reader = await command.ExecuteReaderAsync();

        // An unknown id throws here rather than returning null.
        if (!reader.HasRows)
            throw new Exception("Item not Found in Db");

        while (await reader.ReadAsync())
        {
            // User and location are resolved through the AllById lookups keyed by the userid and
            // locationid columns, not by further queries. A NULL endtime becomes the default
            // DateTime value, and session_status is cast straight to SessionStatus.
            session = new(ApplicationUserSqlRepository.AllById[reader.GetInt32(1)], BusinessLocationSqlRepository.AllById[reader.GetInt32(0)])
            {
                ID = sessionID,
                StartTime = (DateTime)reader[2],
                EndTime = reader[3] is DBNull ? new DateTime() : reader.GetDateTime(3),
                Status = (SessionStatus)reader[4],
                HostDevice = reader.GetString(5),
            };
        }

        return session is null 
            ? throw new Exception("A Db Error has occured while retrieving session!")
            : session;
    }
    /// <summary>
    /// Closes an open session
    /// </summary>
    /// <param name="session">Session</param>
    /// <returns></returns>
    public static async Task CloseAsync(ActivitySession session)
    {
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);

        // The end time comes from the database server clock via GETDATE(), not from this machine.
        await using SqlCommand command = new("update session_data set endtime = GETDATE(), session_status = 1 where id = @par11", newcon);
        command.Parameters.AddWithValue("@par11", session.ID);
        await newcon.OpenAsync();
        await command.ExecuteNonQueryAsync();

        // The local session is cleared only after the update has run; if the update throws, local
        // state is left as it was.
        await ActivitySessionSqliteRepository.TryClearLocalSessionAsync();
    }
    /// <summary>
    /// Re-Opens an already closed session.
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="sessionID">Session ID</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static async Task<FensatixResponse> ReOpenAsync(string connectionString, int sessionID)
    {
        // Zero is rejected before any connection is opened.
        if (sessionID == 0) throw new Exception("Invalid Session ID");

        using SqlConnection newcon = new SqlConnection(connectionString);
        using SqlCommand command = new("update session_data set endtime = null, session_status = 0 where id = @par11", newcon);
        command.Parameters.AddWithValue("@par11", sessionID);
        await newcon.OpenAsync();
        // Success requires exactly one updated row; an id with no matching row affects 0 rows and
        // also gets the failure response.
        return await command.ExecuteNonQueryAsync() == 1
                ? new FensatixResponse(true, "Success")
                : new FensatixResponse(false, "Failre; Attempting to Re-Open Multiple Sessions");
    }
    /// <summary>
    /// Gets All sessings
    /// </summary>
    /// <param name="connectionString"></param>
    /// <returns></returns>
    public static async Task<ActivitySession[]> GetAllSessionsAsync(string connectionString)
    {
        using SqlConnection newcon = new(connectionString);
        using SqlCommand command = new()
        {
            Connection = newcon,
            CommandText = @"select ID from session_data"
        };
        ActivitySession[] sessions = [];

        await newcon.OpenAsync();

        var rd = await command.ExecuteReaderAsync();

        while (await rd.ReadAsync())
        {
            // Each id read triggers a full RetrieveAsync on its own connection, and the array is
            // rebuilt with one more element. For ids 4, 7 and 9 that means three extra connections
            // and three array copies; no rows leaves the empty array.
            sessions = [.. sessions, await RetrieveAsync(connectionString, rd.GetInt32(0))];
        }

        return sessions;
    }
    /// <summary>
    /// Gets all the open sessions
    /// </summary>
    /// <param name="connectionString"></param>
    /// <returns></returns>
    public static async Task<ActivitySession[]> GetOpenSessionsAsync(string connectionString)
    {
        using SqlConnection newcon = new(connectionString);
        using SqlCommand command = new()
        {
            Connection = newcon,
            CommandText = @"select ID from session_data where session_status = 0"
        };
        ActivitySession[] sessions = [];

        await newcon.OpenAsync();

        var rd = await command.ExecuteReaderAsync();

        while (await rd.ReadAsync())
        {
            // Same pattern as GetAllSessionsAsync, limited to rows whose session_status is 0.
            sessions = [.. sessions, await RetrieveAsync(connectionString, rd.GetInt32(0))];
        }

        return sessions;
    }
    /// <summary>
    /// Gets all the closed sessions
    /// </summary>
    /// <param name="connectionString"></param>
    /// <returns></returns>
    public static async Task<ActivitySession[]> GetClosedSessionsAsync(string connectionString)
    {
        using SqlConnection newcon = new SqlConnection(connectionString);
        using SqlCommand command = new()
        {
            Connection = newcon,
            CommandText = @"select ID from session_data where session_status = 1"
        };
        ActivitySession[] sessions = [];

        await newcon.OpenAsync();

        var rd = await command.ExecuteReaderAsync();

        while (await rd.ReadAsync())
        {
            // Same pattern as GetAllSessionsAsync, limited to rows whose session_status is 1, the
            // value CloseAsync writes.
            sessions = [.. sessions, await RetrieveAsync(connectionString, rd.GetInt32(0))];
        }

        return sessions;
    }

    /// <summary>
    /// Finds or creates the session with status 0 just as InitializeAsync does, but returns it
    /// without making it current or passing it to ActivitySessionSqliteRepository.
    /// </summary>
    internal static async Task<ActivitySession> GetCurrentSessionAsync(IApplicationUser user, IBusinessLocation location)
    {
        using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await connection.OpenAsync();

        SqlCommand command = connection.CreateCommand();

        if (user.IsInactive)
            throw new System.Exception("User is Inactive");

        if (location.IsInactive)
            throw new System.Exception("Location is Inactive");

        command.Parameters.AddWithValue("@userid", user.ID);
        command.Parameters.AddWithValue("@location", location.ID);

        command.CommandText = @"SELECT id, starttime FROM session_data
                where userid = @userid and locationid = @location and session_status = 0";

        ActivitySession? session = null;

        var reader = await command.ExecuteReaderAsync();

        if (reader.HasRows)
        {
            while (await reader.ReadAsync())
            {
                session = new(user, location)
                {
                    ID = reader.GetInt32(0),
                    StartTime = reader.GetDateTime(1),
                };
            }

            await reader.CloseAsync();
        }
        else
        {
            await reader.CloseAsync();

            command.Parameters.AddWithValue("@device", Environment.MachineName);

            command.CommandText = @"insert into session_data ([locationid]
                  ,[userid]
                  ,[device]) output inserted.id, inserted.starttime values 
	              (@location, @userid, @device)";

            session = new(user, location);
            var reader1 = await command.ExecuteReaderAsync();


            while (await reader1.ReadAsync())
            {
                session.ID = (int)reader1[0];
                session.StartTime = (DateTime)reader1[1];
            }

            session.HostDevice = Environment.MachineName;
            await reader1.CloseAsync();
        }

        // The null-forgiving operator relies on both branches assigning session: the found branch
        // reads at least one row, and the insert branch constructs the session before reading.
        return session!;
    }
}
