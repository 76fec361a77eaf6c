/*
 * Keeps a process-wide cache of item groups in two static collections, a bindable list and an
 * id-keyed dictionary, and mirrors the groups between a SQL Server table and a local SQLite file.
 * Save, update and delete each run in a SQL Server transaction and change the cache only after the
 * commit succeeds. RefreshAsync loads from the local file when it has an invgroup table with rows,
 * and from the server otherwise. Both load paths rebuild the cache and then have SaveAllLocalAsync
 * rewrite the local table. The default group id is read from the isdefault flag on load and
 * written back as that flag on save, so both paths share it.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace Fensatix.DataAccess.Inventory;

/// <summary>
/// All cache state is static, so every instance of this repository reads and changes the same
/// collections.
/// </summary>
public class ItemGroupSqlRepository : SqlRepository<ItemGroup>
{
    public override Task<ItemGroup> RetrieveAsync(int id)
    {
        throw new NotImplementedException();
    }
    protected override Task<ItemGroup> MapFromReader(SqlDataReader reader)
    {
        throw new NotImplementedException();
    }
    /// <summary>
    /// Set only while reading the second result set of a load; when no row is flagged it keeps its
    /// previous value, which starts at 0.
    /// </summary>
    private static int defaultGroupID = 0;
    /// <summary>
    /// Holds the same ItemGroup objects as allById; the BindingList raises list-change
    /// notifications when groups are added or removed.
    /// </summary>
    private static readonly BindingList<ItemGroup> all = new BindingList<ItemGroup>();
    /// <summary>
    /// Kept in step with all by every cache change in this class and keyed by each group's ID, so a
    /// duplicate ID overwrites the earlier entry.
    /// </summary>
    private static Dictionary<int, ItemGroup> allById = new Dictionary<int, ItemGroup>();

    public static BindingList<ItemGroup> All { get => all; }
    public static Dictionary<int, ItemGroup> AllById { get => allById; }
    /// <summary>
    /// Builds a new list on each call, so adding to or removing from it does not touch all, and
    /// later changes to all do not show up in it.
    /// </summary>
    public static BindingList<ItemGroup> ActiveGroups => new BindingList<ItemGroup>(all.Where(x => x.IsInactive == false).ToList());
    
    /// <summary>
    /// Returns the cached group whose ID equals defaultGroupID, else the first group in all. For
    /// example, before any load defaultGroupID is 0, and with no group 0 the first list entry is
    /// returned; with an empty cache First throws InvalidOperationException.
    /// </summary>
    public static ItemGroup Default
    {
        get
        {
            ItemGroup? group;
            
            allById.TryGetValue(defaultGroupID, out group);

            return group != null ? allById[defaultGroupID] : all.First();
        }
    }
    
    /// <summary>
    /// An id of 0 throws before any connection is opened. The product check and the delete share
    /// one transaction. On the "Remove Products" path neither commit nor rollback is called, so the
    /// open transaction ends when the connection is disposed.
    /// </summary>
    public override async Task<FensatixResponse> DeleteAsync(int id)
    {
        if (id == 0)
        {
            throw new Exception("A valid ID is required!");
        }

        using (SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            
            SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            
            // The command and its parameters are reused, so @par1 serves both the count query and
            // the delete.
            command.Parameters.AddWithValue("@par1", id);
            
            // Products are filed under their group's name, so a product with this group's name
            // blocks the deletion.
            command.CommandText = "select count(*) from product where groupname = (select groupname from invgroup where id = @par1)";

            if((await command.ExecuteScalarAsync() as int?).GetValueOrDefault() == 0)
            {
                command.CommandText = "delete from invgroup where id = @par1";

                // Only exactly one affected row commits. Zero rows, as when the id is not in the
                // table, also rolls back and returns the "More Than 1" message.
                if (await command.ExecuteNonQueryAsync() == 1)
                {
                    transaction.Commit();
                    // Precondition: the id must be cached, because the dictionary indexer throws
                    // KeyNotFoundException otherwise, and by then the delete is already committed.
                    all.Remove(allById[id]);
                    allById.Remove(id);
                    return new FensatixResponse(true, "Success");
                }
                
                transaction.Rollback();
                return new FensatixResponse(false, "Failure; Attempted to Delete More Than 1 Item");
            }
            
            return new FensatixResponse(false, "Remove Products from Group First");
        }
    }

    /// <summary>
    /// Inserts a new group. The name must not be blank, and it must not equal, by ordinal
    /// case-sensitive comparison, the name of any group in the cache. The server table itself is
    /// not queried for duplicates here.
    /// </summary>
    public async override Task<FensatixResponse> SaveAsync(ItemGroup group)
    {
        if(string.IsNullOrWhiteSpace(group.Name))
        {
            return new FensatixResponse(false, "Invalid Name!");
        }
        else if(all.Where(x => x.Name == group.Name).FirstOrDefault() is not null)
        {
            return new FensatixResponse(false, "An item with the same name exists!");
        }
        else
        {
            await using(SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await using SqlCommand command = newcon.CreateCommand();
                await newcon.OpenAsync();
                SqlTransaction transaction = newcon.BeginTransaction();

                command.Transaction = transaction;
                
                command.Parameters.AddWithValue("@par1", group.Name);
                // A missing parent is stored as SQL NULL; otherwise the parent's ID is stored.
                command.Parameters.AddWithValue("@par2", group.ParentGroup == null ? DBNull.Value : group.ParentGroup.ID);
                command.Parameters.AddWithValue("@par3", group.IsInactive);
                // The null-forgiving operator only silences the compiler and does not change the
                // value sent.
                command.Parameters.AddWithValue("@par9", group.AssociatedUser!);

                // The OUTPUT clause returns the new identity and the server's created value from
                // the same insert, and they are read back below.
                command.CommandText = @"insert into invgroup (groupname, parentid, userass, is_inactive) output inserted.id, inserted.created values 
                                        (@par1, @par2, @par9, @par3)";

                await using (SqlDataReader reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        group.ID = reader.GetInt32(0);
                        group.Created = reader.GetDateTime(1);
                    }
                    
                    // The reader is closed before the commit because SqlClient refuses to commit
                    // while a data reader is still open on the connection.
                    await reader.CloseAsync();
                    
                    transaction.Commit();
                    
                    // The caller's own object goes into the cache, now carrying the
                    // server-assigned ID and Created.
                    all.Add(group);
                    allById[group.ID] = group;
                    
                    return new FensatixResponse(true, "Success");
                }
            }
        }
    }

    /// <summary>
    /// Sends only the parent id and the inactive flag, so a changed name is not written by this
    /// method. An ID of 0 throws before any connection is opened.
    /// </summary>
    public async override Task<FensatixResponse> UpdateAsync(ItemGroup group)
    {
        if(group.ID == 0)
        {
            throw new Exception("A Valid ID is Required");
        }

        await using(SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();

            command.Transaction = transaction;
            
            command.Parameters.AddWithValue("@par2", group.ParentGroup == null ? DBNull.Value : group.ParentGroup.ID);
            command.Parameters.AddWithValue("@par3", group.IsInactive);
            command.Parameters.AddWithValue("@id", group.ID);
            
            command.CommandText = "update invgroup set parentid = @par2, is_inactive = @par3 where id = @id";

            // Zero affected rows, as when the ID does not exist, also rolls back and returns the
            // "More Than 1" message.
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                all.ResetItem(group);
                // The dictionary entry becomes the passed instance, even if a different object
                // with the same ID was cached before.
                allById[group.ID] = group;
                
                return new FensatixResponse(true, "Success");
            }
            else
            {
                transaction.Rollback();
                return new FensatixResponse(false, "Failure; Attempted to Update More Than 1 Item");
            }
        }
    }

    /// <summary>
    /// Sets the flag on the server and updates the passed object only after the commit; the caller
    /// gets no result either way. If the object is the cached instance, the cache shows the change,
    /// because the same object is shared.
    /// </summary>
    public async Task ActivateAsync(ItemGroup group)
    {
        await using (SqlConnection connection = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            
            command.CommandText = "update invgroup set is_inactive = 0 where id = @id";
            command.Parameters.AddWithValue("@id", group.ID);

            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                group.IsInactive = false;
            }
            else
            {
                transaction.Rollback();
            }
            
        }
    }

    /// <summary>
    /// Mirrors ActivateAsync with the flag set to 1, and updates the object's IsInactive only when
    /// exactly one row changed and was committed.
    /// </summary>
    public async Task InActivateAsync(ItemGroup group)
    {
        await using (SqlConnection connection = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            
            command.CommandText = "update invgroup set is_inactive = 1 where id = @id";
            command.Parameters.AddWithValue("@id", group.ID);

            if (await command.ExecuteNonQueryAsync() == 1)
            {
                transaction.Commit();
                group.IsInactive = true;
            }
            else
            {
                transaction.Rollback();
            }
            
        }
    }
    
    /// <summary>
    /// Refreshes the All Static List with the Newest Incoming Data
    /// Updates Local Repository
    /// </summary>
    public async static Task RefreshFromRemoteAsync()
    {
        await using (SqlConnection connection = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            // The batch returns two result sets: every group, then the ids flagged as default. If
            // several rows are flagged, the last one read wins.
            command.CommandText = "select id, groupname, parentid, userass, created, is_inactive from invgroup;select id from invgroup where isdefault = 1";
            
            await using (var reader = await command.ExecuteReaderAsync())
            {
                List<ItemGroup> incomingItems = new List<ItemGroup>();
                
                while (await reader.ReadAsync())
                {
                    // A NULL parentid becomes 0 for the constructor. The created column is
                    // selected but not read into the entry.
                    ItemGroup entry = new ItemGroup(reader.GetString("groupname"), reader.GetInt32("userass")
                        ,reader["parentid"] is DBNull ? 0 : reader.GetInt32("parentid"), null)
                    { 
                        IsInactive = reader.GetBoolean("is_inactive"),
                        ID = reader.GetInt32("id"),
                    };
                    
                    incomingItems.Add(entry);
                }

                await reader.NextResultAsync();

                while (await reader.ReadAsync())
                {
                    defaultGroupID = reader.GetInt32(0);
                }

                await reader.CloseAsync();

                // An empty server result leaves the cache unchanged, but SaveAllLocalAsync below
                // still runs and empties the local table.
                if (incomingItems.Count > 0)
                {
                    All.Clear();
                    AllById.Clear();
                
                    foreach (ItemGroup item in incomingItems)
                    {
                        All.Add(item);
                        AllById[item.ID] = item;
                    }   
                }

                // The call is not awaited, so this method can complete before the local table has
                // been rewritten.
                SaveAllLocalAsync(incomingItems);

            }
        }
        
    }

    /// <summary>
    /// Updates Local Repository Based on the Remote Repository
    /// </summary>
    public async static Task UpdateLocalFromRemoteAsync()
    {
        // Reads the same columns as RefreshFromRemoteAsync but leaves the cache and defaultGroupID
        // alone. Only the local file is rewritten, and its isdefault flags follow the current
        // defaultGroupID.
        await using (SqlConnection connection = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using SqlCommand command = connection.CreateCommand();
            await connection.OpenAsync();
            command.CommandText = "select id, groupname, parentid, userass, created, is_inactive from invgroup;";
            
            await using (var reader = await command.ExecuteReaderAsync())
            {
                List<ItemGroup> items = new List<ItemGroup>();
                
                while (await reader.ReadAsync())
                {
                    ItemGroup entry = new ItemGroup(reader.GetString("groupname"), reader.GetInt32("userass")
                        ,reader["parentid"] is DBNull ? 0 : reader.GetInt32("parentid"), null)
                    { 
                        IsInactive = reader.GetBoolean("is_inactive"),
                        ID = reader.GetInt32("id"),
                    };
                    
                    items.Add(entry);
                }

                SaveAllLocalAsync(items);
            }
        }   
    }

    /// <summary>
    /// Chooses the load source. A missing local file, a missing invgroup table or an empty table
    /// each fall back to a full server load and return. Otherwise the cache is filled from the
    /// local file, and then a server read rewrites the file.
    /// </summary>
    public async static Task RefreshAsync()
    {

        if(!File.Exists(Path.Combine(
               Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
               "Galrirex Worxpace", "fensatix_local.db")))
        {
            await RefreshFromRemoteAsync();
            return;
        }
        
        // This path must match the one built in SaveAllLocalAsync, or the load and the save would
        // use different files.
        string connectionString = "Data Source=" + Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Galrirex Worxpace", "fensatix_local.db");
        using (SqliteConnection connection = new SqliteConnection(connectionString))
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                //Check If a Local Table Exists
                await connection.OpenAsync();
                
                command.CommandText = "select * from sqlite_master where type = 'table' and name = 'invgroup'";

                //if there is no table
                using (SqliteDataReader check = await command.ExecuteReaderAsync())
                {
                    if (!check.HasRows)
                    {
                        await check.CloseAsync();
                        
                        //Fetch All Data From the Remote Server (SQL Server)
                        await RefreshFromRemoteAsync();
                        return;
                    }

                    await check.CloseAsync();
                }

                // The table can exist with no rows, for example after a server load that returned
                // nothing cleared it.
                command.CommandText = "select id from invgroup";

                using (SqliteDataReader checkTwo = await command.ExecuteReaderAsync())
                {
                    if (!checkTwo.HasRows)
                    {
                        await checkTwo.CloseAsync();
                        
                        //Fetch All Data From the Remote Server (SQL Server)
                        await RefreshFromRemoteAsync();
                        return;
                    }

                    await checkTwo.CloseAsync();
                }

                command.CommandText = "select id, groupname, parentid, userass, created, is_inactive from invgroup;select id from invgroup where isdefault = 1";

                using (var reader = await command.ExecuteReaderAsync())
                {
                    List<ItemGroup> incomingItems = new List<ItemGroup>();
                    
                    while (await reader.ReadAsync())
                    {
                        // Local values are read as text and parsed with int.Parse, which throws
                        // FormatException on a value that is not numeric.
                        ItemGroup entry = new ItemGroup(reader.GetString("groupname"), int.Parse(reader.GetString("userass")),
                            reader["parentid"] is DBNull ? 0 : int.Parse(reader.GetString("parentid")), null)
                        {
                            // Only the text "1" means inactive; every other value, including "0",
                            // means active.
                            IsInactive = reader.GetString("is_inactive") == "1" ? true : false,
                            ID = int.Parse(reader.GetString("id"))
                        };
                        
                        incomingItems.Add(entry);
                    }

                    await reader.NextResultAsync();

                    while (await reader.ReadAsync())
                    {
                        // SaveAllLocalAsync flags the default group; with none flagged,
                        // defaultGroupID keeps its current value.
                        defaultGroupID = reader.GetInt32(0);
                    }
                    
                    await reader.CloseAsync();

                    // As on the server path, an empty local result keeps the current cache.
                    if (incomingItems.Count > 0)
                    {
                        All.Clear();
                        AllById.Clear();
                
                        foreach (ItemGroup item in incomingItems)
                        {
                            All.Add(item);
                            AllById[item.ID] = item;
                        }   
                    }
                    
                   // Not awaited; it refreshes the local file from the server for the next load
                   // and does not change the cache built above.
                   UpdateLocalFromRemoteAsync();
                }
            }
        }
    }
    /// <summary>
    /// Creates the table if it is missing, deletes every row, then inserts each group inside one
    /// transaction. Local ids are set explicitly, so they match the server ids.
    /// </summary>
    private async static Task SaveAllLocalAsync(IEnumerable<ItemGroup> items)
    {
        string connectionString = "Data Source=" + Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Galrirex Worxpace", "fensatix_local.db");
        using (SqliteConnection newcon = new SqliteConnection(connectionString))
        {
            using SqliteCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();

            command.CommandText = @"CREATE TABLE IF NOT EXISTS invgroup (
                                        id                       INTEGER PRIMARY KEY,
                                        groupname   VARCHAR (64) UNIQUE,
                                        parentid,
                                        created                  NOT NULL,
                                        userass,
                                        is_inactive BIT          DEFAULT 0,
                                        isdefault   BIT          DEFAULT 0
                                    );";
            await command.ExecuteNonQueryAsync();
                    
            // This delete runs before the transaction begins, so it takes effect on its own even
            // if the inserts below fail.
            command.CommandText = @"delete from invgroup";
            await command.ExecuteNonQueryAsync();

            SqliteTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            // The parameters are created once and only their values change per row, so one command
            // serves every insert in the loop.
            SqliteParameter idParameter = command.Parameters.Add(@"@id", SqliteType.Integer);
            SqliteParameter createdParameter = command.Parameters.Add(@"@created", SqliteType.Text);
            SqliteParameter nameParameter = command.Parameters.Add(@"@name", SqliteType.Text);
            SqliteParameter parentIdParameter = command.Parameters.Add(@"@parentid", SqliteType.Integer);
            SqliteParameter isInactiveParameter = command.Parameters.Add(@"@is_inactive", SqliteType.Integer);
            SqliteParameter userassParameter = command.Parameters.Add(@"@userass", SqliteType.Integer);
            SqliteParameter isDefaultParameter = command.Parameters.Add(@"@isdefault", SqliteType.Integer);
            
            // groupname is UNIQUE locally, so two groups with the same name make the insert throw,
            // and the commit below is never reached.
            command.CommandText = @"insert into invgroup (id, groupname, parentid, userass, is_inactive, created, isdefault) values 
                                        (@id, @name, @parentid, @userass, @is_inactive, @created, @isdefault)";

            foreach(ItemGroup item in items)
            {
                // A blank name is skipped, so the other rows are still written.
                if (string.IsNullOrWhiteSpace(item.Name))
                {
                    continue;
                }
                
                idParameter.Value = item.ID;
                createdParameter.Value = item.Created;
                nameParameter.Value = item.Name;
                parentIdParameter.Value = (item.ParentGroup == null ? DBNull.Value : item.ParentGroup.ID);
                isInactiveParameter.Value = item.IsInactive;
                userassParameter.Value = item.AssociatedUser!;
                // The default group is flagged, so a load from this file finds it again.
                isDefaultParameter.Value = item.ID == defaultGroupID;
                        
                await command.ExecuteNonQueryAsync();
            }
            
            await transaction.CommitAsync();
        }
    }

    /// <summary>
    /// Returns only the direct children, matched by the parent's ID among cached groups, as a list
    /// snapshot taken at the time of the call.
    /// </summary>
    public IEnumerable<ItemGroup> GetSubgroups(ItemGroup group)
    {
        return all.Where(
            x => x.ParentGroup != null 
                 && (x.ParentGroup.ID == group.ID)).ToList();
    }

    /// <summary>
    /// Products are matched to groups by exact name string, the same link DeleteAsync checks before
    /// removing a group.
    /// </summary>
    public IEnumerable<Product> GetProductsInGroup(string group)
    {
        return ProductSqlRepository.All.Where(x => x.Group == group).ToList();
    }

    public void SetParentGroup(ItemGroup group)
    {
        
    }
}
