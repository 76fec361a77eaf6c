/*
 * Keeps application users in a SQL Server database and mirrors them in two static caches shared by
 * every instance: a BindingList and a dictionary keyed by person id. Each database method opens
 * its own connection from FensatixSettings.ConnectionString, and most of them work inside a
 * transaction. SaveAsync and UpdateAsync touch the caches only after their commit. RefreshAsync
 * reloads both caches from the server and then copies them to a local SQLite file through
 * SaveAllLocalAsync. If the server connection cannot be opened, RefreshAsync calls
 * RefreshLocalAsync instead, which reads that file. The retrieval methods read a person row, then
 * its role names, then its location ids, reusing one command and its parameters for all three
 * queries.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fensatix.Core;

namespace Fensatix.DataAccess.Base
{
    /// <summary>
    /// The static members below are declared with new, so they hide the base class members. Code
    /// that reaches All, AllById or ActiveUsers through this type gets these user caches, while
    /// code going through SqlRepository&lt;ApplicationUser&gt; gets the base members.
    /// </summary>
    public class ApplicationUserSqlRepository : SqlRepository<ApplicationUser>
    {
        /// <summary>
        /// Every read returns the same readonly list instance. The refresh methods clear and refill
        /// it in place, so anyone holding the reference sees each reload.
        /// </summary>
        public static new BindingList<ApplicationUser> All => all;
        /// <summary>
        /// Entries are written with the indexer, so saving or updating a user whose id is already
        /// present replaces the old entry instead of throwing.
        /// </summary>
        public static new Dictionary<int, ApplicationUser> AllById => allById;

        private static readonly BindingList<ApplicationUser> all = new BindingList<ApplicationUser>();
        private static readonly Dictionary<int, ApplicationUser> allById = new();

        /// <summary>
        /// Each get builds a separate copy, so items added to or removed from the returned list
        /// never reach all. When all is empty, the result is an empty list.
        /// </summary>
        public static new BindingList<ApplicationUser> ActiveUsers
        {
            get
            {
                // The active list is taken from all on every read, so adds, replacements and
                // IsInactive changes show in the next read.
                return new BindingList<ApplicationUser>(all.Where(x => !x.IsInactive).ToList());
            }
        }

        /// <summary>
        /// Runs a dependency check and then four deletes on one connection and one transaction. The
        /// child rows in userroles, userlocations and users are removed before the person row. The
        /// transaction is committed only when the final person delete affects exactly one row. For
        /// example, id 7 removes the userroles and userlocations rows with userid 7, the users row
        /// with person_id 7 and the person row with id 7.
        /// </summary>
        public async override Task<FensatixResponse> DeleteAsync(int id)
        {
            using SqlConnection connection = new(FensatixSettings.ConnectionString);
            {
                using SqlCommand command = connection.CreateCommand();
                {
                    await connection.OpenAsync();
                    SqlTransaction transaction = connection.BeginTransaction();
                    command.Transaction = transaction;
                    // This one @userid parameter serves every statement below, because only
                    // CommandText changes between them.
                    command.Parameters.AddWithValue("@userid", id);
                    command.CommandText = "select * from session_data where userid = @userid";
                    SqlDataReader reader = await command.ExecuteReaderAsync();
                    // If any session_data row exists for this id, a failure is returned before any
                    // delete statement has run.
                    if (reader.HasRows)
                    {
                        return new FensatixResponse(false, "Dependency exists, cannot delete!");
                    }
                    // The reader has to be closed before the same command on this connection can
                    // run another statement.
                    await reader.CloseAsync();

                    command.CommandText = "delete from userroles where userid = @userid";
                    _ = await command.ExecuteNonQueryAsync();

                    command.CommandText = "delete from userlocations where userid = @userid";
                    _ = await command.ExecuteNonQueryAsync();

                    // The users table links to person through person_id rather than userid, but it
                    // receives the same id value.
                    command.CommandText = "delete from users where person_id = @userid";
                    _ = await command.ExecuteNonQueryAsync();

                    command.CommandText = "delete from person where id = @userid";
                    // The commit happens only when the person delete affects exactly one row;
                    // otherwise no change from this call is committed.
                    if (await command.ExecuteNonQueryAsync() == 1)
                    {
                        transaction.Commit();
                        return new FensatixResponse(true, "Success!");
                    }
                    return new FensatixResponse(false, "Failed!");
                }
            }
        }


        public async override Task<ApplicationUser> RetrieveAsync(int id)
        {
            using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            await newcon.OpenAsync();
            SqlCommand command = newcon.CreateCommand();
            command.Connection = newcon;
            command.Parameters.AddWithValue("@id", id);
            command.CommandText = @"SELECT [firstname], [othernames], [email], [address], 
                [phone], [country], [city], [created], [isinactive], [userass], id
                FROM [dbo].[person] where id = @id";
            SqlDataReader reader = await command.ExecuteReaderAsync();
            if (!reader.HasRows)
            {
                return null;
            }

            // MapFromReader moves the reader onto the first row and leaves it there. GetString(0)
            // therefore reads firstname from that same row, and that value becomes the identity
            // name.
            ApplicationUser? user = await MapFromReader(reader);
            user.SetIdentity(new Identity(reader.GetString(0), "Custom", false));
            await reader.CloseAsync();

            command.CommandText = @"select rolename from UserRoles a inner join roles b on a.roleid = b.id where a.userid = @id";
            SqlDataReader reader1 = await command.ExecuteReaderAsync();
            if (!reader1.HasRows)
            {
                // With no role rows, the method returns at this point, so both the role setup and
                // the location loading are skipped.
                return user;
            }
            // The roles array is rebuilt one element larger for each row. For example, rows Admin
            // and Clerk produce [Admin] and then [Admin, Clerk].
            string[] roles = [];
            while (await reader1.ReadAsync() && user != null)
            {
                roles = [.. roles, reader1.GetString(0)];
            }
            user.SetUserRoles(roles);
            await reader1.CloseAsync();


            // Location ids are appended to the user's LocationIDs collection; nothing in it is
            // cleared first.
            command.CommandText = @"select locationid from userlocations where userid = @id";
            SqlDataReader reader2 = await command.ExecuteReaderAsync();
            if (!reader2.HasRows)
            {
                return user;
            }
            while (reader2.Read() && user != null)
            {
                user.LocationIDs.Add(reader2.GetInt32(0));
            }

            return user;
        }

        /// <summary>
        /// Looks up users.email against username, with the passcode hashed by
        /// Security.GetHashString. SaveAsync and ChangePassCodeAsync store passcodes hashed the
        /// same way, so the hashes can be compared. The method returns null when no users row
        /// matches or when the person row is missing. Otherwise it loads the user exactly as
        /// RetrieveAsync does.
        /// </summary>
        public async Task<ApplicationUser> GetUserByUsernameAndPassword(string username, string passcode, IBusinessLocation? location = null)
        {
            using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            await newcon.OpenAsync();
            SqlCommand command = newcon.CreateCommand();
            command.Connection = newcon;

            command.Parameters.AddWithValue("@username", username);
            command.Parameters.AddWithValue("@passcode", Security.GetHashString(passcode));
            command.CommandText = @"SELECT person_id
                FROM [dbo].[users] where email = @username and passcode = @passcode";

            object? userIdObj = await command.ExecuteScalarAsync();

            if (userIdObj == null)
            {
                //unauthorized
                return null;
            }
            // ExecuteScalar returns the first column of the first row. The cast requires person_id
            // to come back as an int.
            int userId = (int)userIdObj;
            // @username and @passcode stay on the command alongside @id; the queries below simply
            // do not reference them.
            command.Parameters.AddWithValue("@id", userId);

            command.CommandText = @"SELECT [firstname], [othernames], [email], [address], 
                [phone], [country], [city], [created], [isinactive], [userass], id
                FROM [dbo].[person] where id = @id";
            SqlDataReader reader = await command.ExecuteReaderAsync();
            if (!reader.HasRows)
            {
                return null;
            }

            ApplicationUser? user = await MapFromReader(reader);
            // The identity name is the firstname column, read from the row that MapFromReader left
            // current.
            user.SetIdentity(new Identity(reader.GetString(0), "Custom", false));
            await reader.CloseAsync();

            command.CommandText = @"select rolename from UserRoles a inner join roles b on a.roleid = b.id where a.userid = @id";
            SqlDataReader reader1 = await command.ExecuteReaderAsync();
            if (!reader1.HasRows)
            {
                return user;
            }
            string[] roles = [];
            while (await reader1.ReadAsync() && user != null)
            {
                roles = [.. roles, reader1.GetString(0)];
            }
            user.SetUserRoles(roles);
            await reader1.CloseAsync();


            command.CommandText = @"select locationid from userlocations where userid = @id";
            SqlDataReader reader2 = await command.ExecuteReaderAsync();
            if (!reader2.HasRows)
            {
                return user;
            }
            while (reader2.Read() && user != null)
            {
                user.LocationIDs.Add(reader2.GetInt32(0));
            }

            // The early returns above leave the method when the user has no role rows or no
            // location rows, so this step runs only when both exist. The user then gains the name
            // of AvailableRoles.Admin as an extra role if the given location's Administrator
            // equals the user.
            if (location != null && user != null && location.Administrator.Equals(user))
            {
                user.AddUserRole(Enum.GetName(typeof(AvailableRoles), AvailableRoles.Admin));
            }

            return user;
        }



        /// <summary>
        /// This overload always answers with a failure response. Creating a user needs a passcode
        /// and location ids, which only the three-argument overload accepts.
        /// </summary>
        public override Task<FensatixResponse> SaveAsync(ApplicationUser entity)
        {
            return Task.FromResult(new FensatixResponse(false, "Action does not apply"));
        }

        /// <summary>
        /// Rejects a blank Name, and also a Name already present in the in-memory All list,
        /// compared with exact, case-sensitive equality. It then inserts the person row, the users
        /// row with the hashed passcode and one userlocations row per id, all in one transaction.
        /// Only after the commit is the entity added to the caches. For example, locationIDs [3, 5]
        /// produce two location rows, while an empty list produces none.
        /// </summary>
        public async Task<FensatixResponse> SaveAsync(ApplicationUser entity, string passCode, List<int> locationIDs)
        {
            if (string.IsNullOrWhiteSpace(entity.Name)) return new FensatixResponse(false, "Invalid name!");
            if (All.Where(x => x.Name == entity.Name).FirstOrDefault() != null)
            {
                return new FensatixResponse(false, "A user with the same name exists!");
            }
            using SqlConnection newcon = new(FensatixSettings.ConnectionString);

            await newcon.OpenAsync();

            SqlTransaction transaction = newcon.BeginTransaction();
            SqlCommand command = newcon.CreateCommand();
            command.Transaction = transaction;
            command.Connection = newcon;

            command.Parameters.AddWithValue("@firstname", entity.FirstName);
            // Optional text values that are null are sent as DBNull, so the column is stored as
            // NULL.
            command.Parameters.AddWithValue("@othernames", entity.OtherNames ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@email", entity.Email ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@address", entity.Address ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@phone", entity.Phone ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@country", entity.Country ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@city", entity.City ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@isinactive", entity.IsInactive);

            // An AssociatedUser of 0 is stored as NULL. Both mapping paths read a NULL userass
            // back as 0, so the value 0 survives a round trip.
            command.Parameters.AddWithValue("@userass", entity.AssociatedUser == 0 ? DBNull.Value : entity.AssociatedUser);
            command.CommandText = @"insert into person (firstname, othernames, email, address, phone, country, city, isinactive, userass) output inserted.id, inserted.created values (
                            @firstname, @othernames, @email, @address, @phone, @country, @city, @isinactive, @userass)";
            // The OUTPUT clause returns the generated id and created values, and the loop copies
            // them onto the entity. These values are needed because the users and userlocations
            // inserts below refer to the new id.
            SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                entity.ID = reader.GetInt32(0);
                entity.Created = reader.GetDateTime(1);
            }
            await reader.CloseAsync();


            // The users insert reuses the @email parameter added for the person insert.
            command.Parameters.AddWithValue("@person_id", entity.ID);
            command.Parameters.AddWithValue("@passcode", Security.GetHashString(passCode));
            command.CommandText = @"insert into users (person_id, email, passcode) values (
                            @person_id, @email, @passcode)";
            await (await command.ExecuteReaderAsync()).CloseAsync();

            // @locid is added to the command once, and only its value changes on each pass through
            // the loop below.
            SqlParameter locid = command.Parameters.Add("@locid", SqlDbType.Int);
            command.Parameters.AddWithValue("@id", entity.ID);
            // This insert has no column list, so it depends on userlocations storing the user id
            // first and the location id second.
            command.CommandText = "insert into userlocations values (@id, @locid)";

            foreach (int id in locationIDs)
            {
                locid.Value = id;
                _ = await command.ExecuteNonQueryAsync();
            }
            await command.DisposeAsync();
            // The commit comes after every insert has run, so an exception part way through leaves
            // none of them committed.
            await command.Transaction.CommitAsync();
            // The caches are updated only after the commit, so a failed save leaves All and
            // allById unchanged.
            All.Add(entity);
            allById[entity.ID] = entity;

            return new FensatixResponse(true, "Success");
        }

        /// <summary>
        /// Like the single-argument SaveAsync, this overload always answers with a failure
        /// response; updates go through the overload that also takes the location ids.
        /// </summary>
        public override Task<FensatixResponse> UpdateAsync(ApplicationUser entity)
        {
            return Task.FromResult(new FensatixResponse(false, "Action does not apply"));
        }

        /// <summary>
        /// Updates the person columns except userass. When exactly one row changes, it replaces the
        /// user's location rows by deleting them all and inserting one per id in locationIDs, then
        /// commits. Any other row count, including zero, returns the failure response without a
        /// commit. The original user is used only to locate the list entry that current replaces.
        /// </summary>
        public async Task<FensatixResponse> UpdateAsync(ApplicationUser current, IApplicationUser? original, List<int> locationIDs)
        {

            using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            using SqlCommand command = newcon.CreateCommand();
            command.Transaction = transaction;
            command.Connection = newcon;

            command.Parameters.AddWithValue("@firstname", current.FirstName);
            command.Parameters.AddWithValue("@othernames", current.OtherNames ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@email", current.Email ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@homeaddress", current.Address ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@phonenum", current.Phone ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@country", current.Country ?? (object)DBNull.Value);

            command.Parameters.AddWithValue("@city", current.City ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@isinactive", current.IsInactive);
            // @id and @userid hold the same value. The person update uses @id, and the location
            // statements use @userid.
            command.Parameters.AddWithValue("@id", current.ID);
            command.Parameters.AddWithValue("@userid", current.ID);
            command.CommandText = @"update person set [firstname] = @firstname, [othernames] = @othernames, [email] = @email, [address] = @homeaddress, 
                [phone] = @phonenum, [country] = @country, [city] = @city, [isinactive] = @isinactive
					where id = @id";
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                // Deleting before inserting means the stored location set becomes exactly
                // locationIDs. An empty list leaves the user with no location rows.
                command.CommandText = "delete from userlocations where userid = @userid";
                _ = await command.ExecuteNonQueryAsync();

                SqlParameter locid = command.Parameters.Add("@locid", SqlDbType.Int);
                // Like the insert in SaveAsync, this insert relies on the userlocations column
                // order: user id first, then location id.
                command.CommandText = "insert into userlocations values (@userid, @locid)";

                foreach (int id in locationIDs)
                {
                    locid.Value = id;
                    _ = await command.ExecuteNonQueryAsync();
                }
                transaction.Commit();

                // original must be an ApplicationUser or null. The explicit cast throws
                // InvalidCastException for any other IApplicationUser implementation.
                ApplicationUser? source = (ApplicationUser?)original;
                if (source is not null)
                {
                    // The entry in All is swapped only when original is given. allById is set to
                    // current in either case.
                    All.Replace(source, current);
                }
                allById[current.ID] = current;
                return FensatixResponse.Success;
            }
            return new FensatixResponse(false, "Attempted to update multiple");
        }

        /// <summary>
        /// Builds a user from the first row only and returns null when the reader has no rows.
        /// Columns are read by position: 0 is firstname, 1 othernames, 2 email, 3 to 6 the address
        /// fields, 7 created, 8 isinactive, 9 userass and 10 id. The constructor receives email
        /// before othernames. NULL text columns become empty strings, while created and isinactive
        /// are read without a null check.
        /// </summary>
        protected override async Task<ApplicationUser> MapFromReader(SqlDataReader reader)
        {
            while (await reader.ReadAsync())
            {
                ApplicationUser user = new(
                    reader.GetString(0),
                    reader[2] is DBNull ? string.Empty : reader.GetString(2),
                    reader[1] is DBNull ? string.Empty : reader.GetString(1),
                    reader[9] is DBNull ? 0 : reader.GetInt32(9))
                {
                    Address = reader[3] is DBNull ? string.Empty : reader.GetString(3),
                    Phone = reader[4] is DBNull ? string.Empty : reader.GetString(4),
                    Country = reader[5] is DBNull ? string.Empty : reader.GetString(5),
                    City = reader[6] is DBNull ? string.Empty : reader.GetString(6),
                    Created = reader.GetDateTime(7),
                    IsInactive = reader.GetBoolean(8),
                    ID = reader.GetInt32(10)
                };
                return user;
            }
            return null;
        }

        /// <summary>
        /// Inside one transaction, deletes every role row for the user and then inserts one row per
        /// name. Each role id is found with a subquery on roles.rolename. For example, [Admin,
        /// Clerk] produces two inserts, and an empty array leaves the user with no role rows. The
        /// user object receives the new roles just before the commit, and the method returns true
        /// whenever it completes without an exception.
        /// </summary>
        public async Task<bool> ChangeRolesAsync(ApplicationUser user, string[] newRoles)
        {
            using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            using SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            SqlParameter param = new("@userid", user.ID);
            _ = command.Parameters.Add(param);

            command.CommandText = "Delete from userroles where userid = @userid";
            _ = await command.ExecuteNonQueryAsync();

            SqlParameter roleNameParameter = new("@rolename", SqlDbType.VarChar); ;
            _ = command.Parameters.Add(roleNameParameter);
            // This insert has no column list, so it depends on userroles storing the user id first
            // and the role id second.
            command.CommandText = "insert into userroles values (@userid, (select id from roles where rolename = @rolename))";

            foreach (string newrole in newRoles)
            {
                roleNameParameter.Value = newrole;
                _ = await command.ExecuteNonQueryAsync();
            }
            user.SetUserRoles(newRoles);
            transaction.Commit();

            return true;
        }

        /// <summary>
        /// Checks the old passcode on the database side by comparing hashes and getting back the
        /// text 'True' or 'False'. When no users row exists, the scalar is null. The new hash is
        /// committed only when exactly one row is updated.
        /// </summary>
        public async Task<FensatixResponse> ChangePassCodeAsync(ApplicationUser user, string oldPassCode, string newPassCode)
        {
            using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            using SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = "select iif(passcode = @oldpasscode, 'True', 'False') from users where person_id = @id";
            command.Parameters.AddWithValue("@id", user.ID);
            command.Parameters.AddWithValue("@oldpasscode", Security.GetHashString(oldPassCode));
            object? result = await command.ExecuteScalarAsync();
            // The result is cast to string, which matches the text values that the iif expression
            // produces.
            if (result == null || (string)result == "False")
            {
                return new FensatixResponse(false, "Bad response from db");
            }
            command.CommandText = "update users set passcode = @passcode where person_id = @id";
            command.Parameters.AddWithValue("@passcode", Security.GetHashString(newPassCode));
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                return FensatixResponse.Success;
            }
            return new FensatixResponse(false, "Attempted to update multiple");
        }

        /// <summary>
        /// Generates a random passcode with Security.GetRandomPassCode and stores only its hash.
        /// The plain passcode is returned to the caller.
        /// </summary>
        public async Task<string> ResetPassCodeAsync(ApplicationUser user)
        {
            using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            using SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = "update users set passcode = @passcode where person_id = @id";

            var pass = Security.GetRandomPassCode();
            command.Parameters.AddWithValue("@id", user.ID);
            command.Parameters.AddWithValue("@passcode", Security.GetHashString(pass));

            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();

                return pass;
            }
            return pass;
        }

        /// <summary>
        /// Clears isinactive in the database. When exactly one row changes, it commits and mirrors
        /// the change on the object; otherwise it rolls back and leaves the object as it was. When
        /// user is the instance held in All, the next ActiveUsers read includes it.
        /// </summary>
        public async Task ActivateAsync(ApplicationUser user)
        {
            using SqlConnection connection = new(FensatixSettings.ConnectionString);
            using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = "update person set isinactive = 0 where id = @id";
            command.Parameters.AddWithValue("@id", user.ID);
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                user.IsInactive = false;
                return;
            }
            transaction.Rollback();
        }

        /// <summary>
        /// Sets isinactive in the database. When exactly one row changes, it commits and marks the
        /// object inactive; otherwise it rolls back and leaves the object as it was. When user is
        /// the instance held in All, the next ActiveUsers read leaves it out.
        /// </summary>
        public async Task InActivateAsync(ApplicationUser user)
        {
            using SqlConnection connection = new(FensatixSettings.ConnectionString);
            using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = "update person set isinactive = 1 where id = @id";
            command.Parameters.AddWithValue("@id", user.ID);
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                user.IsInactive = true;
                return;
            }
            transaction.Rollback();
        }

        /// <summary>
        /// Reloads both caches from the server. If opening the connection throws, the method
        /// returns whatever RefreshLocalAsync returns. The inner join means only person rows that
        /// have a users row are loaded. If no users are read, the existing caches are kept
        /// unchanged.
        /// </summary>
        public async static Task<FensatixResponse> RefreshAsync()
        {
            using SqlConnection connection = new(FensatixSettings.ConnectionString);
            using SqlCommand command = connection.CreateCommand();
            try
            {
                await connection.OpenAsync();
            }
            catch
            {
                return await RefreshLocalAsync();
            }
            // Columns are read by name here, so their order in this select does not matter. A NULL
            // email or othernames is passed to the constructor as null, whereas MapFromReader
            // passes an empty string.
            command.CommandText = @"select firstname, othernames, a.email, [address], phone, country, city, isinactive, userass, 
                                created, id
                                from person a inner join users b on a.id = b.person_id";
            SqlDataReader reader = await command.ExecuteReaderAsync();
            List<ApplicationUser> users = [];
            while (await reader.ReadAsync())
            {
                users.Add(new ApplicationUser(reader.GetString("firstname"), 
                                                    reader["email"] is DBNull ? null : reader.GetString("email"), 
                                                    reader["othernames"] is DBNull ? null : reader.GetString("othernames"), 
                                                    reader["userass"] is DBNull ? 0 : reader.GetInt32("userass"))
                {
                    Address = reader["address"] is DBNull ? string.Empty : reader.GetString("address"),
                    Phone = reader["phone"] is DBNull ? string.Empty : reader.GetString("phone"),
                    Country = reader["country"] is DBNull ? string.Empty : reader.GetString("country"),
                    City = reader["city"] is DBNull ? string.Empty : reader.GetString("city"),
                    IsInactive = reader.GetBoolean("isinactive"),
                    Created = reader.GetDateTime("created"),
                    ID = reader.GetInt32("id")
                });
            }
            await reader.CloseAsync();

            if (users.Count > 0)
            {
                All.Clear();
                AllById.Clear();
                foreach (var user in users)
                {
                    All.Add(user);
                    AllById[user.ID] = user;
                }
            }

            // The local save is started without awaiting it, so the success response can be
            // returned before the SQLite write has finished. The save iterates the live All list.
            _ = SaveAllLocalAsync(All);

            return new FensatixResponse(true, "Data Successfully refreshed!");
        }

        /// <summary>
        /// Writes the given users to a SQLite file named fensatix_local.db in a folder under the
        /// user's application data directory. It creates the users table if it is missing, empties
        /// it, and then inserts every user that has a non-blank Name inside a single transaction.
        /// Most columns are declared without a type, so SQLite keeps each value in whatever form it
        /// was bound.
        /// </summary>
        public async static Task SaveAllLocalAsync(IEnumerable<ApplicationUser> items)
        {
            string ConnectionString = string.Format("Data Source={0}", Path.Combine
                        (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db"));
            using SqliteConnection newcon = new(ConnectionString);
            using SqliteCommand command = newcon.CreateCommand();

            await newcon.OpenAsync();
            command.CommandText = @"CREATE TABLE IF NOT EXISTS users (
                        id         INTEGER PRIMARY KEY,
                        created             NOT NULL,
                        userass,
                        firstname,
                        othernames,
                        address,
                        country,
                        city,
                        phone,
                        email,
                        isinactive BIT     DEFAULT 0
                    );";
            _ = await command.ExecuteNonQueryAsync();

            // This delete runs before BeginTransaction, so it takes effect on its own, separately
            // from the inserts that follow.
            command.CommandText = "delete from users";
            _ = await command.ExecuteNonQueryAsync();

            SqliteTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            // Each parameter is created once, and its value is overwritten for every user in the
            // loop below.
            var idParameter = command.Parameters.Add("@id", SqliteType.Integer);
            var firstNameParameter = command.Parameters.Add("@firstname", SqliteType.Text);
            var otherNamesParameter = command.Parameters.Add("@othernames", SqliteType.Text);
            var emailParameter = command.Parameters.Add("@email", SqliteType.Text);
            var addressParameter = command.Parameters.Add("@address", SqliteType.Text);
            var phoneParameter = command.Parameters.Add("@phone", SqliteType.Text);
            var countryParameter = command.Parameters.Add("@country", SqliteType.Text);
            var cityParameter = command.Parameters.Add("@city", SqliteType.Text);
            var isInactiveParameter = command.Parameters.Add("@isinactive", SqliteType.Integer);
            var userassParameter = command.Parameters.Add("@userass", SqliteType.Integer);
            var createdParameter = command.Parameters.Add("@created", SqliteType.Text);


            command.CommandText = @"insert into users (id, firstname, othernames, email, address, phone, country, city, isinactive, userass, created) values 
                            (@id, @firstname, @othernames, @email, @address, @phone, @country, @city, @isinactive, @userass, @created)";
            foreach (ApplicationUser user in items)
            {
                // A user with a blank Name is skipped, so the other rows are still written.
                if (string.IsNullOrWhiteSpace(user.Name))
                {
                    continue;
                }

                idParameter.Value = user.ID;
                firstNameParameter.Value = user.FirstName;
                otherNamesParameter.Value = user.OtherNames ?? (object)DBNull.Value;
                emailParameter.Value = user.Email ?? (object)DBNull.Value;
                addressParameter.Value = user.Address ?? (object)DBNull.Value;
                phoneParameter.Value = user.Phone ?? (object)DBNull.Value;
                countryParameter.Value = user.Country ?? (object)DBNull.Value;
                cityParameter.Value = user.City ?? (object)DBNull.Value;
                isInactiveParameter.Value = user.IsInactive;
                // As in SaveAsync, an AssociatedUser of 0 is written as NULL, and
                // RefreshLocalAsync reads NULL back as 0.
                userassParameter.Value = user.AssociatedUser == 0 ? DBNull.Value : user.AssociatedUser;
                createdParameter.Value = user.Created;
                _ = await command.ExecuteNonQueryAsync();
            }
            await transaction.CommitAsync();
        }

        /// <summary>
        /// Loads the caches from the local SQLite file that SaveAllLocalAsync writes. It returns
        /// the same "Connection Failed" response when the file is missing, when the users table
        /// does not exist, or when that table is empty. Only when all three checks pass are the
        /// caches cleared and refilled.
        /// </summary>
        public async static Task<FensatixResponse> RefreshLocalAsync()
        {
            if (!File.Exists(Path.Combine
                        (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")))
            {
                return new FensatixResponse(false, "Connection Failed");
            }
            string ConnectionString = string.Format("Data Source={0}", Path.Combine
                        (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db"));
            using SqliteConnection connection = new(ConnectionString);
            using SqliteCommand command = connection.CreateCommand();

            await connection.OpenAsync();
            // sqlite_master lists the file's schema objects, so a row here means a table named
            // users exists.
            command.CommandText = "select * from sqlite_master where type = 'table' and name = 'users'";
            SqliteDataReader reader1 = await command.ExecuteReaderAsync();
            if (!reader1.HasRows)
            {
                await reader1.CloseAsync();
                return new FensatixResponse(false, "Connection Failed");
            }
            await reader1.CloseAsync();
            // Checking for any row first means an empty local table returns failure, and the
            // caches keep their current contents.
            command.CommandText = "select id from users";
            reader1 = await command.ExecuteReaderAsync();
            if (!reader1.HasRows)
            {
                await reader1.CloseAsync();
                return new FensatixResponse(false, "Connection Failed");
            }
            await reader1.CloseAsync();

            command.CommandText = @"select firstname, othernames, email, [address], phone, country, city, isinactive, userass, 
                                created, id from users;";
            SqliteDataReader reader = await command.ExecuteReaderAsync();
            List<ApplicationUser> users = [];
            while (await reader.ReadAsync())
            {
                users.Add(new ApplicationUser(reader.GetString("firstname"), reader["email"] is DBNull ? null : reader.GetString("email"), reader["othernames"] is DBNull ? null : reader.GetString("othernames"), reader["userass"] is DBNull ? 0 : reader.GetInt32("userass"))
                {
                    Address = reader["address"] is DBNull ? string.Empty : reader.GetString("address"),
                    Phone = reader["phone"] is DBNull ? string.Empty : reader.GetString("phone"),
                    Country = reader["country"] is DBNull ? string.Empty : reader.GetString("country"),
                    City = reader["city"] is DBNull ? string.Empty : reader.GetString("city"),
                    IsInactive = reader.GetBoolean("isinactive"),
                    Created = reader.GetDateTime("created"),
                    ID = reader.GetInt32("id")
                });
            }
            // Every row found is added to All and AllById; AllById is keyed by id, so a repeated
            // id keeps the last row read.
            if (users.Count > 0)
            {
                All.Clear();
                AllById.Clear();
                foreach (var user in users)
                {
                    All.Add(user);
                    AllById[user.ID] = user;
                }
            }

            return new FensatixResponse(true, "Data loaded from local database!");
        }

        /// <summary>
        /// Returns the locations in BusinessLocationSqlRepository.All whose ID is among the user's
        /// LocationIDs, keeping the order of that cache. A user with no location ids gets an empty
        /// list.
        /// </summary>
        public List<BusinessLocation> GetLocations(IApplicationUser user)
        {
            return [.. BusinessLocationSqlRepository.All.Where(x => user.LocationIDs.Contains(x.ID))];
        }
    }
}
