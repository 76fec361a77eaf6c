/*
 * Keeps a process-wide in-memory cache of inventory entries, along with unit-of-sale and shelf
 * name lists, and loads it either from SQL Server or from a SQLite copy under the user's
 * application-data folder. Each cached entry is one item at one location, because every load joins
 * items to their per-location balance rows. Save, update, delete and (in)activate calls change SQL
 * Server inside a transaction and then patch the cache by hand. The cache is only refreshed in
 * full by RefreshRemoteAsync or RefreshAsync. Product and business-location caches must already be
 * filled before a refresh, because every row is resolved through them. Reporting queries for
 * consumption and item history go straight to SQL Server and return DataTables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
namespace Fensatix.DataAccess.Inventory
{
    /// <summary>
    /// Repository whose instance methods write single items to SQL Server; its static members own
    /// the shared cache and the local SQLite copy.
    /// </summary>
    public class InventorySqlRepository : SqlRepository<Core.Inventory>
    {
        /// <summary>
        /// Every cached entry, one per item and location balance row; a BindingList so controls
        /// bound to it are notified of Add, Remove and Clear.
        /// </summary>
        private static readonly BindingList<Core.Inventory> all = new BindingList<Core.Inventory>();
        /// <summary>
        /// Lookup by item id over the same objects as all. If an item has balance rows at two
        /// locations, only the entry read last is kept here, while all holds both.
        /// </summary>
        private static readonly Dictionary<int, Core.Inventory> allById = new Dictionary<int, Core.Inventory>();
        /// <summary>
        /// Distinct non-null unit-of-sale names, rebuilt on each refresh.
        /// </summary>
        private static readonly List<string> units = new List<string>();
        /// <summary>
        /// Shelf names from items and the shelf table, without blank names; only RefreshRemoteAsync
        /// rebuilds it.
        /// </summary>
        private static readonly List<string> shelves = new List<string>();
        public static BindingList<Core.Inventory> All => all;
        // Not thread safe
        public static Dictionary<int, Core.Inventory> AllById => allById;
        public static List<string> Units => units;
        public static List<string> Shelves => shelves;
        /// <summary>
        /// Deletes the item's balance rows and then its item row in one transaction, and drops it
        /// from the cache only after commit. An id of 0 throws before any connection is opened.
        /// </summary>
        public override async Task<FensatixResponse> DeleteAsync(int id)
        {
            if (id == 0)
            {
                throw new Exception("A valid ID is required!");
            }
            using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            // Both deletes share this transaction, so a failed check leaves the balance rows in
            // place.
            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@id", id);
            command.CommandText = "delete from inventory_balance_by_location where inventoryid = @id";
            var num = await command.ExecuteNonQueryAsync();
            // An item with no balance rows gives 0 here and the whole delete is rolled back, even
            // if its item row exists.
            if (num > 0)
            {
                command.CommandText = "delete from activeinventory where id = @id";
                // Exactly one item row must go; any other count falls through to the rollback
                // below.
                if (await command.ExecuteNonQueryAsync() == 1)
                {
                    transaction.Commit();
                    // The entry is looked up through allById, so the id must be in the cache at
                    // this point.
                    all.Remove(allById[id]);
                    allById.Remove(id);
                    return new FensatixResponse(true, "Success");
                }
            }
            // Reached when no balance row was removed or the item delete did not hit exactly one
            // row.
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; Attempted to Delete More Than 1 Item");
        }
        public override Task<Core.Inventory> RetrieveAsync(int id)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Inserts the item row, reads back its new id and created time, then inserts its first
        /// balance row at the item's location, all in one transaction; on success it adds the item
        /// to the cache and rewrites the local copy.
        /// </summary>
        public override async Task<FensatixResponse> SaveAsync(Core.Inventory inventory)
        {
            using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@prod", inventory.Product.ID);
            command.Parameters.AddWithValue("@exp_date", inventory.ExpiryDate);
            command.Parameters.AddWithValue("@biz_location", inventory.Location.ID);
            command.Parameters.AddWithValue("@batch", inventory.BatchNo ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@mfg_date", inventory.ManufacturingDate);
            command.Parameters.AddWithValue("@unit_cst", inventory.UnitCost);
            command.Parameters.AddWithValue("@mkup", inventory.MarkUp);
            command.Parameters.AddWithValue("@unit_prc", inventory.UnitPrice);
            command.Parameters.AddWithValue("@whole_prc", inventory.WholesalePrice);
            command.Parameters.AddWithValue("@unit_sale", inventory.UnitOfSale);
            command.Parameters.AddWithValue("@userass", inventory.AssociatedUser);
            command.Parameters.AddWithValue("@qty_on_hand", inventory.QuantityOnHand);
            command.Parameters.AddWithValue("@is_inctv", inventory.IsInactive);
            command.Parameters.AddWithValue("@shelf_loc", inventory.Shelf);
            // openingbalance is always written as 0 here. The OUTPUT clause returns the generated
            // id and created timestamp in the same round trip.
            command.CommandText = @"insert into ActiveInventory (product, batch_no, manufacturingDate, exp_date, 
            unit_cost, markup, unit_price, wholesale_price, quantity_on_hand, openingbalance, unitOfSale, shelfname, 
            business_location, userass, isinactive) output inserted.id, inserted.created values (@prod, @batch, @mfg_date, 
            @exp_date, @unit_cst, @mkup, @unit_prc, @whole_prc, @qty_on_hand, 0, @unit_sale, @shelf_loc, 
            @biz_location, @userass, @is_inctv)";
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // The database values are copied onto the caller's object, which is the same
                    // object later added to the cache.
                    inventory.ID = reader.GetInt32(0);
                    inventory.Created = reader.GetDateTime(1);
                }
                // The reader must be closed before the same command and connection run the next
                // statement.
                await reader.CloseAsync();
                // @id can only be added now that the insert has produced it. @qty_on_hand and
                // @biz_location are reused, so QuantityOnHand 12 at location 3 gives a balance row
                // (new id, 12, 3).
                command.Parameters.AddWithValue("@id", inventory.ID);
                command.CommandText = "insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values (@id, @qty_on_hand, @biz_location)";
                var num = await command.ExecuteNonQueryAsync();
                // Anything but one inserted balance row undoes the item insert as well, and the
                // cache is left untouched.
                if (num != 1)
                {
                    await transaction.RollbackAsync();
                    return new FensatixResponse(false, "Failed to save balance info!");
                }
                await transaction.CommitAsync();
                // all and allById are updated only after commit, so a rolled-back save never
                // reaches the cache.
                all.Add(inventory);
                allById[inventory.ID] = inventory;
                // The screens reload from the local copy, so it takes the new item at once.
                await SaveAllLocalAsync(all);
                return new FensatixResponse(true, "Success");
            }
        }
        /// <summary>
        /// Same two inserts and cache update as SaveAsync, but it returns the saved object (or null
        /// on failure) and does not rewrite the local SQLite copy.
        /// </summary>
        public async Task<Core.Inventory> SaveAndReturnAsync(Core.Inventory inventory)
        {
            using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@prod", inventory.Product.ID);
            command.Parameters.AddWithValue("@exp_date", inventory.ExpiryDate);
            command.Parameters.AddWithValue("@biz_location", inventory.Location.ID);
            command.Parameters.AddWithValue("@batch", inventory.BatchNo ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@mfg_date", inventory.ManufacturingDate);
            command.Parameters.AddWithValue("@unit_cst", inventory.UnitCost);
            command.Parameters.AddWithValue("@mkup", inventory.MarkUp);
            command.Parameters.AddWithValue("@unit_prc", inventory.UnitPrice);
            command.Parameters.AddWithValue("@whole_prc", inventory.WholesalePrice);
            command.Parameters.AddWithValue("@unit_sale", inventory.UnitOfSale);
            command.Parameters.AddWithValue("@userass", inventory.AssociatedUser);
            command.Parameters.AddWithValue("@qty_on_hand", inventory.QuantityOnHand);
            command.Parameters.AddWithValue("@is_inctv", inventory.IsInactive);
            command.Parameters.AddWithValue("@shelf_loc", inventory.Shelf);
            command.CommandText = @"insert into ActiveInventory (product, batch_no, manufacturingDate, exp_date, 
            unit_cost, markup, unit_price, wholesale_price, quantity_on_hand, openingbalance, unitOfSale, shelfname, 
            business_location, userass, isinactive) output inserted.id, inserted.created values (@prod, @batch, @mfg_date, 
            @exp_date, @unit_cst, @mkup, @unit_prc, @whole_prc, @qty_on_hand, 0, @unit_sale, @shelf_loc, 
            @biz_location, @userass, @is_inctv)";
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    inventory.ID = reader.GetInt32(0);
                    inventory.Created = reader.GetDateTime(1);
                }
                await reader.CloseAsync();
                command.Parameters.AddWithValue("@id", inventory.ID);
                command.CommandText = "insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values (@id, @qty_on_hand, @biz_location)";
                var num = await command.ExecuteNonQueryAsync();
                if (num != 1)
                {
                    await transaction.RollbackAsync();
                    // null tells the caller the balance row failed and nothing was committed.
                    return null;
                }                
                await transaction.CommitAsync();
                all.Add(inventory);
                allById[inventory.ID] = inventory;
                return inventory;
            }
        }

        /// <summary>
        /// Rewrites the item's descriptive and pricing columns by id; an id of 0 throws before
        /// connecting.
        /// </summary>
        public override async Task<FensatixResponse> UpdateAsync(Core.Inventory inventory)
        {
            if (inventory.ID == 0)
            {
                throw new Exception("A Valid ID is Required");
            }
            using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@product", inventory.Product.ID);
            command.Parameters.AddWithValue("@batchno", inventory.BatchNo ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@mfg", inventory.ManufacturingDate);
            command.Parameters.AddWithValue("@exp", inventory.ExpiryDate);
            command.Parameters.AddWithValue("@unitcost", inventory.UnitCost);
            command.Parameters.AddWithValue("@markup", inventory.MarkUp);
            command.Parameters.AddWithValue("@unitprice", inventory.UnitPrice);
            command.Parameters.AddWithValue("@wholesaleprice", inventory.WholesalePrice);
            command.Parameters.AddWithValue("@unitofsale", inventory.UnitOfSale);
            command.Parameters.AddWithValue("@shelf", inventory.Shelf);
            command.Parameters.AddWithValue("@location", inventory.Location.ID);
            command.Parameters.AddWithValue("@is_inctv", inventory.IsInactive);
            command.Parameters.AddWithValue("@id", inventory.ID);
            // quantity_on_hand, openingbalance and userass are not set, and the balance table is
            // not touched, so stock levels cannot change through this update.
            command.CommandText = @"update activeinventory set product = @product, batch_no = @batchno, 
            manufacturingDate = @mfg, exp_date = @exp, unit_cost = @unitcost, markup = @markup, 
            unit_price = @unitprice, unitOfSale = @unitofsale, 
            shelfname = @shelf, business_location = @location, isinactive = @is_inctv, wholesale_price = @wholesaleprice where id = @id";
            var num = await command.ExecuteNonQueryAsync();
            // Commit only when exactly one row matched the id; otherwise roll back and report
            // failure.
            if (num == 1)
            {
                transaction.Commit();
                all.ResetItem(inventory);
                return new FensatixResponse(true, "Success");
            }
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; Attempted to Update More Than 1 Item");
        }
        protected override Task<Core.Inventory> MapFromReader(SqlDataReader reader)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Sets isinactive to 0 for the item's id and mirrors that on the object only when exactly
        /// one row changed; otherwise it rolls back and the caller is not told.
        /// </summary>
        public async Task ActivateAsync(Core.Inventory inventory)
        {
            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();
            var transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = "update activeinventory set isinactive = 0 where id = @id";
            command.Parameters.AddWithValue("@id", inventory.ID);
            var result = await command.ExecuteNonQueryAsync();
            if (result == 1)
            {
                transaction.Commit();
                inventory.IsInactive = false;
            }
            else
            {
                transaction.Rollback();
            }
        }
        /// <summary>
        /// Counterpart of ActivateAsync that sets isinactive to 1, with the same one-row check and
        /// silent rollback.
        /// </summary>
        public async Task InActivateAsync(Core.Inventory inventory)
        {
            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();
            var transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = "update activeinventory set isinactive = 1 where id = @id";
            command.Parameters.AddWithValue("@id", inventory.ID);
            var result = await command.ExecuteNonQueryAsync();
            if (result == 1)
            {
                transaction.Commit();
                inventory.IsInactive = true;
            }
            else
            {
                transaction.Rollback();
            }
        }
        /// <summary>
        /// Reloads the whole cache from SQL Server, then rebuilds Units and Shelves and rewrites
        /// the local SQLite copy from the rows it read.
        /// </summary>
        public static async Task<FensatixResponse> RefreshRemoteAsync()
        {
            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();
            // Three result sets. The first holds items joined to their balance rows: an item with
            // no balance row is left out, and one with balances at two locations appears twice.
            // The second holds the distinct non-null unit names. The third holds shelf names from
            // items and the shelf table, with UNION removing duplicates.
            command.CommandText = @"SELECT batch_no, manufacturingDate, exp_date, 
            unit_cost, markup, unit_price, b.currentbalance, unitOfSale, shelfname, 
            b.locationid, created, userass, id, product, usagecount, lastused, wholesale_price, isinactive FROM activeinventory a
            inner join inventory_balance_by_location b on a.id = b.inventoryid;select distinct unitofsale from activeinventory where unitofsale is not null;select distinct shelfname from activeinventory where shelfname is not null 
        UNION
        select shelfname from shelf;";
            using var reader = await command.ExecuteReaderAsync();
            var list = new List<Core.Inventory>();
            while (await reader.ReadAsync())
            {
                // Product and location objects come from the other repositories' id caches, so
                // those must hold every referenced id before this runs. Location comes from the
                // balance row, not the item's business_location column.
                list.Add(new Core.Inventory(ProductSqlRepository.AllById[reader.GetInt32("product")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")], reader.GetString("shelfname"))
                {
                    BatchNo = reader["batch_no"] is DBNull ? null : reader.GetString("batch_no"),
                    ManufacturingDate = reader["manufacturingDate"] is DBNull ? DateTime.MinValue : reader.GetDateTime("manufacturingDate"),
                    ExpiryDate = reader["exp_date"] is DBNull ? DateTime.MinValue : reader.GetDateTime("exp_date"),
                    UnitCost = reader.GetDecimal("unit_cost"),
                    MarkUp = reader.GetDecimal("markup"),
                    UnitPrice = reader.GetDecimal("unit_price"),
                    QuantityOnHand = reader.GetDecimal("currentbalance"),
                    UnitOfSale = reader.GetString("unitOfSale"),
                    Created = reader.GetDateTime("created"),
                    LastUsed = reader.GetDateTime("lastused"),
                    WholesalePrice = reader.GetDecimal("wholesale_price"),
                    IsInactive = reader.GetBoolean("isinactive"),
                    ID = reader.GetInt32("id"),
                    UsageIndex = reader.GetInt32("usagecount")
                });
            }
            // Moves on to the distinct unit names.
            await reader.NextResultAsync();
            Units.Clear();
            while (await reader.ReadAsync())
            {
                Units.Add(reader.GetString(0));
            }
            // Moves on to the merged shelf names.
            await reader.NextResultAsync();
            shelves.Clear();
            while (await reader.ReadAsync())
            {
                string item = reader.GetString(0);
                // Blank or whitespace-only shelf names are dropped here, whereas units are kept as
                // read.
                if (!string.IsNullOrWhiteSpace(item))
                {
                    shelves.Add(item);
                }
            }
            // The cache is cleared and refilled only after all rows have been read, so a failure
            // while reading leaves the old cache as it was.
            All.Clear();
            AllById.Clear();
            foreach (var item in list)
            {
                All.Add(item);
                // With duplicate ids from several locations, the later row overwrites the earlier
                // one in AllById.
                AllById[item.ID] = item;
            }
            InventoryCache.MarkDirty();
            // The local copy is rebuilt from the same list that just filled the cache.
            SaveAllLocalAsync(list);
            return new FensatixResponse(true, "Data Successfully refreshed!");
        }
        /// <summary>
        /// Replaces the SQLite copy's inventory and balance tables with the given entries, creating
        /// the tables if needed, inside one transaction that commits at the end.
        /// </summary>
        public static async Task SaveAllLocalAsync(IEnumerable<Core.Inventory> items)
        {
            // The database file sits in the roaming application-data folder; RefreshAsync checks
            // the same path.
            string datasource = $"Data Source={System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")}";
            using var newcon = new SqliteConnection(datasource);
            using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            // Every create, delete and insert below shares this transaction, so readers see either
            // the old copy or the full new one.
            var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = @"CREATE TABLE IF NOT EXISTS activeInventory (
                            id                INTEGER PRIMARY KEY,
                            product                   NOT NULL,
                            batch_no,
                            manufacturingDate,
                            exp_date,
                            unit_cost,
                            markup,
                            unit_price,
                            wholesale_price,
                            quantity_on_hand,
                            unitOfSale                DEFAULT 'Pieces',
                            shelfname,
                            business_location,
                            openingbalance,
                            isinactive                DEFAULT 0,
                            created                   NOT NULL,
                            userass,
                            usagecount                DEFAULT 0,
                            lastused
                        );";
            await command.ExecuteNonQueryAsync();
            // Existing rows are wiped so the local table holds exactly the given entries.
            command.CommandText = "delete from activeInventory";
            await command.ExecuteNonQueryAsync();
            // As on the server, the local copy holds one balance row per item and location.
            command.CommandText = @"CREATE TABLE IF NOT EXISTS inventory_balance_by_location (
                            inventoryid               INTEGER,
                            currentbalance            REAL,
                            locationid                INTEGER,
                            PRIMARY KEY (inventoryid, locationid)
                        );";
            await command.ExecuteNonQueryAsync();
            // Balance rows are wiped too, so they cannot outlive the items rebuilt below.
            command.CommandText = "delete from inventory_balance_by_location";
            await command.ExecuteNonQueryAsync();
            // Parameters are created once and only their values change per row; both insert
            // statements below use this single collection.
            var idParameter = command.Parameters.Add("@id", SqliteType.Integer);
            var createdParameter = command.Parameters.Add("@created", SqliteType.Text);
            var productParameter = command.Parameters.Add("@prod", SqliteType.Integer);
            var expiryDateParameter = command.Parameters.Add("@exp_date", SqliteType.Text);
            var locationParameter = command.Parameters.Add("@biz_location", SqliteType.Integer);
            var batchNoParameter = command.Parameters.Add("@batch", SqliteType.Text);
            var manufacturingDateParameter = command.Parameters.Add("@mfg_date", SqliteType.Text);
            var unitCostParameter = command.Parameters.Add("@unit_cst", SqliteType.Real);
            var markupParameter = command.Parameters.Add("@mkup", SqliteType.Real);
            var unitPriceParameter = command.Parameters.Add("@unit_prc", SqliteType.Real);
            var wholeSalePriceParameter = command.Parameters.Add("@whole_prc", SqliteType.Real);
            var unitOfSaleParameter = command.Parameters.Add("@unit_sale", SqliteType.Real);
            var userassParameter = command.Parameters.Add("@userass", SqliteType.Integer);
            var quantityOnHandParameter = command.Parameters.Add("@qty_on_hand", SqliteType.Real);
            var inactiveParameter = command.Parameters.Add("@is_inctv", SqliteType.Integer);
            var shelfParameter = command.Parameters.Add("@shelf_loc", SqliteType.Text);
            // items holds an item once for each location with a balance, so only its first entry
            // makes the item row.
            command.CommandText = @"insert into ActiveInventory (id, product, batch_no, manufacturingDate, exp_date, 
            unit_cost, markup, unit_price, wholesale_price, quantity_on_hand, unitOfSale, shelfname, 
            business_location, userass, isinactive, created) values (@id, @prod, @batch, @mfg_date, 
            @exp_date, @unit_cst, @mkup, @unit_prc, @whole_prc, @qty_on_hand, @unit_sale, @shelf_loc, 
            @biz_location, @userass, @is_inctv, @created) on conflict (id) do nothing";
            // Entries are written in the given order. With on conflict do nothing, an item at two
            // locations keeps the fields of its first entry.
            foreach (var item in items)
            {
                idParameter.Value = item.ID;
                // created is NOT NULL in this table, so every entry needs a Created value.
                createdParameter.Value = item.Created;
                productParameter.Value = item.Product.ID;
                expiryDateParameter.Value = item.ExpiryDate;
                locationParameter.Value = item.Location.ID;
                batchNoParameter.Value = item.BatchNo ?? (object)DBNull.Value;
                manufacturingDateParameter.Value = item.ManufacturingDate;
                unitCostParameter.Value = item.UnitCost;
                markupParameter.Value = item.MarkUp;
                unitPriceParameter.Value = item.UnitPrice;
                wholeSalePriceParameter.Value = item.WholesalePrice;
                unitOfSaleParameter.Value = item.UnitOfSale;
                userassParameter.Value = item.AssociatedUser;
                quantityOnHandParameter.Value = item.QuantityOnHand;
                inactiveParameter.Value = item.IsInactive;
                shelfParameter.Value = item.Shelf;
                await command.ExecuteNonQueryAsync();
            }
            // Second pass that writes one balance row per entry, so each location of an item keeps
            // its own quantity.
            command.CommandText = "insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values (@id, @qty_on_hand, @biz_location)";
            foreach (var item in items)
            {
                idParameter.Value = item.ID;
                locationParameter.Value = item.Location.ID;
                quantityOnHandParameter.Value = item.QuantityOnHand;
                await command.ExecuteNonQueryAsync();
            }
            // Nothing becomes visible in the local file until this commit.
            await transaction.CommitAsync();
        }
        /// <summary>
        /// Loads the cache from the local SQLite copy when one exists and has items, then starts a
        /// refresh of that copy from SQL Server; otherwise it does a full RefreshRemoteAsync.
        /// </summary>
        public static async Task<FensatixResponse> RefreshAsync()
        {
            // First fallback: no local file at the shared application-data path.
            if (!System.IO.File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")))
            {
                return await RefreshRemoteAsync();
            }
            string datasource = $"Data Source={System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")}";
            using var connection = new SqliteConnection(datasource);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();
            command.CommandText = "select * from sqlite_master where type = 'table' and name = 'activeInventory'";
            // Second fallback: the file exists but has no activeInventory table.
            var hastables = await command.ExecuteReaderAsync();
            if (!hastables.HasRows)
            {
                await hastables.CloseAsync();
                return await RefreshRemoteAsync();
            }
            await hastables.CloseAsync();
            command.CommandText = "select id from activeinventory";
            var hasrows = await command.ExecuteReaderAsync();
            // Third fallback: the table exists but holds no rows.
            if (!hasrows.HasRows)
            {
                await hasrows.CloseAsync();
                return await RefreshRemoteAsync();
            }
            await hasrows.CloseAsync();
            command.Parameters.AddWithValue("@locationid", ActivitySession.CurrentSession.Location.ID);
            // Location is taken from the balance table, as in RefreshRemoteAsync. Shelves are not
            // reloaded on this path.
            command.CommandText = @"SELECT batch_no, manufacturingDate, exp_date, 
            unit_cost, markup, unit_price, b.currentbalance, unitOfSale, shelfname, 
            b.locationid business_location, created, userass, id, product, usagecount, lastused, wholesale_price, isinactive FROM activeinventory a
            inner join inventory_balance_by_location b on a.id = b.inventoryid;select distinct unitofsale from activeinventory where unitofsale is not null";
            var reader = await command.ExecuteReaderAsync();
            var list = new List<Core.Inventory>();
            while (await reader.ReadAsync())
            {
                // The aliased business_location column is the balance row's locationid, and the
                // product and location caches must already hold every id used here.
                list.Add(new Core.Inventory(ProductSqlRepository.AllById[reader.GetInt32("product")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("business_location")], reader.GetString("shelfname"))
                {
                    BatchNo = reader["batch_no"] is DBNull ? null : reader.GetString("batch_no"),
                    ManufacturingDate = reader["manufacturingDate"] is DBNull ? DateTime.MinValue : reader.GetDateTime("manufacturingDate"),
                    ExpiryDate = reader["exp_date"] is DBNull ? DateTime.MinValue : reader.GetDateTime("exp_date"),
                    UnitCost = reader.GetDecimal("unit_cost"),
                    MarkUp = reader.GetDecimal("markup"),
                    UnitPrice = reader.GetDecimal("unit_price"),
                    WholesalePrice = reader.GetDecimal("wholesale_price"),
                    IsInactive = reader.GetBoolean("isinactive"),
                    QuantityOnHand = reader.GetDecimal("currentbalance"),
                    UnitOfSale = reader.GetString("unitOfSale"),
                    Created = reader.GetDateTime("created"),
                    LastUsed = reader["lastused"] is DBNull ? DateTime.MinValue : reader.GetDateTime("lastused"),
                    ID = reader.GetInt32("id"),
                    UsageIndex = reader.GetInt32("usagecount")
                });
            }
            // Unlike RefreshRemoteAsync, the cache is replaced before the unit list has been read.
            All.Clear();
            AllById.Clear();
            foreach (var item in list)
            {
                All.Add(item);
                AllById[item.ID] = item;
            }
            await reader.NextResultAsync();
            Units.Clear();
            while (await reader.ReadAsync())
            {
                Units.Add(reader.GetString(0));
            }
            // Shelves is left as it was, since the local query has no shelf result set.
            InventoryCache.MarkDirty();
            // The SQL Server read and local rewrite are started after the cache has been filled
            // from the local copy.
            UpdateLocalFromRemoteAsync(FensatixSettings.ConnectionString);
            return new FensatixResponse(true, "Success");
        }
        /// <summary>
        /// This reads each item's balance at its location, as RefreshRemoteAsync does, and writes
        /// the rows straight to the local copy.
        /// </summary>
        public static async Task UpdateLocalFromRemoteAsync(string connectionString)
        {
            using var connection = new SqlConnection(connectionString);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();
            // The aliases make the columns match the local table's names: currentbalance as
            // quantity_on_hand and locationid as business_location.
            command.CommandText = @"SELECT batch_no, manufacturingDate, exp_date, 
            unit_cost, markup, unit_price, b.currentbalance quantity_on_hand, unitOfSale, shelfname, 
            b.locationid business_location, created, userass, id, product, usagecount, lastused, wholesale_price, isinactive FROM activeinventory a
            inner join inventory_balance_by_location b on a.id = b.inventoryid;";
            using var reader = await command.ExecuteReaderAsync();
            var items = new List<Core.Inventory>();
            while (await reader.ReadAsync())
            {
                items.Add(new Core.Inventory(ProductSqlRepository.AllById[reader.GetInt32("product")], reader.GetInt32("userass"), BusinessLocationSqlRepository.AllById[reader.GetInt32("business_location")], reader.GetString("shelfname"))
                {
                    BatchNo = reader["batch_no"] is DBNull ? null : reader.GetString("batch_no"),
                    ManufacturingDate = reader["manufacturingDate"] is DBNull ? DateTime.MinValue : reader.GetDateTime("manufacturingDate"),
                    ExpiryDate = reader["exp_date"] is DBNull ? DateTime.MinValue : reader.GetDateTime("exp_date"),
                    UnitCost = reader.GetDecimal("unit_cost"),
                    MarkUp = reader.GetDecimal("markup"),
                    UnitPrice = reader.GetDecimal("unit_price"),
                    QuantityOnHand = reader.GetDecimal("quantity_on_hand"),
                    WholesalePrice = reader.GetDecimal("wholesale_price"),
                    IsInactive = reader.GetBoolean("isinactive"),
                    UnitOfSale = reader.GetString("unitOfSale"),
                    Created = reader.GetDateTime("created"),
                    LastUsed = reader.GetDateTime("lastused"),
                    ID = reader.GetInt32("id"),
                    UsageIndex = reader.GetInt32("usagecount"),
                });
            }
            // Hands every joined row to SaveAllLocalAsync, which wipes and rewrites both local
            // tables; the in-memory cache is not changed here.
            SaveAllLocalAsync(items);
        }
        /// <summary>
        /// Totals sales lines per product name and unit of sale for sales created between the two
        /// dates, with both ends included by BETWEEN.
        /// </summary>
        public static async Task<DataTable> GetPeriodicConsumptionData(DateTime fromDate, DateTime toDate)
        {
            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();
            command.Parameters.AddWithValue("@fromDate", fromDate);
            command.Parameters.AddWithValue("@toDate", toDate);
            // Avg Price is the plain average of line prices, not weighted by quantity. Lines of 2
            // at 10 and 1 at 40 give Quantity 3, Avg Price 25 and Total 60.
            command.CommandText = @"select a.product_name Name, b.unitofsale [Unit of Sale], sum(c.qty) Quantity, avg(c.unitprice) [Avg Price], sum((c.unitprice*c.qty)) Total from ((product a inner join activeinventory b on a.id = b.product) 
                inner join salesline c on b.id = c.itmid) inner join sales d on c.txid = d.id 
                where d.created between @fromDate and @toDate group by a.product_name, b.unitOfSale";
            using var reader = await command.ExecuteReaderAsync();
            var dt = new DataTable();
            dt.Load(reader);
            return dt;
        }
        /// <summary>
        /// Builds the stock movement ledger for one item at the session's location, with a running
        /// balance, as one page of rows newest first, and reports progress in three steps.
        /// </summary>
        public static async Task<DataTable> GetHistory(int itemId, DateTime fromDate, DateTime toDate, int pageNumber, int pageSize, IProgress<int>? progress = null)
        {
            // Progress goes 25 after connecting, 75 after the query runs and 100 after the table
            // is loaded.
            int progressCount = 0;
            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = connection.CreateCommand();
            await connection.OpenAsync();
            progressCount += 25;
            progress?.Report(progressCount);
            command.Parameters.AddWithValue("@itmid", itemId);
            // Every branch of the query is limited to the current session's location.
            command.Parameters.AddWithValue("@locid", ActivitySession.CurrentSession.Location.ID);
            command.Parameters.AddWithValue("@fromdate", fromDate);
            command.Parameters.AddWithValue("@todate", toDate);
            // For pageNumber 2 and pageSize 50 the offset is 50, skipping the 50 newest rows.
            // pageNumber must be 1 or more, or the offset goes negative.
            command.Parameters.AddWithValue("@offset", (pageNumber - 1) * pageSize);
            command.Parameters.AddWithValue("@pagesize", pageSize);
            // Each branch makes one row per document line with a signed quantity: outgoing kinds
            // such as sale, issue, returns out and transfer are negated, and incoming kinds are
            // positive. Incoming transfers, read from siv by destinationid, appear as Store
            // Receipt.
            command.CommandText = @"with AllTransactions as (
                select 
                    a.created as [Date],
                    'Opening Balance' as [Transaction],
                    concat(b.firstname, ' ', b.othernames) as Staff,
                    'B/F' as [Issued to/Received From],
                    a.id as [ItemID],
                    isnull(openingbalance, 0) as Quantity
                from ActiveInventory a
                inner join person b on a.userass = b.id
                where a.id = @itmid and a.business_location = @locid

                union all  

                select a.created, 'Sale', concat(c.firstname, ' ', c.othernames), concat(d.firstname, ' ', d.othernames), itmid, -qty
                from sales a
                inner join salesline b on a.id = b.txid
                inner join person c on a.userass = c.id
                inner join person d on a.custid = d.id
                where itmid = @itmid and locationid = @locid

                union all  

                select a.created, 'Purchase', concat(c.firstname, ' ', c.othernames), concat(d.suppname, ' ', d.othernames), itmid, qty
                from purchase a
                inner join purchaseline b on a.id = b.txid
                inner join person c on a.userass = c.id
                inner join supplier d on a.suppid = d.id
                where itmid = @itmid and locationid = @locid

                union all

                select a.created, 'Store Issue', concat(c.firstname, ' ', c.othernames), d.loc_name, itmid, -qty
                from siv a
                inner join sivline b on a.id = b.txid
                inner join person c on a.userass = c.id
                inner join business_location d on a.destinationid = d.id
                where itmid = @itmid and locationid = @locid

                union all
                
                select a.created, 'Store Receipt', concat(c.firstname, ' ', c.othernames), a.sourceid, itmid, qty
                from srv a
                inner join srvline b on a.id = b.txid
                inner join person c on a.userass = c.id
                where itmid = @itmid and locationid = @locid

                union all

                select a.created, 'Store Receipt', concat(c.firstname, ' ', c.othernames), d.loc_name, itmid, qty
                from siv a
                inner join sivline b on a.id = b.txid
                inner join person c on a.userass = c.id
                inner join business_location d on a.destinationid = d.id
                where itmid = @itmid and destinationid = @locid

                union all

                select a.created, 'Returns In', concat(c.firstname, ' ', c.othernames), concat(d.firstname, ' ', d.othernames), itmid, qty
                from returnsin a
                inner join returnsinline b on a.id = b.txid
                inner join person c on a.userass = c.id
                inner join person d on a.custid = d.id
                where itmid = @itmid and locationid = @locid

                union all

                select a.created, 'Returns Out', concat(c.firstname, ' ', c.othernames), concat(d.suppname, ' ', d.othernames), itmid, -qty
                from returnsout a
                inner join returnsoutline b on a.id = b.txid
                inner join person c on a.userass = c.id
                inner join supplier d on a.suppid = d.id
                where itmid = @itmid and locationid = @locid

                union all

                select a.created, 'Transfer', concat(c.firstname, ' ', c.othernames), d.loc_name, itmid, -qty
                from inventorytransfer a
                inner join inventorytransferline b on a.id = b.txid
                inner join person c on a.userass = c.id
                inner join business_location d on a.tolocation = d.id
                where itmid = @itmid and fromlocation = @locid

                union all

                select a.created, 'Adjustment', concat(c.firstname, ' ', c.othernames), d.expname, itmid, qty
                from writeoff a
                inner join writeoffline b on a.id = b.txid
                inner join person c on a.userass = c.id
                inner join expenseitems d on a.expenseid = d.id
                where itmid = @itmid and locationid = @locid
            ),

            ordered_transactions as 
            (select 
                row_number() over(order by [Date]) as sno,
                *,
                sum(Quantity) over(order by [Date] rows between unbounded preceding and current row) as [Running Balance]
            from AllTransactions
            order by sno desc
            offset @offset rows fetch next @pagesize rows only)

                select 
                *
            from ordered_transactions where Date between @fromdate and @todate
            order by sno desc;";
            using var reader = await command.ExecuteReaderAsync();
            progressCount += 50;
            progress?.Report(progressCount);
            var dt = new DataTable();
            dt.Load(reader);
            progressCount += 25;
            progress?.Report(progressCount);
            return dt;
        }
        /// <summary>
        /// Searches the cached entries at the session's location and returns the result as an
        /// already completed task; a blank or whitespace-only term gives no results.
        /// </summary>
        public static Task<IEnumerable<Core.Inventory>> SearchInventoryAsync(string searchTerm)
        {
            // Restricts the search to the current location before any matching.
            List<Core.Inventory> locationItems = (from x in All
                 where x.Location.ID == ActivitySession.CurrentSession.Location.ID
                 select x).ToList();
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                return Task.FromResult(Enumerable.Empty<Core.Inventory>());
            }
            IEnumerable<Core.Inventory> inventory = Array.Empty<Core.Inventory>();
            var result = searchTerm.Split(" ");
            // A term with no spaces matches when it is found in the barcode, the batch number or
            // the name; Union merges the three matches without repeats.
            if (result.Length == 1)
            {
                // Barcode and batch number matches are case-sensitive in this single-word branch,
                // while the name match below ignores case.
                inventory = inventory.Union(from x in locationItems
                    where !string.IsNullOrWhiteSpace(x.Product.Barcode) && x.Product.Barcode.Contains(searchTerm)
                    select x).ToList();
                inventory = inventory.Union(from x in locationItems
                    where !string.IsNullOrWhiteSpace(x.BatchNo) && x.BatchNo.Contains(searchTerm)
                    select x).ToList();
                inventory = inventory.Union(from x in locationItems
                    where x.Name.ToLower().Contains(searchTerm.ToLower())
                    select x).ToList();
                return Task.FromResult(inventory);
            }
            // With several words, each word narrows the set, so "para 500" keeps only entries in
            // which both "para" and "500" appear in some field.
            inventory = locationItems.ToList();
            for (int index = 0; index < result.Length; index++)
            {
                // Doubled spaces yield empty words from Split, which are skipped instead of
                // matching everything.
                if (string.IsNullOrWhiteSpace(result[index]))
                {
                    continue;
                }
                var currentVar = result[index];
                // In this branch the name and batch number are compared ignoring case, and the
                // barcode is compared with case.
                var matches = inventory.Where((y) => (!string.IsNullOrWhiteSpace(y.Product.Barcode) && y.Product.Barcode.Contains(currentVar)) || y.Name.ToLower().Contains(currentVar.ToLower()) || (!string.IsNullOrWhiteSpace(y.BatchNo) && y.BatchNo.ToLower().Contains(currentVar.ToLower()))).ToList();
                // Intersecting with the matches keeps only entries that satisfied every earlier
                // word.
                inventory = inventory.Intersect(matches).ToList();
            }
            return Task.FromResult(inventory);
        }
        /// <summary>
        /// Filters the cache by product id and location id; it returns an empty list when nothing
        /// matches and does not query the database.
        /// </summary>
        public List<Core.Inventory> GetByProductAndLocation(int productId, int locationId)
        {
            return (from x in All
                where x.Product.ID == productId && x.Location.ID == locationId
                select x).ToList();
        }
    }
}
