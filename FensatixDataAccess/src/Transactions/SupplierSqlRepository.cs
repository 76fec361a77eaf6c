/*
 * Keeps a process-wide in-memory list and id map of suppliers, backed by a SQL Server table and by
 * a local SQLite file that serves as a startup cache. RefreshAsync fills the memory cache from the
 * SQLite file when it holds a supplier table with rows. Otherwise it loads from the server through
 * RefreshFromRemoteAsync, which also rewrites the file. After a local load,
 * UpdateLocalFromRemoteAsync rewrites the file from the server. SaveAsync, UpdateAsync and
 * DeleteAsync each change one server row inside a transaction and apply the same change to the
 * static list and map only after commit. The default supplier id is read on each full load and
 * written into the file's isdefault flag, so it must be set before SaveAllLocalAsync runs.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Text.Json;
using Fensatix.Core;

namespace Fensatix.DataAccess.Transactions
{
    /// <summary>
    /// All caching state is static, so every instance and every static caller share the same list,
    /// map and default id.
    /// </summary>
    public class SupplierSqlRepository : Base.SqlRepository<Supplier>
    {
        public override Task<Supplier> RetrieveAsync(int id)
        {
            throw new NotImplementedException();
        }
        protected override Task<Supplier> MapFromReader(SqlDataReader reader)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Ordered list used for data binding; each write path that changes it also changes
        /// allById.
        /// </summary>
        private static readonly BindingList<Supplier> all = [];

        /// <summary>
        /// Lookup by server id; full loads clear and rebuild it, so its keys are the ids of the
        /// last loaded rows plus any later saves.
        /// </summary>
        private static readonly Dictionary<int, Supplier> allById = [];

        /// <summary>
        /// Id of the row flagged isdefault in the last load that returned one. It stays 0 until
        /// such a load, and keeps its old value if a later load finds no flagged row.
        /// </summary>
        private static int defaultSupplierID;

        /// <summary>
        /// Returns the cached default supplier, or the first listed supplier when the default id is
        /// not in the map (for example 0 before any flagged row was read); with an empty list,
        /// First throws InvalidOperationException.
        /// </summary>
        public static ISupplier Default

        {
            get
            {
                allById.TryGetValue(defaultSupplierID, out var supplier);

                return supplier != null
                ? allById[defaultSupplierID]
                : all.First();
            }
        }

        public static BindingList<Supplier> All => all;

        public static Dictionary<int, Supplier> AllById => allById;

        /// <summary>
        /// A zero id throws instead of returning a failure response. Only a SqlException is turned
        /// into a failure response; other errors propagate to the caller.
        /// </summary>
        public override async Task<FensatixResponse> DeleteAsync(int id)
        {
            if (id == 0)
            {
                throw new Exception("A valid ID is required!");
            }

            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);

            await using var command = newcon.CreateCommand();

            await newcon.OpenAsync();

            using var transaction = newcon.BeginTransaction();

            command.Transaction = transaction;

            command.Parameters.AddWithValue("@par1", id);

            command.CommandText = "delete from supplier where id = @par1";

            try
            {
                // Exactly one affected row commits; any other count, including zero when no row
                // has that id, rolls back and reports failure.
                if (await command.ExecuteNonQueryAsync() == 1)
                {
                    transaction.Commit();
                    // The caches change only after the commit, so a rolled-back delete leaves them
                    // untouched; the list entry is found through the map by id.
                    all.Remove(allById[id]);
                    allById.Remove(id);
                    return new FensatixResponse(Success: true, Message: "Success, Deleted");
                }
                else
                {
                    transaction.Rollback();
                    return new FensatixResponse(Success: false, Message: "Failure; " +
                        "Attempted to Delete More Than 1 Item");
                }
            }
            catch (SqlException)
            {
                return new FensatixResponse(Success: false, Message: "failed with db error!");
            }
        }

        /// <summary>
        /// Inserts a new supplier. The blank-name and duplicate-name checks run against the object
        /// and the in-memory list only, before any connection is opened, so the duplicate check
        /// depends on the cache having been loaded.
        /// </summary>
        public override async Task<FensatixResponse> SaveAsync(Supplier supplier)
        {
            if (string.IsNullOrWhiteSpace(supplier.Name))
            {
                return new FensatixResponse(Success: false, Message: "Invalid Name!");
            }

            // The comparison uses ==, so it is case-sensitive: with "Alpha" cached, "alpha" still
            // passes.
            if (All.Where(x => x.Name == supplier.Name).FirstOrDefault() is not null)
            { return new FensatixResponse(Success: false, Message: "An item with the same name exists!"); }

            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);

            await using var command = newcon.CreateCommand();

            await newcon.OpenAsync();

            using var transaction = newcon.BeginTransaction();

            command.Transaction = transaction;

            // suppname is written from FirstName. Each optional text field that is null is sent as
            // DBNull, so its column gets SQL NULL.
            command.Parameters.AddWithValue("@par1", supplier.FirstName);
            command.Parameters.AddWithValue("@par2", supplier.Address != null ? supplier.Address : DBNull.Value);
            command.Parameters.AddWithValue("@par3", supplier.City != null ? supplier.City : DBNull.Value);
            command.Parameters.AddWithValue("@par4", supplier.Country != null ? supplier.Country : DBNull.Value);
            command.Parameters.AddWithValue("@par5", supplier.Phone != null ? supplier.Phone : DBNull.Value);
            command.Parameters.AddWithValue("@par6", supplier.Email != null ? supplier.Email : DBNull.Value);
            command.Parameters.AddWithValue("@par7", supplier.IsInactive);
            command.Parameters.AddWithValue("@par8", supplier.Created);
            command.Parameters.AddWithValue("@par9", supplier.AssociatedUser);
            command.Parameters.AddWithValue("@parx", supplier.OtherNames != null ? supplier.OtherNames : DBNull.Value);

            // OUTPUT returns the server-generated id and the stored created value in the same
            // round trip as the insert, so no separate select is needed.
            command.CommandText = "insert into supplier (suppname, suppaddress, suppcity, suppcountry, phonenum, email, isinactive, created, userass, othernames) output inserted.id, inserted.created values ";

            command.CommandText += "(@par1, @par2, @par3, @par4, @par5, @par6, @par7, @par8, @par9, @parx)";

            await using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // The server values overwrite the object's ID and Created, so the caller's
                // instance carries the new key when the call returns.
                supplier.ID = reader.GetInt32(0);
                supplier.Created = reader.GetDateTime(1);

            }
            // The reader is closed before Commit because the connection cannot run another
            // operation while a reader is still open on it.
            await reader.CloseAsync();

            transaction.Commit();
            // The instance passed in is the one cached, so later edits to it are visible through
            // All and AllById.
            all.Add(supplier);
            allById[supplier.ID] = supplier;

            return new FensatixResponse(Success: true, Message: "Success");
        }

        /// <summary>
        /// Writes only the address, city, country, phone, email, inactive flag and other names;
        /// suppname, created and userass are not changed on the server. A zero ID throws, and
        /// unlike DeleteAsync, a SqlException is not caught here.
        /// </summary>
        public override async Task<FensatixResponse> UpdateAsync(Supplier supplier)
        {
            if (supplier.ID == 0)
            {
                throw new Exception("A Valid ID is Required");
            }
            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);

            await using var command = newcon.CreateCommand();

            await newcon.OpenAsync();
            using var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            command.Parameters.AddWithValue("@par2", supplier.Address != null ? supplier.Address : DBNull.Value);
            command.Parameters.AddWithValue("@par3", supplier.City != null ? supplier.City : DBNull.Value);
            command.Parameters.AddWithValue("@par4", supplier.Country != null ? supplier.Country : DBNull.Value);
            command.Parameters.AddWithValue("@par5", supplier.Phone != null ? supplier.Phone : DBNull.Value);
            command.Parameters.AddWithValue("@par6", supplier.Email != null ? supplier.Email : DBNull.Value);
            command.Parameters.AddWithValue("@par7", supplier.IsInactive);
            command.Parameters.AddWithValue("@parx", supplier.OtherNames != null ? supplier.OtherNames : DBNull.Value);
            command.Parameters.AddWithValue("@par12", supplier.ID);

            command.CommandText = "update supplier set suppaddress = @par2, suppcity = @par3, suppcountry = @par4, phonenum = @par5, ";
            command.CommandText += "email = @par6, isinactive = @par7, othernames = @parx where id = @par12";
            // One affected row commits; zero rows, such as an id that no longer exists on the
            // server, rolls back and returns failure.
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                // After commit, ResetItem is called on the list with the supplier, and the map
                // entry for its id is replaced with the passed instance.
                all.ResetItem(supplier);
                allById[supplier.ID] = supplier;

                return new FensatixResponse(Success: true, Message: "Success");
            }
            else
            {
                transaction.Rollback();
                return new FensatixResponse(Success: false, Message: "Failure; Attempted to Update More Than 1 Item");
            }
        }

        /// <summary>
        /// Loads every server row and the default id in one two-statement batch, replaces the
        /// memory cache, then writes the rows to the local file.
        /// </summary>
        public static async Task RefreshFromRemoteAsync()
        {
            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);

            await using var command = new SqlCommand();

            command.CommandText = "select suppname, suppaddress, suppcity, suppcountry, currentbalance, ";
            command.CommandText += "phonenum, email, isinactive, userass, created, othernames, id  ";
            command.CommandText += "from supplier;";
            // Second statement of the batch; its result set is read after NextResultAsync.
            command.CommandText += "select id from supplier where isdefault = 1";

            command.Connection = newcon;

            await newcon.OpenAsync();

            await using var reader = await command.ExecuteReaderAsync();

            var items = new List<Supplier>();
            while (await reader.ReadAsync())
            {

                // The name-based Get calls are System.Data reader extensions. NULL text columns
                // become empty strings and a NULL balance becomes 0, so these fields are never
                // null in cached suppliers. isinactive, userass, created and id are read without a
                // NULL check.
                var record = new Supplier(firstName: reader.GetString("suppname"),
                                          associatedUser: reader.GetInt32("userass"),
                                          otherNames: reader["othernames"] is DBNull ? string.Empty :
                                                        reader.GetString("othernames"))
                {
                    Address = reader["suppaddress"] is DBNull ? string.Empty :
                                        reader.GetString("suppaddress"),
                    City = reader["suppcity"] is DBNull ? string.Empty :
                                 reader.GetString("suppcity"),
                    Country = reader["suppcountry"] is DBNull ? string.Empty :
                                    reader.GetString("suppcountry"),
                    Phone = reader["phonenum"] is DBNull ? string.Empty :
                                   reader.GetString("phonenum"),
                    Email = reader["email"] is DBNull ? string.Empty :
                                   reader.GetString("email"),
                    CurrentBalance = reader["currentbalance"] is DBNull ? 0 :
                                            reader.GetDecimal("currentbalance")
                };

                record.IsInactive = reader.GetBoolean("isinactive");
                record.Created = reader.GetDateTime("created");
                record.ID = reader.GetInt32("id");
                items.Add(record);
            }
            await reader.NextResultAsync();
            while (await reader.ReadAsync())
            {
                // If several rows are flagged, the last one read wins; if none are, the previous
                // default id is kept.
                defaultSupplierID = reader.GetInt32(0);
            }
            await reader.CloseAsync();

            // An empty result leaves the memory cache as it was instead of clearing it.
            if (items.Count > 0)
            {
                All.Clear();
                AllById.Clear();
                foreach (var item in items)
                {
                    All.Add(item);
                    AllById[item.ID] = item;
                }
            }

            // Runs after defaultSupplierID is set, because the local write derives each row's
            // isdefault flag from it. With zero items, the local table is still emptied.
            SaveAllLocalAsync(items: items);

            return;
        }

        /// <summary>
        /// Rebuilds the local SQLite cache from the given suppliers: it creates the table if
        /// absent, deletes all rows, then inserts each supplier inside one transaction.
        /// </summary>
        public static async Task SaveAllLocalAsync(IEnumerable<Supplier> items)
        {
            var connectionString = $"Data Source={Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Worxpace", "fensatix_local.db")}";
            await using var newcon = new Microsoft.Data.Sqlite.SqliteConnection(connectionString);

            await using var command = newcon.CreateCommand();

            await newcon.OpenAsync();

            // Columns without a declared type accept any value under SQLite type affinity.
            // suppname is UNIQUE and NOT NULL, so two items with the same FirstName make an insert
            // throw.
            command.CommandText = @"CREATE TABLE IF NOT EXISTS supplier (
                        id             INTEGER PRIMARY KEY,
                        created,
                        userass                NOT NULL,
                        suppname               UNIQUE
                                               NOT NULL,
                        othernames,
                        suppcountry,
                        suppcity,
                        suppaddress,
                        phonenum,
                        email,
                        isinactive             DEFAULT 0,
                        openingbalance,
                        currentbalance,
                        isdefault              DEFAULT 0
                    );";

            await command.ExecuteNonQueryAsync();

            // The delete runs before the transaction begins, so it takes effect on its own,
            // separately from the inserts.
            command.CommandText = "delete from supplier";
            await command.ExecuteNonQueryAsync();

            using var transaction = newcon.BeginTransaction();

            // Microsoft.Data.Sqlite rejects a command on a connection with a pending transaction
            // unless the command is enlisted in it.
            command.Transaction = transaction;

            // Parameters are added once and only their values change per row, so one command
            // object serves every insert.
            var idParameter = command.Parameters.Add("@id", Microsoft.Data.Sqlite.SqliteType.Integer);
            var firstNameParameter = command.Parameters.Add("@par1", Microsoft.Data.Sqlite.SqliteType.Text);
            var addressParameter = command.Parameters.Add("@par2", Microsoft.Data.Sqlite.SqliteType.Text);
            var cityParameter = command.Parameters.Add("@par3", Microsoft.Data.Sqlite.SqliteType.Text);
            var countryParameter = command.Parameters.Add("@par4", Microsoft.Data.Sqlite.SqliteType.Text);
            var phoneParameter = command.Parameters.Add("@par5", Microsoft.Data.Sqlite.SqliteType.Text);
            var emailParameter = command.Parameters.Add("@par6", Microsoft.Data.Sqlite.SqliteType.Text);
            var inactiveParameter = command.Parameters.Add("@par7", Microsoft.Data.Sqlite.SqliteType.Integer);
            var createdParameter = command.Parameters.Add("@par8", Microsoft.Data.Sqlite.SqliteType.Text);
            var userassParameter = command.Parameters.Add("@par9", Microsoft.Data.Sqlite.SqliteType.Integer);
            var otherNamesParameter = command.Parameters.Add("@parx", Microsoft.Data.Sqlite.SqliteType.Text);
            var balanceParameter = command.Parameters.Add("@par10", Microsoft.Data.Sqlite.SqliteType.Real);
            var defaultParameter = command.Parameters.Add("@par11", Microsoft.Data.Sqlite.SqliteType.Integer);

            // openingbalance is not written, so cached rows get NULL for it. isdefault marks the
            // default supplier read from the server.
            command.CommandText = "insert into supplier (id, suppname, suppaddress, suppcity, suppcountry, phonenum, email, ";
            command.CommandText += "isinactive, created, userass, othernames, currentbalance, isdefault) values ";

            command.CommandText += "(@id, @par1, @par2, @par3, @par4, @par5, @par6, @par7, @par8, @par9, @parx, @par10, @par11)";

            foreach (var item in items)
            {
                // A blank name is skipped, so the other rows are still written.
                if (string.IsNullOrWhiteSpace(item.Name))
                {
                    continue;

                }
                // The server id is kept as the local primary key, so RefreshAsync rebuilds AllById
                // with the same keys the server uses.
                idParameter.Value = item.ID;
                createdParameter.Value = item.Created;
                firstNameParameter.Value = item.FirstName;
                addressParameter.Value = item.Address != null ? item.Address : DBNull.Value;
                cityParameter.Value = item.City != null ? item.City : DBNull.Value;
                countryParameter.Value = item.Country != null ? item.Country : DBNull.Value;
                phoneParameter.Value = item.Phone != null ? item.Phone : DBNull.Value;
                emailParameter.Value = item.Email != null ? item.Email : DBNull.Value;
                // The bool is bound to an Integer parameter and stored as 1 or 0, which GetBoolean
                // reads back in RefreshAsync.
                inactiveParameter.Value = item.IsInactive;
                userassParameter.Value = item.AssociatedUser;
                otherNamesParameter.Value = item.OtherNames != null ? item.OtherNames : DBNull.Value;
                balanceParameter.Value = item.CurrentBalance;
                // Example: with defaultSupplierID 7, the row with id 7 gets isdefault 1 and every
                // other row gets 0.
                defaultParameter.Value = item.ID == defaultSupplierID;

                await command.ExecuteNonQueryAsync();
            }

            // All inserts become visible together at this commit; an exception before this point
            // leaves them uncommitted.
            await transaction.CommitAsync();

            return;
        }

        /// <summary>
        /// Copies the server table to the local file without touching the memory cache or reading
        /// the default flag. isdefault is written from whatever defaultSupplierID already holds.
        /// </summary>
        public static async Task UpdateLocalFromRemoteAsync()
        {
            await using var connection = new SqlConnection(FensatixSettings.ConnectionString);

            await using var command = connection.CreateCommand();

            await connection.OpenAsync();

            command.CommandText = "select suppname, suppaddress, suppcity, suppcountry, currentbalance, ";
            command.CommandText += "phonenum, email, isinactive, userass, created, othernames, id  ";
            command.CommandText += "from supplier;";

            await using var reader = await command.ExecuteReaderAsync();

            var items = new List<Supplier>();

            while (await reader.ReadAsync())
            {
                // Same mapping and NULL handling as RefreshFromRemoteAsync.
                var record = new Supplier(firstName: reader.GetString("suppname"),
                                          associatedUser: reader.GetInt32("userass"),
                                          otherNames: reader["othernames"] is DBNull ? string.Empty :
                                                        reader.GetString("othernames"))
                {
                    Address = reader["suppaddress"] is DBNull ? string.Empty :
                                        reader.GetString("suppaddress"),
                    City = reader["suppcity"] is DBNull ? string.Empty :
                                 reader.GetString("suppcity"),
                    Country = reader["suppcountry"] is DBNull ? string.Empty :
                                    reader.GetString("suppcountry"),
                    Phone = reader["phonenum"] is DBNull ? string.Empty :
                                   reader.GetString("phonenum"),
                    Email = reader["email"] is DBNull ? string.Empty :
                                   reader.GetString("email"),
                    CurrentBalance = reader["currentbalance"] is DBNull ? 0 :
                                            reader.GetDecimal("currentbalance")
                };

                record.IsInactive = reader.GetBoolean("isinactive");
                record.Created = reader.GetDateTime("created");
                record.ID = reader.GetInt32("id");
                items.Add(record);
            }

            // An empty server table still clears the local table, since SaveAllLocalAsync deletes
            // before inserting.
            SaveAllLocalAsync(items: items);

            return;
        }

        /// <summary>
        /// Fills the memory cache, preferring the local file. A missing file, a missing supplier
        /// table or an empty table each fall back to RefreshFromRemoteAsync, which loads from the
        /// server and rewrites the file.
        /// </summary>
        public static async Task RefreshAsync()
        {
            // Same path that SaveAllLocalAsync builds; the two must match for the cache to be
            // found.
            var connectionString = $"Data Source={Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Worxpace", "fensatix_local.db")}";

            if (!File.Exists(path: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Worxpace", "fensatix_local.db")))
            {
                await RefreshFromRemoteAsync();
                return;
            }

            await using var connection = new Microsoft.Data.Sqlite.SqliteConnection(connectionString);

            await using var command = connection.CreateCommand();

            await connection.OpenAsync();

            // sqlite_master lists the database's schema objects, so no row here means the supplier
            // table was never created.
            command.CommandText = "select * from sqlite_master where type = 'table' and name = 'supplier'";

            var check_schema = await command.ExecuteReaderAsync();

            if (!check_schema.HasRows)
            {
                // Each check reader is closed before the fallback or the next query, because the
                // same command is reused.
                await check_schema.CloseAsync();
                await RefreshFromRemoteAsync();
                return;
            }

            await check_schema.CloseAsync();

            // Any row makes HasRows true; only an empty table falls through to the server.
            command.CommandText = "select id from supplier";

            var check_table = await command.ExecuteReaderAsync();

            if (!check_table.HasRows)
            {
                await check_table.CloseAsync();
                await RefreshFromRemoteAsync();
                return;
            }

            await check_table.CloseAsync();

            command.CommandText = "select suppname, suppaddress, suppcity, suppcountry, currentbalance, ";
            command.CommandText += "phonenum, email, isinactive, userass, created, othernames, id  ";
            command.CommandText += "from supplier;";
            // The cache flags the supplier that was the default when it was written.
            command.CommandText += "select id from supplier where isdefault = 1";

            command.Connection = connection;

            await connection.OpenAsync();

            await using var reader = await command.ExecuteReaderAsync();

            var items = new List<Supplier>();
            // Uses the server mapping on the cached rows; Microsoft.Data.Sqlite converts the
            // stored text, integer and real values for GetDateTime, GetBoolean and GetDecimal.
            while (await reader.ReadAsync())
            {

                var record = new Supplier(firstName: reader.GetString("suppname"),
                                          associatedUser: reader.GetInt32("userass"),
                                          otherNames: reader["othernames"] is DBNull ? string.Empty :
                                                        reader.GetString("othernames"))
                {
                    Address = reader["suppaddress"] is DBNull ? string.Empty :
                                        reader.GetString("suppaddress"),
                    City = reader["suppcity"] is DBNull ? string.Empty :
                                 reader.GetString("suppcity"),
                    Country = reader["suppcountry"] is DBNull ? string.Empty :
                                    reader.GetString("suppcountry"),
                    Phone = reader["phonenum"] is DBNull ? string.Empty :
                                   reader.GetString("phonenum"),
                    Email = reader["email"] is DBNull ? string.Empty :
                                   reader.GetString("email"),
                    CurrentBalance = reader["currentbalance"] is DBNull ? 0 :
                                            reader.GetDecimal("currentbalance")
                };

                record.IsInactive = reader.GetBoolean("isinactive");
                record.Created = reader.GetDateTime("created");
                record.ID = reader.GetInt32("id");
                items.Add(record);
            }
            await reader.NextResultAsync();
            while (await reader.ReadAsync())
            {
                // Restores the default id saved by SaveAllLocalAsync; if no row is flagged, the
                // current value is kept.
                defaultSupplierID = reader.GetInt32(0);
            }
            await reader.CloseAsync();

            // As in the remote load, an empty result leaves the memory cache unchanged.
            if (items.Count > 0)
            {
                All.Clear();
                AllById.Clear();
                foreach (var item in items)
                {
                    All.Add(item);
                    AllById[item.ID] = item;
                }
            }

            // The memory cache now holds the file's data. This call then rewrites the file from
            // the server, so newer server rows reach memory only on a later RefreshAsync or
            // RefreshFromRemoteAsync.
            UpdateLocalFromRemoteAsync();

            return;
        }
    }
}
