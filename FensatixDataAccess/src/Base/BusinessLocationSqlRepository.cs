/*
 * Keeps a process-wide cache of business locations in step with a SQL Server table and mirrors it
 * into a local SQLite file, which is read instead when the server cannot be reached. A static list
 * and a dictionary hold the same location objects. Save, update, delete, activate and deactivate
 * write to the server first and change the caches only once their statement has run. RefreshAsync
 * reloads the caches from the server, records the default location's ID, then starts a background
 * copy to SQLite; if opening the server connection fails, it calls RefreshLocalAsync to load from
 * that copy. Every row mapper resolves the administrator through
 * ApplicationUserSqlRepository.AllById, so users must be loaded before locations.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using System.ComponentModel;
using System.Data;
using Fensatix.Core;

namespace Fensatix.DataAccess.Base
{
    /// <summary>
    /// The instance methods write single rows to the server, while the static members own the
    /// shared caches that every instance and any bound UI read.
    /// </summary>
    public class BusinessLocationSqlRepository : SqlRepository<BusinessLocation>
    {
        /// <summary>
        /// ID of the row flagged isdefault = 1, captured by RefreshAsync or RefreshLocalAsync,
        /// where the last flagged row wins. Default and SaveAllLocalAsync read it, and until a
        /// refresh reads such a row it keeps the int default.
        /// </summary>
        private static int defaultLocationID;

        /// <summary>
        /// Returns the first location and prioritize the isdefault.
        /// </summary>
        public static IBusinessLocation Default
        {
            get
            {
                // TryGetValue leaves found null when the ID is not cached, for example when no
                // default was read or the default location was deleted.
                allById.TryGetValue(defaultLocationID, out var found);

                if (found != null)
                {
                    return allById[defaultLocationID];
                }

                // Falls back to the first location in list order. First throws
                // InvalidOperationException when All is empty, so a refresh must have loaded at
                // least one location before Default is read.
                return all.First();
            }
        }

        /// <summary>
        /// A list of all locations the application user has registered in the database
        /// </summary>
        public static BindingList<BusinessLocation> All => all;

        /// <summary>
        /// BindingList lets bound controls see additions and removals. It holds the same instances
        /// as allById, and the paths that add or remove locations update both.
        /// </summary>
        private static readonly BindingList<BusinessLocation> all = new();

        /// <summary>
        /// A dictionary of all locations the application user has registered in the database keyed by ID
        /// </summary>
        public static Dictionary<int, BusinessLocation> AllById => allById;

        /// <summary>
        /// Keyed by location ID. Refreshes clear it and rebuild it from the same list that fills
        /// all.
        /// </summary>
        private static Dictionary<int, BusinessLocation> allById = new();
        public override async Task<FensatixResponse> DeleteAsync(int id)
        {

            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();

            await connection.OpenAsync();

            // The single delete runs inside a transaction, so a SqlException can be rolled back
            // before a failure response is returned.
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@locationid", id);

            command.CommandText =
                "delete from business_location where id = @locationid";

            try
            {
                await command.ExecuteNonQueryAsync();
                transaction.Commit();

                // The caches change only after the commit. The indexer needs the ID to be cached,
                // and an exception raised here is not of type SqlException, so the handler below
                // does not catch it.
                all.Remove(allById[id]);
                allById.Remove(id);
                return new FensatixResponse(true, "Success");
            }
            catch (SqlException)
            {
                transaction.Rollback();
                return new FensatixResponse(false, "Failed to delete!");
            }

        }

        public override async Task<BusinessLocation> RetrieveAsync(int id)
        {
            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();
            command.Parameters.AddWithValue("@id", id);
            // The location is looked up by @id. Its text columns may be NULL, and the mapping
            // below handles that.
            command.CommandText =
                 "select [loc_name], [administrator], [is_store], [email], [contains_inventory],\r\n                  [phone], [loc_address], [city], [country], [is_inactive], [userass], [created], [business_location], \r\n                id from business_location where id = @id;" +
                 "select id from business_location where isdefault = 1";

            var reader = await command.ExecuteReaderAsync();

            BusinessLocation location = null;

            // If no row matches, location stays null and null is returned. If several rows came
            // back, the last one read would be returned.
            while (await reader.ReadAsync())
            {
                // The administrator comes from ApplicationUserSqlRepository.AllById, so that cache
                // must already hold the ID, or a KeyNotFoundException is thrown.
                location = new BusinessLocation(
                reader.GetString("loc_name"),
                    ApplicationUserSqlRepository.AllById[reader.GetInt32("administrator")],
                    reader.GetInt32("userass"),
                    reader.GetInt32("business_location"))
                {
                    IsStore = reader.GetBoolean("is_store")
                };

                // Nullable text columns become string.Empty, so a location read back never carries
                // null strings. SaveAsync and UpdateAsync write null strings as DBNull instead.
                location.Email = reader["email"] is DBNull ? string.Empty : reader.GetString("email");
                location.ContainsInventory = reader.GetBoolean("contains_inventory");
                location.Phone = reader["phone"] is DBNull ? string.Empty : reader.GetString("phone");
                location.Address = reader["loc_address"] is DBNull ? string.Empty : reader.GetString("loc_address");
                location.City = reader["city"] is DBNull ? string.Empty : reader.GetString("city");
                location.Country = reader["country"] is DBNull ? string.Empty : reader.GetString("country");
                location.IsInactive = reader.GetBoolean("is_inactive");
                location.Created = reader.GetDateTime("created");
                location.ID = reader.GetInt32("id");
            }

            await reader.CloseAsync();

            return location;

        }

        public async override Task<FensatixResponse> SaveAsync(BusinessLocation location)
        {
            using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            await newcon.OpenAsync();
            using var command = newcon.CreateCommand();
            command.Parameters.AddWithValue("@locationname", location.Name);
            command.Parameters.AddWithValue("@administrator", location.Administrator.ID);
            command.Parameters.AddWithValue("@isstore", location.IsStore);
            command.Parameters.AddWithValue("@email", location.Email ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@containsInventory", location.ContainsInventory);
            command.Parameters.AddWithValue("@phone", location.Phone ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@address", location.Address ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@city", location.City ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@country", location.Country ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@isinactive", location.IsInactive);
            command.Parameters.AddWithValue("@userass", location.AssociatedUser);
            // business_location is taken from the current session's location, not from
            // location.LocationID, so the new row is tagged with whichever location the user is
            // working in.
            command.Parameters.AddWithValue("@location", ActivitySession.CurrentSession.Location.ID);

            // OUTPUT inserted.id, inserted.created returns the key and creation time generated by
            // the server as a one-row result set.
            command.CommandText = "insert into business_location ([loc_name], [administrator], [is_store], [email], [contains_inventory], \r\n                  [phone], [loc_address], [city], [country], [business_location], [is_inactive], [userass]) \r\n                    output inserted.id, inserted.created values (@locationname, @administrator, @isstore,\r\n                    @email, @containsinventory, @phone, @address, @city, @country, @location, @isinactive, @userass)";

            var reader = await command.ExecuteReaderAsync();

            // Copies the generated values back onto the passed object, so the cached instance
            // carries its real key. For example, if the server assigns 17, allById gets key 17 for
            // this object.
            while (await reader.ReadAsync())
            {
                location.ID = reader.GetInt32(0);
                location.Created = reader.GetDateTime(1);
            }

            // There is no transaction or row-count check. The caches are updated once the insert
            // has returned without throwing, and any exception propagates to the caller.
            all.Add(location);
            allById[location.ID] = location;

            return new FensatixResponse(true, "Success");
        }

        public async override Task<FensatixResponse> UpdateAsync(BusinessLocation location)
        {
            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);

            await using var command = newcon.CreateCommand();

            await newcon.OpenAsync();

            SqlTransaction transaction = newcon.BeginTransaction();

            command.Transaction = transaction;

            // Name, associated user, business_location and created are not in the SET list, so
            // changes to those properties are not written by this method.
            command.Parameters.AddWithValue("@administrator", location.Administrator.ID);
            command.Parameters.AddWithValue("@isstore", location.IsStore);
            command.Parameters.AddWithValue("@email", location.Email ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@containsInventory", location.ContainsInventory);
            command.Parameters.AddWithValue("@phone", location.Phone ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@address", location.Address ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@city", location.City ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@country", location.Country ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@isinactive", location.IsInactive);
            command.Parameters.AddWithValue("@id", location.ID);

            command.CommandText = "update business_location set [administrator] = @administrator\r\n                  ,[is_store] = @isstore\r\n                  ,[email] = @email\r\n                  ,[contains_inventory] = @containsinventory\r\n                  ,[phone] = @phone\r\n                  ,[loc_address] = @address\r\n                  ,[city] = @city\r\n                  ,[country] = @country\r\n                  ,[is_inactive] = @isinactive where id = @id";


            // Commits only when exactly one row changed. For a count of zero, such as an unknown
            // ID, nothing is committed and the caches are left as they were.
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                all.ResetItem(location);
                // Assigning by key replaces whatever instance was cached under this ID with the
                // passed object.
                allById[location.ID] = location;
                return new FensatixResponse(true, "Success");
            }
            else
            {
                return new FensatixResponse(false, "Failure; Attempted to Update More Than 1 Item");
            }
        }

        /// <summary>
        /// Activates an item by switching the Is Inactive property to 0;
        /// </summary>
        public async Task ActivateAsync(BusinessLocation location)
        {
            // An already active location returns at once, with no database round trip.
            if (!location.IsInactive)
            {
                return;
            }

            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();

            command.Parameters.AddWithValue("@id", location.ID);
            command.CommandText = "update business_location set is_inactive = 0 where id = @id";

            await connection.OpenAsync();

            var transaction = connection.BeginTransaction();
            command.Transaction = transaction;

            // The in-memory flag flips only after a one-row update commits. Otherwise the
            // transaction rolls back and IsInactive stays true, which is the only signal to the
            // caller, since the method returns no response.
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                location.IsInactive = false;
                All.ResetItem(location);
            }
            else
            {
                transaction.Rollback();
            }

        }

        /// <summary>
        /// InActivates an Item by switching the Is Inactive property to 1;
        /// </summary>
        public async Task InActivateAsync(BusinessLocation location)
        {
            // A location that is already inactive returns at once, with no database round trip.
            if (location.IsInactive)
            {
                return;
            }

            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();

            command.Parameters.AddWithValue("@id", location.ID);
            command.CommandText = "update business_location set is_inactive = 1 where id = @id";

            await connection.OpenAsync();

            var transaction = connection.BeginTransaction();
            command.Transaction = transaction;

            // Mirrors ActivateAsync: IsInactive becomes true only after exactly one row changed
            // and was committed; any other count rolls back and leaves the object unchanged.
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                location.IsInactive = true;
                All.ResetItem(location);
            }
            else
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// Reloads the caches from SQL Server. Only a failure to open the connection diverts to the
        /// local cache; errors in the query or in the mapping propagate.
        /// </summary>
        public static async Task<FensatixResponse> RefreshAsync()
        {
            await using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            await using var command = connection.CreateCommand();

            try
            {
                await connection.OpenAsync();
            }
            catch
            {
                // Any exception from OpenAsync, such as an unreachable server, returns
                // RefreshLocalAsync's result instead, so the caller still gets a response.
                return await RefreshLocalAsync();
            }

            // Two statements in one batch: every location, then the ID of the row flagged
            // isdefault = 1. They are read as two result sets in that order.
            command.CommandText =
                 "select [loc_name], [administrator], [is_store], [email], [contains_inventory],\r\n                  [phone], [loc_address], [city], [country], [is_inactive], [userass], [created], [business_location], \r\n                " +
                 "id from business_location;select id from business_location where isdefault = 1";

            var reader = await command.ExecuteReaderAsync();

            // Rows collect in a temporary list, so the caches stay untouched if mapping throws
            // partway through.
            var list = new List<BusinessLocation>();

            while (await reader.ReadAsync())
            {
                var item = new BusinessLocation(reader.GetString("loc_name"),
                    ApplicationUserSqlRepository.AllById[reader.GetInt32("administrator")],
                    reader.GetInt32("userass"),
                    reader.GetInt32("business_location"))
                {
                    IsStore = reader.GetBoolean("is_store")
                };

                item.Email = reader["email"] is DBNull ? string.Empty : reader.GetString("email");
                item.ContainsInventory = reader.GetBoolean("contains_inventory");
                item.Phone = reader["phone"] is DBNull ? string.Empty : reader.GetString("phone");
                item.Address = reader["loc_address"] is DBNull ? string.Empty : reader.GetString("loc_address");
                item.City = reader["city"] is DBNull ? string.Empty : reader.GetString("city");
                item.Country = reader["country"] is DBNull ? string.Empty : reader.GetString("country");
                item.IsInactive = reader.GetBoolean("is_inactive");
                item.Created = reader.GetDateTime("created");
                item.ID = reader.GetInt32("id"); 
                list.Add(item);
            }

            // Moves to the default-ID result set. If several rows are flagged, the last one wins;
            // if none is, defaultLocationID keeps its previous value.
            await reader.NextResultAsync();
            while (await reader.ReadAsync())
            {
                defaultLocationID = reader.GetInt32(0);
            }
            await reader.CloseAsync();

            // An empty result leaves the previous caches in place instead of clearing them.
            if (list.Count > 0)
            {
                All.Clear();
                AllById.Clear();
                foreach (var location in list)
                {
                    All.Add(location);
                    AllById[location.ID] = location;
                }
            }

            // Started without awaiting, and the returned task is discarded, so any exception it
            // raises is not observed here. It starts after defaultLocationID is set, so the
            // isdefault flags it writes match this refresh. An empty list is still passed, which
            // leaves the local table empty.
            _ = SaveAllLocalAsync(list);
            return new FensatixResponse(true, "Data Successfully refreshed!");

        }

        /// <summary>
        /// Replaces the whole local SQLite table with items: it creates the table if missing,
        /// deletes every row, then inserts each item inside one transaction.
        /// </summary>
        public static async Task SaveAllLocalAsync(IEnumerable<BusinessLocation> items)
        {
            // The file sits in a folder under the user's application-data directory.
            // RefreshLocalAsync builds the same path, so the two must stay in step.
            string con = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db");

            using var newcon = new SqliteConnection(con);
            using var command = newcon.CreateCommand();
            await newcon.OpenAsync();

            //create the table if it doesn't exist
            command.CommandText =
                @"CREATE TABLE IF NOT EXISTS business_location (
                        id                 INTEGER PRIMARY KEY,
                        loc_name                   NOT NULL
                                                   UNIQUE,
                        is_store                   DEFAULT 0,
                        contains_inventory         DEFAULT 0,
                        email,
                        country                    DEFAULT 'Nigeria',
                        city                       DEFAULT '',
                        loc_address                DEFAULT '',
                        phone                      DEFAULT '',
                        administrator              NOT NULL,
                        is_inactive        BIT     DEFAULT 0,
                        created                    NOT NULL,
                        userass,
                        isdefault                  DEFAULT 0,
                        business_location
                    );";

            await command.ExecuteNonQueryAsync(); //create the table

            command.CommandText = "delete from business_location"; // delete the existing values
            await command.ExecuteNonQueryAsync();

            // The inserts share one transaction, so they become visible together at the final
            // commit.
            var transaction = newcon.BeginTransaction();

            command.Transaction = transaction;

            // Each parameter is created once with a fixed type, and only its Value is reassigned
            // per item, so one command serves every insert.
            var idParameter = command.Parameters.Add("@id", SqliteType.Integer);
            var nameParameter = command.Parameters.Add("@locationname", SqliteType.Text);
            var administratorIDParameter = command.Parameters.Add("@administrator", SqliteType.Integer);
            var isStoreParameter = command.Parameters.Add("@isstore", SqliteType.Integer);
            var emailParameter = command.Parameters.Add("@email", SqliteType.Text);
            var containsInventoryParameter = command.Parameters.Add("@containsinventory", SqliteType.Integer);
            var phoneParameter = command.Parameters.Add("@phone", SqliteType.Text);
            var addressParameter = command.Parameters.Add("@address", SqliteType.Text);
            var cityParameter = command.Parameters.Add("@city", SqliteType.Text);
            var countryParameter = command.Parameters.Add("@country", SqliteType.Text);
            var isInactiveParameter = command.Parameters.Add("@isinactive", SqliteType.Integer);
            var userassParameter = command.Parameters.Add("@userass", SqliteType.Integer);
            var locationsParameter = command.Parameters.Add("@location", SqliteType.Integer);
            var createdParameter = command.Parameters.Add("@created", SqliteType.Text);
            var isDefaultParameter = command.Parameters.Add("@isdefault", SqliteType.Integer);

            // Unlike the server insert, the id and created values are supplied here, so the local
            // rows keep the server's keys.
            command.CommandText = "insert into business_location (id, [loc_name], [administrator], [is_store], [email], [contains_inventory], \r\n                  [phone], [loc_address], [city], [country], [business_location], [is_inactive], [userass], created, isdefault) \r\n                    values (@id, @locationname, @administrator, @isstore,\r\n                    @email, @containsinventory, @phone, @address, @city, @country, @location, @isinactive, @userass, @created, @isdefault)";

            foreach (var item in items)
            {
                // Blank or whitespace names are skipped because loc_name is NOT NULL UNIQUE. Two
                // items with the same non-blank name would still break the UNIQUE constraint and
                // throw.
                if (string.IsNullOrWhiteSpace(item.Name)) continue;
                idParameter.Value = item.ID;
                nameParameter.Value = item.Name;
                administratorIDParameter.Value = item.Administrator.ID;
                // Boolean values are bound to Integer parameters and stored as 0 or 1. That is why
                // isdefault = 1 in the read-back query matches the flag set below.
                isStoreParameter.Value = item.IsStore;
                emailParameter.Value = item.Email ?? (object)DBNull.Value;
                containsInventoryParameter.Value = item.ContainsInventory;
                phoneParameter.Value = item.Phone ?? (object)DBNull.Value;
                addressParameter.Value = item.Address ?? (object)DBNull.Value;
                cityParameter.Value = item.City ?? (object)DBNull.Value;
                countryParameter.Value = item.Country ?? (object)DBNull.Value;
                isInactiveParameter.Value = item.IsInactive;
                userassParameter.Value = item.AssociatedUser;
                // Unlike SaveAsync, the row keeps the item's own LocationID rather than the
                // session's location.
                locationsParameter.Value = item.LocationID;
                // Created is bound as Text, so the timestamp is stored as a string and parsed back
                // by GetDateTime in RefreshLocalAsync.
                createdParameter.Value = item.Created;
                // The default location is flagged, so RefreshLocalAsync finds it again.
                isDefaultParameter.Value = item.ID == defaultLocationID;

                await command.ExecuteNonQueryAsync();
            }

            // The commit is reached only if every insert succeeded.
            await transaction.CommitAsync();
        }

        /// <summary>
        /// Loads the caches from the SQLite copy written by SaveAllLocalAsync. A missing file,
        /// table or row yields a failure response instead of an exception.
        /// </summary>
        public static async Task<FensatixResponse> RefreshLocalAsync()
        {
            if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")))
            {
                return new FensatixResponse(false, "Cannot find a local data cache!");
            }

            string con = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db");

            using var connection = new SqliteConnection(con);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();

            // sqlite_master lists the schema objects, so a row here means SaveAllLocalAsync has
            // created the table at least once.
            command.CommandText = "select * from sqlite_master where type = 'table' and name = 'business_location'";

            var reader = await command.ExecuteReaderAsync();
            if (!reader.HasRows)
            {
                await reader.CloseAsync();
                return new FensatixResponse(false, "Cannot find a the table specified!");
            }

            await reader.CloseAsync();

            // Any row at all counts; HasRows answers this without reading a row.
            command.CommandText = "select id from business_location";

            reader = await command.ExecuteReaderAsync();
            if (!reader.HasRows)
            {
                await reader.CloseAsync();
                return new FensatixResponse(false, "List is empty!");
            }

            await reader.CloseAsync();

            // Same batch as RefreshAsync, so server and local loads map rows the same way and read
            // the default ID from the second result set.
            command.CommandText =
                 "select [loc_name], [administrator], [is_store], [email], [contains_inventory],\r\n                  [phone], [loc_address], [city], [country], [is_inactive], [userass], [created], [business_location], \r\n                " +
                 "id from business_location;select id from business_location where isdefault = 1";
            var reader2 = await command.ExecuteReaderAsync();

            var list2 = new List<BusinessLocation>();

            while (await reader2.ReadAsync())
            {
                // The administrator lookup needs ApplicationUserSqlRepository.AllById to hold the
                // ID, even when loading offline.
                BusinessLocation item = new BusinessLocation(reader2.GetString("loc_name"),
                    ApplicationUserSqlRepository.AllById[reader2.GetInt32("administrator")],
                    reader2.GetInt32("userass"),
                    reader2.GetInt32("business_location"))
                {
                    IsStore = reader2.GetBoolean("is_store")
                };

                item.Email = reader2["email"] is DBNull ? string.Empty : reader2.GetString("email");
                item.ContainsInventory = reader2.GetBoolean("contains_inventory");
                item.Phone = reader2["phone"] is DBNull ? string.Empty : reader2.GetString("phone");
                item.Address = reader2["loc_address"] is DBNull ? string.Empty : reader2.GetString("loc_address");
                item.City = reader2["city"] is DBNull ? string.Empty : reader2.GetString("city");
                item.Country = reader2["country"] is DBNull ? string.Empty : reader2.GetString("country");
                // GetBoolean reads the 0 or 1 integers written by SaveAllLocalAsync.
                item.IsInactive = reader2.GetBoolean("is_inactive");
                item.Created = reader2.GetDateTime("created");
                item.ID = reader2.GetInt32("id");
                list2.Add(item);
            }

            // The second result set holds the flagged default. If no row carries the flag,
            // defaultLocationID keeps its previous value.
            await reader2.NextResultAsync();
            while (await reader2.ReadAsync())
            {
                defaultLocationID = reader2.GetInt32(0);
            }

            // The rows-present check above normally ensures a non-empty list, but the guard still
            // keeps the old caches if nothing was read.
            if (list2.Count > 0)
            {
                All.Clear();
                AllById.Clear();
                foreach (var location in list2)
                {
                    All.Add(location);
                    AllById[location.ID] = location;
                }
            }

            return new FensatixResponse(true, "Success!");

        }

        /// <summary>
        /// Maps only the first row the reader yields and returns it, leaving the reader just after
        /// that row. Returns null when there are no rows. The administrator lookup needs the user
        /// cache, like the other mappers.
        /// </summary>
        protected async override Task<BusinessLocation> MapFromReader(SqlDataReader reader)
        {
            while (await reader.ReadAsync())
            {
                BusinessLocation location = new(
                reader.GetString("loc_name"),
                    ApplicationUserSqlRepository.AllById[reader.GetInt32("administrator")],
                    reader.GetInt32("userass"),
                    reader.GetInt32("business_location"))
                {
                    IsStore = reader.GetBoolean("is_store")
                };

                location.Email = reader["email"] is DBNull ? string.Empty : reader.GetString("email");
                location.ContainsInventory = reader.GetBoolean("contains_inventory");
                location.Phone = reader["phone"] is DBNull ? string.Empty : reader.GetString("phone");
                location.Address = reader["loc_address"] is DBNull ? string.Empty : reader.GetString("loc_address");
                location.City = reader["city"] is DBNull ? string.Empty : reader.GetString("city");
                location.Country = reader["country"] is DBNull ? string.Empty : reader.GetString("country");
                location.IsInactive = reader.GetBoolean("is_inactive");
                location.Created = reader.GetDateTime("created");
                location.ID = reader.GetInt32("id");
                return location;
            }
            return null;
        }
    }
}
