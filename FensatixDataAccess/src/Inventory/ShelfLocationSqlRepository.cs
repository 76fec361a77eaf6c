/*
 * Stores shelf rows in a SQL Server database and keeps a shared, bindable list of shelf names
 * taken from active stock. Each write method opens its own connection, starts a transaction on it,
 * binds parameters to one reusable command, and commits only when the affected-row count is what
 * it expects, otherwise rolling back. Deletion first counts stock filed under the shelf's name in
 * both inventory tables and refuses while any remains, then detaches child shelves before removing
 * the row. RefreshFromRemoteAsync refills the static All list in place, and GetInventoryOnShelf
 * filters the inventory repository's cached list instead of querying.
 */
using System.ComponentModel;
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace Fensatix.DataAccess.Inventory
{
    public class ShelfLocationSqlRepository : SqlRepository<ShelfLocation>
    {
        public override Task<ShelfLocation> RetrieveAsync(int id)
        {
            throw new NotImplementedException();
        }
        protected override Task<ShelfLocation> MapFromReader(SqlDataReader reader)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Static, so every instance and every caller shares this one list; BindingList raises
        /// change events that bound controls observe.
        /// </summary>
        private static readonly BindingList<string> all = [];

        public static BindingList<string> All => all;

        public override async Task<FensatixResponse> DeleteAsync(int id)
        {
            // Only 0 is rejected before connecting; any other id that matches no shelf reaches the
            // delete and affects no rows.
            if (id == 0)
                throw new Exception("A valid ID is required!");

            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            await using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            // The transaction must be attached to the command, because SqlClient refuses to run a
            // command on a connection that has a pending local transaction the command does not
            // carry.
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            // This one parameter serves all four statements below, since only CommandText changes
            // between them.
            command.Parameters.AddWithValue("@par1", id);
            // Stock is filed under its shelf's name. count(*) comes back boxed as an int, so the
            // cast succeeds; GetValueOrDefault turns anything else into 0.
            command.CommandText = @"select count(*) from activeinventory 
                where shelfname = (select shelfname from shelf where id = @par1)";
            int activeInventory = (await command.ExecuteScalarAsync() as int?).GetValueOrDefault();
            command.CommandText = @"select count(*) from inactiveinventory 
                where shelfname = (select shelfname from shelf where id = @par1)";
            int inactiveInventory = (await command.ExecuteScalarAsync() as int?).GetValueOrDefault();

            // Both counts must be zero; for example, 0 active and 2 inactive rows sum to 2, which
            // skips to the refusal before anything has been written.
            if (activeInventory + inactiveInventory == 0)
            {
                // Child shelves become top-level first so the delete leaves no rows pointing at a
                // missing parent; this runs inside the transaction and is undone if the delete
                // rolls back.
                command.CommandText = "Update shelf set parentid = null where parentid = @par1";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "delete from shelf where id = @par1";
                // Any count other than 1, including 0 when no shelf has this id, rolls back both
                // statements, restoring the children's parent links.
                if (await command.ExecuteNonQueryAsync() == 1)
                {
                    await transaction.CommitAsync();
                    return new FensatixResponse(true, "Success");
                }
                await transaction.RollbackAsync();
                return new FensatixResponse(false, "Failure; Attempted to Delete More Than 1 Item");
            }

            return new FensatixResponse(false, "Failure; Remove Inventory from Shelf First");
        }

        public override async Task<FensatixResponse> SaveAsync(ShelfLocation shelf)
        {
            // Null or empty names throw; a name of only spaces passes.
            if (String.IsNullOrEmpty(shelf.Name))
                throw new Exception("A Valid Name is Required");

            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            await using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@par1", shelf.Name);
            // A missing parent is stored as a NULL parentid, otherwise the parent's ID.
            command.Parameters.AddWithValue("@par2", shelf.ParentShelf == null ? DBNull.Value : shelf.ParentShelf.ID);
            command.Parameters.AddWithValue("@par3", shelf.IsInactive);
            command.Parameters.AddWithValue("@par9", shelf.AssociatedUser);

            //insert
            command.CommandText =
                @"insert into shelf (shelfname, parentid, is_inactive, userass) output inserted.id, inserted.created values 
                                        (@par1, @par2, @par3, @par9)";
            // The OUTPUT clause returns the new identity and created value, which are written back
            // onto the passed object so the caller holds the database-generated values.
            await using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                shelf.ID = reader.GetInt32(0);
                shelf.Created = reader.GetDateTime(1);
            }
            // Closed explicitly before the commit instead of waiting for the using disposal at
            // method exit.
            await reader.CloseAsync();
            await transaction.CommitAsync();
            return new FensatixResponse(true, "Success");
        }

        public override async Task<FensatixResponse> UpdateAsync(ShelfLocation shelf)
        {
            // An ID of 0 is rejected before connecting.
            if (shelf.ID == 0)
                throw new Exception("A Valid ID is Required");

            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            await using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@par1", shelf.Name);
            command.Parameters.AddWithValue("@par2", shelf.ParentShelf == null ? DBNull.Value : shelf.ParentShelf.ID);
            command.Parameters.AddWithValue("@par3", shelf.IsInactive);
            command.Parameters.AddWithValue("@id", shelf.ID);
            // Only name, parent and the inactive flag change; userass and created are left as
            // stored.
            command.CommandText = "update shelf set shelfname = @par1, parentid = @par2, is_inactive = @par3 where id = @id";

            // Exactly one row must change; 0 results when no shelf has this id.
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                await transaction.CommitAsync(); return new FensatixResponse(true, "Success");
            }
            await transaction.RollbackAsync();
            return new FensatixResponse(false, "Failure; Attempted to Update More Than 1 Item");
        }

        /// <summary>
        /// The in-memory flag changes only after a successful commit, so on rollback the object
        /// still matches the row; callers learn the outcome by reading shelf.IsInactive.
        /// </summary>
        public async Task ActivateAsync(ShelfLocation shelf)
        {
            await using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            await using var command = connection.CreateCommand();
            await connection.OpenAsync();
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = "update shelf set is_inactive = 0 where id = @id";
            command.Parameters.AddWithValue("@id", shelf.ID);

            if (await command.ExecuteNonQueryAsync() == 1)
            {
                await transaction.CommitAsync();
                shelf.IsInactive = false;
            }
            else
                await transaction.RollbackAsync();
        }

        /// <summary>
        /// Mirrors ActivateAsync with the flag set to 1; the object is updated only after commit.
        /// </summary>
        public async Task InActivateAsync(ShelfLocation shelf)
        {
            await using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            await using var command = connection.CreateCommand();
            await connection.OpenAsync();
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            command.CommandText = "update shelf set is_inactive = 1 where id = @id";
            command.Parameters.AddWithValue("@id", shelf.ID);

            if (await command.ExecuteNonQueryAsync() == 1)
            {
                await transaction.CommitAsync();
                shelf.IsInactive = true;
            }
            else
                await transaction.RollbackAsync();
        }

        public static async Task RefreshFromRemoteAsync()
        {
            await using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            await using var command = connection.CreateCommand();
            await connection.OpenAsync();
            command.CommandText = "select distinct shelfname from activeinventory;";
            await using var reader = await command.ExecuteReaderAsync();
            List<string> list = [];
            while (await reader.ReadAsync())
                list.Add(reader["shelfname"] is DBNull ? "" : reader.GetString("shelfname"));
            await reader.CloseAsync();
            // An empty result leaves the existing list untouched, so a database with no active
            // stock keeps the previous names.
            if (list.Count <= 0)
                return;

            // Cleared and refilled on the same instance, since All has no setter and bindings hold
            // this reference.
            All.Clear();
            foreach (string item in list)
                All.Add(item);
        }

        public IEnumerable<Core.Inventory> GetInventoryOnShelf(string shelf, int locationId)
        {
            List<Core.Inventory> items = [];
            // Filters in memory with ordinal, case-sensitive Equals; for shelf "A1" and locationId
            // 3, only items at location 3 whose Shelf is exactly "A1" are kept, and "a1" is
            // excluded.
            items.AddRange(InventorySqlRepository.All.Where(x => x.Location.ID == locationId && x.Shelf.Equals(shelf)));
            // Returns a new array, so callers cannot change the list built here.
            return [.. items];
        }

        public void SetParentShelf(ShelfLocation shelf)
        {
        }
    }
}
