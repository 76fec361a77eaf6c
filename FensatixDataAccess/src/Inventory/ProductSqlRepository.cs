/*
 * Keeps an in-memory product catalogue in step with a SQL Server product table and a local SQLite
 * copy. Delete, save, update and the activate toggles write one row in SQL Server and then patch
 * the static caches of products, products by ID and group names. RefreshFromRemoteAsync reloads
 * every product and group from SQL Server, replaces the caches and starts rewriting the SQLite
 * file. RefreshAsync loads the caches from that SQLite file when it holds product rows, and falls
 * back to the remote load otherwise. SearchProductsAsync only filters the cached list, so it finds
 * nothing until one of the loads has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using System.IO;
using System.Data;
using Fensatix.Core;

namespace Fensatix.DataAccess.Inventory
{
    /// <summary>
    /// Its state is static and process-wide, so every instance and every static method reads and
    /// writes the same three caches.
    /// </summary>
    public class ProductSqlRepository : Base.SqlRepository<Fensatix.Core.Product>
    {
        public override Task<Fensatix.Core.Product> RetrieveAsync(int id)
        {
            throw new NotImplementedException();
        }
        protected override Task<Fensatix.Core.Product> MapFromReader(SqlDataReader reader)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The BindingList is never reassigned. Loads call Clear and then Add on it, so anything
        /// bound to this instance keeps receiving list-change notifications.
        /// </summary>
        private static readonly System.ComponentModel.BindingList<Fensatix.Core.Product> all = new ();

        public static System.ComponentModel.BindingList<Fensatix.Core.Product> All
        {
            get { return all; } 
        }

        /// <summary>
        /// Group names come from the second result set of RefreshFromRemoteAsync. They are cleared
        /// and refilled there; RefreshAsync's local path does not change them.
        /// </summary>
        private static readonly List<string> groups = new();

        public static List<string> Groups
        {
            get { return groups; }
        }

        /// <summary>
        /// Save, Update, Delete and both load paths update this dictionary together with all, so a
        /// product found here is the same object as the one in the list.
        /// </summary>
        private static readonly Dictionary<int, Core.Product> allById = new();

        public static Dictionary<int, Core.Product> AllById
        {
            get { return allById; }
        }
        
        /// <summary>
        /// Deletes the row inside a transaction and then removes the product from both caches. An
        /// ID of 0 gets an exception rather than a failure response.
        /// </summary>
        public override async Task<Fensatix.Core.FensatixResponse> DeleteAsync(int id)
        {
            if (id == 0)
            {
                throw new Exception("A valid ID is required!");
            }

            await using SqlConnection newcon = new(Core.FensatixSettings.ConnectionString);
            await using SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            // The transaction must be set on the command before it runs; a SqlCommand on a
            // connection with an open transaction is rejected otherwise.
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            command.Parameters.AddWithValue("@id", id);
            command.CommandText = @"delete from product where id = @id";

            try
            {
                await command.ExecuteNonQueryAsync();
                transaction.Commit();
                // The indexer lookup needs the ID to be present in AllById. The object found there
                // is the one removed from the bound list, so the list's equality rules do not
                // matter.
                all.Remove(allById[id]);
                allById.Remove(id);
                return new Core.FensatixResponse(true, "Success");
            }
            catch (SqlException)
            {
                // Only a SqlException is turned into a failure response after the rollback. Any
                // other exception propagates to the caller.
                transaction.Rollback();
                return new Core.FensatixResponse(false, "Failure; Attempted to Delete More Than 1 Item");
            }
        }

        /// <summary>
        /// Inserts a new product and lets the database assign its ID and creation time. A blank
        /// name or a name already in the cache is refused with a failure response, and nothing is
        /// sent to the server.
        /// </summary>
        public override async Task<Fensatix.Core.FensatixResponse> SaveAsync(Fensatix.Core.Product product)
        {
            if (string.IsNullOrWhiteSpace(product.Name))
            {
                return new Core.FensatixResponse(false, "Invalid Name!");
            }

            // The comparison is exact and case-sensitive, and it only checks the cache. For
            // example, "Pen" and "pen" are both accepted, and so is a name that exists only in the
            // database.
            if (All.Where(x => x.Name == product.Name).FirstOrDefault() != null)
            {
                return new Core.FensatixResponse(false, "An item with the same name exists!");
            }

            await using SqlConnection newcon = new(Core.FensatixSettings.ConnectionString);
            await using SqlCommand command = newcon.CreateCommand();
            command.Connection = newcon;
            command.Parameters.AddWithValue("@prduct_name", product.Name);
            command.Parameters.AddWithValue("@ordr_lvl", product.OrderLevel);
            command.Parameters.AddWithValue("@optm_qty", product.OptimumQuantity);
            command.Parameters.AddWithValue("@emgncy_order_level", product.EmergencyOrderLevel);
            // A null is passed as DBNull.Value so the column gets SQL NULL.
            command.Parameters.AddWithValue("@invntry_group", product.Group != null ? product.Group : DBNull.Value );
            command.Parameters.AddWithValue("@is_inctv", product.IsInactive);
            command.Parameters.AddWithValue("@assted_user", product.AssociatedUser);
            command.Parameters.AddWithValue("@openingbal", product.OpeningBalance);
            command.Parameters.AddWithValue("@barcode", product.Barcode != null ? product.Barcode : DBNull.Value);
            command.Parameters.AddWithValue("@markup", product.DefaultMarkUpPercent);
            // The OUTPUT clause returns the generated id and created values as a one-row result,
            // which is read below. The insert therefore runs through ExecuteReaderAsync rather
            // than ExecuteNonQueryAsync.
            command.CommandText = @"insert into product (product_name, order_level, optimum_quantity, emergency_order_level, 
                groupname, isinactive, userass, barcode, defaultmarkup, openingbalance) output inserted.id, inserted.created 
                values (@prduct_name, @ordr_lvl, @optm_qty, @emgncy_order_level, @invntry_group, 
                @is_inctv, @assted_user, @barcode, @markup, @openingbal)";

            await newcon.OpenAsync();
            await using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // The returned ID is written back into the caller's object, so the same instance
                // is then added to both caches.
                product.ID = reader.GetInt32(0);
                product.Created = reader.GetDateTime(1);
            }

            await reader.CloseAsync();

            // The caches change only after the insert has returned. A database error leaves them
            // untouched.
            all.Add(product);
            allById[product.ID] = product;

            return new Core.FensatixResponse(true, "Success"); ;
        }
        
        /// <summary>
        /// Rewrites the editable columns of one row by ID. It commits and refreshes the caches only
        /// when exactly one row changed. The associated user and the created time are not part of
        /// the SET list, so they keep their stored values.
        /// </summary>
        public override async Task<Fensatix.Core.FensatixResponse> UpdateAsync (Fensatix.Core.Product product)
        {
            if (product.ID == 0)
            {
                throw new Exception("A Valid ID is Required");
            }
            await using SqlConnection newcon = new(Core.FensatixSettings.ConnectionString);
            await using SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();

            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@name", product.Name);
            command.Parameters.AddWithValue("@ordr_lvl", product.OrderLevel);
            command.Parameters.AddWithValue("@optm_qty", product.OptimumQuantity);
            command.Parameters.AddWithValue("@emgncy_order_level", product.EmergencyOrderLevel);
            command.Parameters.AddWithValue("@invntry_group", product.Group != null ? product.Group : DBNull.Value);
            command.Parameters.AddWithValue("@is_inctv", product.IsInactive);
            
            command.Parameters.AddWithValue("@openingbal", product.OpeningBalance);
            command.Parameters.AddWithValue("@barcode", product.Barcode != null ? product.Barcode : DBNull.Value);
            command.Parameters.AddWithValue("@markup", product.DefaultMarkUpPercent);
            command.Parameters.AddWithValue("@id", product.ID);

            command.CommandText = @"update product set product_name = @name, 
				order_level = @ordr_lvl, optimum_quantity = @optm_qty, emergency_order_level = @emgncy_order_level, 
                groupname = @invntry_group, isinactive = @is_inctv, 
				barcode = @barcode, defaultmarkup = @markup, openingbalance = @openingbal where id = @id";

            // A result of 0, meaning no row has this ID, also rolls back and returns the failure
            // response.
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                all.ResetItem(product);
                // Assigning by key replaces whatever object was cached under this ID with the
                // caller's instance.
                allById[product.ID] = product;
                return new Core.FensatixResponse(true, "Success");
            }
            else
            {
                transaction.Rollback();
                return new Core.FensatixResponse(false, "Failure; Attempted to Update More Than 1 Item");
            }
        }
        
        /// <summary>
        /// Sets isinactive to 0 for this ID and, only when exactly one row matched, clears the flag
        /// on the passed object. No result is returned, so a failed match is visible only through
        /// the unchanged flag.
        /// </summary>
        public async Task ActivateAsync (Fensatix.Core.Product product)
        {
            await using SqlConnection connection = new(Core.FensatixSettings.ConnectionString);
            await using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            var transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = @"update product set isinactive = 0 where id = @id";
            command.Parameters.AddWithValue("@id", product.ID);

            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                // The object's flag changes after the commit. The caches are not touched, and the
                // caller's object is updated wherever it is referenced.
                product.IsInactive = false;
            }
            else
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// This is the mirror of ActivateAsync: it sets isinactive to 1 and sets IsInactive on the
        /// object only after exactly one row was updated and committed.
        /// </summary>
        public async Task InActivateAsync (Fensatix.Core.Product product)
        {
            await using SqlConnection connection = new(Core.FensatixSettings.ConnectionString);
            await using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            var transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = @"update product set isinactive = 1 where id = @id";
            command.Parameters.AddWithValue("@id", product.ID);

            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                product.IsInactive = true;
            }
            else
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// Reads every product and the group list in one batch, replaces all three caches, and then
        /// starts the local SQLite rewrite. The progress argument is not used by this code.
        /// </summary>
        public static async Task<Fensatix.Core.FensatixResponse> RefreshFromRemoteAsync(IProgress<int> progress = null)
        {
            await using SqlConnection connection = new(Core.FensatixSettings.ConnectionString);
            await using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            var products = new List<Core.Product>();

            // The batch returns two result sets. The second merges the distinct non-null group
            // names used by products with the names in invgroup. UNION removes duplicates, so a
            // group in both places appears once.
            command.CommandText = @"SELECT 
                id, 
                product_name, 
                manufacturer, 
                marketer, 
                tag, 
                components, 
                order_level,		        
                optimum_quantity, 
                emergency_order_level, 
                groupname, 
                isinactive, 
                created, 		        
                userass, 
                defaultmarkup, 
                barcode 
                FROM product;select distinct groupname from product where groupname is not null 
        UNION
        select groupname from invgroup;";

            await using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // Columns are read by position, so the order of the SELECT list must not change.
                // For example, 1 is product_name, 12 is userass and 9 is groupname. A null group
                // stays null, missing levels default to 10, 20 and 2, a missing markup to 0, and a
                // null isinactive counts as active.
                products.Add(new Core.Product(reader.GetString(1),
                    reader.GetInt32(12), reader[9] is DBNull ? null : reader.GetString(9), 0)
                {
                    OrderLevel = reader[6] is DBNull ? 10 : reader.GetInt32(6),
                    OptimumQuantity = reader[7] is DBNull ? 20 : reader.GetInt32(7),
                    EmergencyOrderLevel =
                    reader[8] is DBNull ? 2 : reader.GetInt32(8),
                    IsInactive = (reader[10] is not DBNull) && (reader.GetBoolean(10) == true),
                    Created = reader.GetDateTime(11),
                    DefaultMarkUpPercent = reader[13] is DBNull ? 0 : reader.GetDecimal(13),
                    Barcode = reader[14] is DBNull ? null : reader.GetString(14),
                    ID= reader.GetInt32(0),
                });
            }

            // The caches are cleared only after every row has been read into the local list. A
            // failure while reading therefore leaves the previous contents in place.
            All.Clear();
            AllById.Clear();

            foreach (var item in products)
            {
                All.Add(item);
                AllById[item.ID] = item;
            }

            // This moves the reader to the second result set, the group names, which needs the
            // product rows to have been consumed first.
            await reader.NextResultAsync();

            groups.Clear();

            while(await reader.ReadAsync())
            {
                var groupname = reader.GetString(0);
                // Blank group names are dropped, so Groups holds only usable names.
                if (!string.IsNullOrWhiteSpace(groupname))
                {
                    groups.Add(groupname); 
                }
            }

            // ProductCache.MarkDirty is called once both product caches have been replaced.
            ProductCache.MarkDirty();
            // The returned task is not awaited. The method can report success before the SQLite
            // file is written, and errors from that write are not seen here.
            SaveAllLocalAsync(products);

            return new Core.FensatixResponse(true, "Products Successfully refreshed!");
        }
        
        /// <summary>
        /// Replaces the whole local product table with the given items. The table is created if
        /// missing and emptied, then every named item is inserted in one transaction.
        /// </summary>
        public static async Task SaveAllLocalAsync (IEnumerable<Core.Product> items)
        {
            // The local file sits in a fixed subfolder of the user's roaming application data.
            // RefreshAsync builds the same path to find it.
            var localDatabase = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Dranerel", "fensatix_local.db");
            using SqliteConnection newcon = new(localDatabase);
            using SqliteCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            // Apart from the integer primary key, the columns have no declared type, so SQLite
            // stores each value with the type of the value bound to it.
            command.CommandText = @"CREATE TABLE IF NOT EXISTS product (
                        id                    INTEGER PRIMARY KEY,
                        product_name                  NOT NULL,
                        order_level,
                        optimum_quantity,
                        emergency_order_level,
                        groupname,
                        isinactive                    DEFAULT 0,
                        defaultmarkup,
                        barcode,
                        created                       NOT NULL,
                        userass,
                        openingbalance
                    );";

            await command.ExecuteNonQueryAsync();
            // The delete runs before the transaction starts, so it is committed on its own even if
            // a later insert fails.
            command.CommandText = "delete from product";
            await command.ExecuteNonQueryAsync();
            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            // The parameters are created once and their values are overwritten for each item, so a
            // single prepared insert serves every row.
            var idParameter = command.Parameters.AddWithValue("@id", SqliteType.Integer);
            var createdParameter = command.Parameters.Add("@created", SqliteType.Text);
            var nameParameter = command.Parameters.AddWithValue("@prduct_name", SqliteType.Text);
            command.Parameters.AddWithValue("@manufactr", SqliteType.Text);
            command.Parameters.AddWithValue("@marketr", SqliteType.Text);
            command.Parameters.AddWithValue("@tg", SqliteType.Text);
            command.Parameters.AddWithValue("@cmponts", SqliteType.Text);
            var orderLevelParameter = command.Parameters.AddWithValue("@ordr_lvl", SqliteType.Integer);
            var optimumQuantityParameter = command.Parameters.AddWithValue("@optm_qty", SqliteType.Integer);
            var emergencyOrderLevelParameter = command.Parameters.AddWithValue("@emgncy_order_level", SqliteType.Integer);
            var groupParameter = command.Parameters.AddWithValue("@invntry_group", SqliteType.Text);
            var inactiveParameter = command.Parameters.AddWithValue("@is_inctv", SqliteType.Integer);
            var userassParameter = command.Parameters.AddWithValue("@assted_user", SqliteType.Integer);
            var openingBalanceParameter = command.Parameters.AddWithValue("@openingbal", SqliteType.Integer);
            var barcodeParameter = command.Parameters.AddWithValue("@barcode", SqliteType.Text);
            var markupParameter = command.Parameters.AddWithValue("@markup", SqliteType.Real);

            // The command text is replaced after the parameters are added. Only the placeholders
            // named in this statement are bound when it runs.
            command.CommandText = @"insert into product (id, product_name, order_level, optimum_quantity, emergency_order_level, 
                groupname, isinactive, userass, barcode, defaultmarkup, openingbalance, created)
                values (@id, @prduct_name, @ordr_lvl, @optm_qty, @emgncy_order_level, @invntry_group, 
                @is_inctv, @assted_user, @barcode, @markup, @openingbal, @created)";

            foreach (var item in items)
            {
                // A product with a blank name is skipped, so the other rows are still written.
                if (string.IsNullOrWhiteSpace(item.Name))
                {
                    continue;
                }

                // IDs come from SQL Server and go into the INTEGER PRIMARY KEY column. A repeated
                // ID among the items makes that insert fail.
                idParameter.Value = item.ID;
                createdParameter.Value = item.Created;
                nameParameter.Value = item.Name;
                orderLevelParameter.Value = item.OrderLevel;
                optimumQuantityParameter.Value = item.OptimumQuantity;
                emergencyOrderLevelParameter.Value = item.EmergencyOrderLevel;
                groupParameter.Value = item.Group != null ? item.Group : DBNull.Value;
                inactiveParameter.Value = item.IsInactive;
                userassParameter.Value = item.AssociatedUser;
                openingBalanceParameter.Value = item.OpeningBalance;
                barcodeParameter.Value = item.Barcode != null ? item.Barcode : DBNull.Value;
                markupParameter.Value = item.DefaultMarkUpPercent;
                await command.ExecuteNonQueryAsync();
            }

            // Every inserted row becomes visible together at this commit.
            await transaction.CommitAsync();
        }

        /// <summary>
        /// Copies the remote product table into the local SQLite file without changing the
        /// in-memory caches or the group list.
        /// </summary>
        public static async Task UpdateLocalFromRemoteAsync()
        {
            await using SqlConnection connection = new(Core.FensatixSettings.ConnectionString);
            await using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            command.CommandText = @"SELECT id, product_name, order_level, 
		        optimum_quantity, emergency_order_level, groupname, isinactive, created, 
		        userass, defaultmarkup, barcode FROM product";
            
            await using var reader = await command.ExecuteReaderAsync();
            var items = new List<Core.Product>();
            while (await reader.ReadAsync())
            {
                // Columns are read by name here, so the SELECT order does not matter. The null
                // defaults match RefreshFromRemoteAsync: 10, 20 and 2 for the levels, 0 for
                // markup, and active for a null isinactive.
                items.Add(new Core.Product(reader.GetString("product_name"), 
                    reader.GetInt32("userass"),  reader["groupname"] is DBNull ? null : reader.GetString("groupname"), 0)
                {
                    OrderLevel = reader["order_level"] is DBNull ? 10 : reader.GetInt32("order_level"),
                    OptimumQuantity = reader["optimum_quantity"] is DBNull ? 20 : reader.GetInt32("optimum_quantity"),
                    EmergencyOrderLevel =
                    reader["emergency_order_level"] is DBNull ? 2 : reader.GetInt32("emergency_order_level"),
                    IsInactive = (reader["isinactive"] is not DBNull) && (reader.GetBoolean("isinactive") == true),
                    Created = reader.GetDateTime("created"),
                    DefaultMarkUpPercent = (reader["defaultmarkup"] is DBNull) ? 0 : reader.GetDecimal("defaultmarkup"),
                    Barcode = (reader["barcode"] is DBNull ? null : reader.GetString("barcode")),
                    ID = reader.GetInt32("id"),
                });
            }

            // Not awaited, so the method's task can finish before the local write does.
            SaveAllLocalAsync(items);
        }

        /// <summary>
        /// Loads the caches from the local SQLite copy when it exists and holds product rows, then
        /// starts a remote refresh. If the file is missing, the table is missing or the table is
        /// empty, it waits for the remote load instead.
        /// </summary>
        public static async Task<Fensatix.Core.FensatixResponse> RefreshAsync()
        {
            // If there is no local file, the load comes straight from SQL Server and is awaited
            // before Success is returned.
            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Dranerel", "fensatix_local.db")) == false)
            {
               await RefreshFromRemoteAsync();
                return new Core.FensatixResponse(true, "Success");
            }
            else
            {
                var localDatabase = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Galrirex Dranerel", "fensatix_local.db");
                using SqliteConnection connection = new(localDatabase);
                using var command = connection.CreateCommand();
                await connection.OpenAsync();

                // sqlite_master lists the database's schema objects. No row here means the product
                // table was never created.
                command.CommandText = @"select * from sqlite_master where type = 'table' and name = 'product'";
                var reader1 = await command.ExecuteReaderAsync();

                if (reader1.HasRows == false)
                {
                    await reader1.CloseAsync();
                    await RefreshFromRemoteAsync();
                    return new Core.FensatixResponse(true, "Success");
                }

                await reader1.CloseAsync();

                // Only the existence of a row matters, so just the id column is read.
                command.CommandText = @"select id from product";
                var reader2 = await command.ExecuteReaderAsync();

                if (reader2.HasRows == false)
                {
                    await reader2.CloseAsync();
                    await RefreshFromRemoteAsync();
                    return new Core.FensatixResponse(true, "Success");
                }

                await reader2.CloseAsync();

                command.CommandText = @"SELECT id, product_name, order_level, 
		        optimum_quantity, emergency_order_level, groupname, isinactive, created, 
		        userass, defaultmarkup, barcode FROM product";

                var reader = await command.ExecuteReaderAsync();
                var products = new List<Fensatix.Core.Product>();

                while (await reader.ReadAsync())
                {
                    // Values stored locally are read back with the same column names and the same
                    // defaults as the remote readers.
                    products.Add(new Core.Product(reader.GetString("product_name"),
                        reader.GetInt32("userass"), reader["groupname"] is DBNull ? null : reader.GetString("groupname"), 0)
                    {
                        OrderLevel = reader["order_level"] is DBNull ? 10 : reader.GetInt32("order_level"),
                        OptimumQuantity = reader["optimum_quantity"] is DBNull ? 20 : reader.GetInt32("optimum_quantity"),
                        EmergencyOrderLevel =
                        reader["emergency_order_level"] is DBNull ? 2 : reader.GetInt32("emergency_order_level"),
                        IsInactive = (reader["isinactive"] is not DBNull) && (reader.GetBoolean("isinactive") == true),
                        Created = reader.GetDateTime("created"),
                        DefaultMarkUpPercent = (reader["defaultmarkup"] is DBNull) ? 0 : reader.GetDecimal("defaultmarkup"),
                        Barcode = (reader["barcode"] is DBNull ? null : reader.GetString("barcode")),
                        ID = reader.GetInt32("id"),
                    });
                }

                // The caches are replaced from the local rows. The group list is not loaded on
                // this path.
                All.Clear();
                AllById.Clear();

                foreach (var item in products)
                {
                    All.Add(item);
                    AllById[item.ID] = item;
                }

                ProductCache.MarkDirty();
                // The remote refresh is started without awaiting it. The caller gets the locally
                // loaded caches at once, and when the remote load completes it replaces the caches
                // again and rewrites the local file.
                RefreshFromRemoteAsync();
                return new Core.FensatixResponse(true, "Success!");
            }
        }

        /// <summary>
        /// Filters the cached list, not the database, and returns an already-completed task.
        /// </summary>
        public static Task<IEnumerable<Core.Product>> SearchProductsAsync(string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                return Task.FromResult(Enumerable.Empty<Core.Product>());
            }

            IEnumerable<Core.Product> list = new Core.Product[] { };
            // The split is on single spaces. "red  pen" yields "red", "" and "pen", and the empty
            // word is skipped below.
            string[] words = searchTerm.Split(" ");

            if (words.Length == 1)
            {
                // Barcode matching is case-sensitive, while the name match below ignores case. For
                // example, "ab12" finds the name "AB12 cable" but not the barcode "XAB12".
                list = list.Union(all.Where(x => string.IsNullOrWhiteSpace(x.Barcode) == false && x.Barcode.Contains(searchTerm))).ToList();

                // Union drops a product already found by barcode, so each product appears once.
                list = list.Union(all.Where(x => x.Name.ToLower().Contains(searchTerm.ToLower()))).ToList();

                return Task.FromResult(list);
            }

            // With several words the result starts from the whole cache, and each non-blank word
            // narrows it.
            list = all.ToList();

            for (int i = 0; i < words.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(words[i]))
                {
                    var currentVar = words[i];
                    // The word is copied to a local so the lambda uses this word's value rather
                    // than the loop index.
                    var matches = (list.Where(y => (string.IsNullOrWhiteSpace(y.Barcode) == false && y.Barcode.Contains(currentVar))
                     || y.Name.ToLower().Contains(currentVar.ToLower()))).ToList();

                    // Keeping only products that also match this word makes the result an AND of
                    // the words. For example, "red pen" keeps a product only if its name or
                    // barcode contains "red" and its name or barcode also contains "pen".
                    list = list.Intersect(matches).ToList();
                }
            }

            return Task.FromResult(list);
        }
    }
}
