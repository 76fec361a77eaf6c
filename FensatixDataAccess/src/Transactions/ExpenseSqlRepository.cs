/*
 * Keeps an in-memory cache of expense items that is backed by a SQL Server table and mirrored into
 * a local SQLite file. The static collections All and AllById are the shared state. SaveAsync,
 * UpdateAsync and DeleteAsync change the server table inside a transaction and touch the cache
 * only after the commit. RefreshFromRemoteAsync and RefreshAsync rebuild both collections
 * wholesale, with RefreshAsync preferring the SQLite copy and falling back to the server. Both
 * refresh paths pass rows to a routine that wipes and rewrites the local table, and
 * defaultExpenseID is set by whichever refresh ran last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fensatix.DataAccess.Base;
using Fensatix.Core;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using System.ComponentModel;


namespace Fensatix.DataAccess.Transactions
{
    /// <summary>
    /// Instance methods write to the server, while the cache fields are static, so every repository
    /// instance reads and changes the same collections.
    /// </summary>
    public class ExpenseSqlRepository : SqlRepository<Expense>
    {
        public override Task<Expense> RetrieveAsync(int id)
        {
            throw new NotImplementedException();
        }
        protected override Task<Expense> MapFromReader(SqlDataReader reader)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// A BindingList raises list-change events, so anything bound to All sees the adds and
        /// removes made here. It holds the same Expense objects as allById, and the two are kept in
        /// step by each method that changes either.
        /// </summary>
        private static readonly BindingList<Fensatix.Core.Expense> all = new BindingList<Fensatix.Core.Expense>();
        public static BindingList<Fensatix.Core.Expense> All
        {
            get
            {
                return all;
            }
        }

        /// <summary>
        /// Lookup by ID over the same objects as all. Writes go through the indexer, so a repeated
        /// ID replaces the entry instead of throwing.
        /// </summary>
        private static readonly Dictionary<int,Fensatix.Core.Expense> allById = new Dictionary<int,Fensatix.Core.Expense>();
        public static Dictionary<int,Fensatix.Core.Expense> AllById
        {
            get
            {
                return allById;
            }
        }
        /// <summary>
        /// Stays 0 until a refresh reads a row flagged isdefault. If several rows are flagged, the
        /// last one read wins.
        /// </summary>
        private static int defaultExpenseID = 0;
        /// <summary>
        /// Returns the cached item whose ID equals defaultExpenseID, or else the first item in All.
        /// With an empty cache, First() throws InvalidOperationException.
        /// </summary>
        public static Expense Default
        {
            get
            {
                Expense value;
                // TryGetValue leaves value null when the key is absent, which sends control to the
                // fallback below.
                AllById.TryGetValue(defaultExpenseID, out value);
                if (value != null)
                {
                    return AllById[defaultExpenseID];
                }
                return All.First();
            }
            
        }
        /// <summary>
        /// Deletes one expense row only when no writeoff or payment rows reference it, and copies
        /// the row into backupschema before deleting it, all in one transaction.
        /// </summary>
        public async override Task<FensatixResponse> DeleteAsync(int id)
        {
            // An ID of 0 is rejected by throwing, not by a failure response.
            if(id == 0)
            {
                throw new Exception("A valid ID is required!");
            }
            using(SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await using (SqlCommand command = newcon.CreateCommand())
                {
                    await newcon.OpenAsync();
                    SqlTransaction transaction = newcon.BeginTransaction();
                    command.Transaction = transaction;
                    // @par1 stays bound for all four statements, because only CommandText changes
                    // between them.
                    command.Parameters.AddWithValue("@par1", id);
                    command.CommandText = "select count(*) from writeoff where expenseid = @par1";
                    // count(*) comes back as a boxed int; the as-cast yields null for any other
                    // type, which the ?? turns into 0.
                    int writeOffs = (await command.ExecuteScalarAsync()) as int? ?? 0;
                    command.CommandText = "select count(*) from payment where expenseid = @par1";
                    int payments = (await command.ExecuteScalarAsync()) as int? ?? 0;
                    // Example: one payment row gives payments = 1, so the dependency response is
                    // returned and neither the backup nor the delete runs.
                    if (writeOffs == 0 && payments == 0)
                    {
                        // The select * insert relies on backupschema.expenseitems having the same
                        // column layout and order as dbo.expenseitems.
                        command.CommandText = "insert into backupschema.expenseitems select * from dbo.expenseitems where id = @par1";    
                        int backupresult = await command.ExecuteNonQueryAsync();
                        command.CommandText = "delete from expenseitems where id = @par1";
                        int deleteresult = await command.ExecuteNonQueryAsync();
                        // Commits only when exactly one row was copied and one deleted. An ID with
                        // no row gives 0 and 0, which also rolls back and returns this failure
                        // message.
                        if (backupresult == 1 && deleteresult == 1)
                        {
                            // The cache is changed only after the commit, so a rollback leaves the
                            // cache matching the server.
                            transaction.Commit();
                            // An item the cache does not hold (added elsewhere) leaves it as it is.
                            if (allById.TryGetValue(id, out Expense deleted))
                            {
                                all.Remove(deleted);
                            }
                            // Dictionary.Remove returns false for a missing key instead of
                            // throwing.
                            allById.Remove(id);
                            return new FensatixResponse(true, "Success, Deleted");
                        }
                        else
                        {
                            transaction.Rollback();
                            return new FensatixResponse(false, "Failure; Attempted to Delete More Than 1 Item");
                        }
                    }
                    else
                    {
                        return new FensatixResponse(false, "Dependency exists, failed to delete!");
                    }
                }
            }

        }
        /// <summary>
        /// Inserts a new row and reads the server-generated id and created values back through the
        /// OUTPUT clause. It then stores them on the same expense object and adds that object to
        /// the cache.
        /// </summary>
        public async override Task<FensatixResponse> SaveAsync(Expense expense)
        {
            // Validation failures here come back as unsuccessful responses rather than exceptions.
            if(string.IsNullOrWhiteSpace(expense.Name))
            {
                return new FensatixResponse(false, "Invalid Name!");
            }
            // Name uniqueness is checked only against the cache, using ordinal string equality, so
            // "Rent" and "rent" both pass.
            if(All.Where((Expense x) => { return x.Name == expense.Name; }).FirstOrDefault() != null)
            {
                return new FensatixResponse(false, "An item with the same name exists!");
            }
            await using(SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await using(SqlCommand command = newcon.CreateCommand())
                {
                    await newcon.OpenAsync();
                    SqlTransaction transaction = newcon.BeginTransaction();
                    command.Transaction = transaction;
                    command.Parameters.AddWithValue("@par1", expense.Name);
                    command.Parameters.AddWithValue("@par2", expense.IsInactive);
                    // Null references are sent as DBNull.Value because SqlClient treats a
                    // parameter whose value is null as not supplied.
                    command.Parameters.AddWithValue("@par3", expense.AccountNumber != null ? (object)expense.AccountNumber : DBNull.Value);
                    command.Parameters.AddWithValue("@par4", expense.OpeningBalance);
                    command.Parameters.AddWithValue("@par5", expense.Description != null ? (object)expense.Description : DBNull.Value);
                    command.CommandText = "insert into expenseitems (expname, isinactive, acctnumber, openingbalance, expenseDesc) output inserted.id, inserted.created values (@par1, @par2, @par3, @par4, @par5)";
                    await using(SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        // OUTPUT returns one row per inserted row, so this loop runs once for the
                        // single insert.
                        while(await reader.ReadAsync())
                        {
                            expense.ID = reader.GetInt32(0);
                            expense.Created = reader.GetDateTime(1);
                        }
                        await reader.CloseAsync();
                        transaction.Commit();
                        // The caller's own object is cached, so later edits to it are seen through
                        // All and AllById.
                        all.Add(expense);
                        allById[expense.ID] = expense;
                        return new FensatixResponse(true, "Success");
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites every editable column of the row whose id matches expense.ID, using a
        /// single-row check before committing.
        /// </summary>
        public async override Task<FensatixResponse> UpdateAsync(Expense expense)
        {
            if(expense.ID == 0)
            {
                throw new Exception("A Valid ID is Required");
            }
            await using(SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await using(SqlCommand command = newcon.CreateCommand())
                {
                    await newcon.OpenAsync();
                    SqlTransaction transaction = newcon.BeginTransaction();
                    command.Transaction = transaction;
                    command.Parameters.AddWithValue("@par1", expense.Name);
                    command.Parameters.AddWithValue("@par2", expense.IsInactive);
                    command.Parameters.AddWithValue("@par3", expense.AccountNumber != null ? (object)expense.AccountNumber : DBNull.Value);
                    command.Parameters.AddWithValue("@par4", expense.OpeningBalance);
                    // @par5 is the ID used in the WHERE clause; the parameter numbers do not
                    // follow the SET order.
                    command.Parameters.AddWithValue("@par5", expense.ID);
                    command.Parameters.AddWithValue("@par6", expense.Description != null ? (object)expense.Description : DBNull.Value);
                    command.CommandText = "update expenseitems set expname = @par1, acctnumber = @par3, isinactive = @par2, openingbalance = @par4, expenseDesc = @par6 where id = @par5";
                    // Zero affected rows, meaning the ID is not on the server, also takes the
                    // rollback branch and returns the "more than 1" message.
                    if(await command.ExecuteNonQueryAsync() == 1)
                    {
                        transaction.Commit();
                        all.ResetItem(expense);
                        // The indexer adds the entry if the ID was not cached yet.
                        allById[expense.ID] = expense;
                        return new FensatixResponse(true, "Success");
                    }
                    else
                    {
                        transaction.Rollback();
                        return new FensatixResponse(false, "Failure; Attempted to Update More Than 1 Item");
                    }
                }
            }
        }

        /// <summary>
        /// Sends one batch with two statements: all expense rows, then the ids of rows with
        /// isdefault = 1. The cache is replaced only when the server returns at least one row.
        /// </summary>
        public static async Task RefreshFromRemoteAsync()
        {
            await using(SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await using (SqlCommand command = new SqlCommand())
                {
                    command.CommandText = @"SELECT id, expname, acctnumber, isinactive, openingbalance, 
                currentbalance, expenseDesc, currentbalance, created, userass FROM expenseitems;select id from expenseitems where isdefault = 1";
                    command.Connection = newcon;
                    await newcon.OpenAsync();
                    await using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        List<Expense> items = new List<Expense>();
                        while (await reader.ReadAsync())
                        {
                            // Nullable columns are mapped to defaults: a null acctnumber or
                            // expenseDesc becomes an empty string, and a null balance becomes 0.
                            // expname, isinactive, created, userass and id are read directly, so a
                            // NULL in any of them throws.
                            items.Add(new Expense(reader.GetString("expname"), reader.GetInt32("userass"))
                            {
                                AccountNumber = reader["acctnumber"] is DBNull ? string.Empty : reader.GetString("acctnumber"),
                                IsInactive = reader.GetBoolean("isinactive"),
                                OpeningBalance = reader["openingbalance"] is DBNull ? 0 : reader.GetDecimal("openingbalance"),
                                CurrentBalance = reader["currentbalance"] is DBNull ? 0 : reader.GetDecimal("currentbalance"),
                                Description = reader["expenseDesc"] is DBNull ? string.Empty : reader.GetString("expenseDesc"),
                                Created = reader.GetDateTime("created"),
                                ID = reader.GetInt32("id")
                            });
                        }
                        // Moves the reader to the second result set of the batch, the default-flag
                        // query.
                        await reader.NextResultAsync();
                        while (await reader.ReadAsync())
                        {
                            // If no row is flagged, defaultExpenseID keeps its previous value, and
                            // Default may then fall back to All.First().
                            defaultExpenseID = reader.GetInt32(0);
                        }
                        await reader.CloseAsync();
                        // An empty server result leaves the old cache in place instead of clearing
                        // it.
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
                        // The local copy is rewritten from the same list. An empty list leaves the
                        // local table empty, because SaveAllLocalAsync deletes all rows before
                        // inserting.
                        SaveAllLocalAsync(items);
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors items into a SQLite file in the user's application-data folder. It creates the
        /// table on first use, deletes all existing rows, then inserts each item with its server ID
        /// inside one transaction.
        /// </summary>
        public static async Task SaveAllLocalAsync(IEnumerable<Expense> items)
        {
            // This path must match the one RefreshAsync checks, or the local copy would never be
            // found.
            string constring = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db");
            using (SqliteConnection newcon = new SqliteConnection(constring))
            {
                using (SqliteCommand command = newcon.CreateCommand())
                {
                    await newcon.OpenAsync();
                    // Columns declared without a type have no SQLite type affinity, so values are
                    // stored as the parameters supply them. The UNIQUE constraints apply to
                    // expname and acctnumber.
                    command.CommandText = @"CREATE TABLE IF NOT EXISTS expenseitems (
                            id                     INTEGER PRIMARY KEY,
                            expname                NOT NULL
                                                   UNIQUE,
                            acctnumber             UNIQUE,
                            isinactive             DEFAULT 0,
                            expenseDesc,
                            openingbalance         DEFAULT 0,
                            currentbalance         DEFAULT 0,
                            created                NOT NULL,
                            userass,
                            isdefault              DEFAULT 0
                        );";
                    await command.ExecuteNonQueryAsync();
                    // The delete runs before BeginTransaction, so it commits on its own in
                    // autocommit mode.
                    command.CommandText = "delete from expenseitems";
                    await command.ExecuteNonQueryAsync();
                    var transaction = newcon.BeginTransaction();
                    command.Transaction = transaction;
                    // Parameters are created once and only their values change per item, so the
                    // same command is reused for every insert.
                    var idParameter = command.Parameters.Add("@id", Microsoft.Data.Sqlite.SqliteType.Integer);
                    var createdParameter = command.Parameters.Add("@created", Microsoft.Data.Sqlite.SqliteType.Text);
                    var nameParameter = command.Parameters.Add("@par1", Microsoft.Data.Sqlite.SqliteType.Text);
                    var inactiveParameter = command.Parameters.Add("@par2", Microsoft.Data.Sqlite.SqliteType.Integer);
                    var accountNumberParameter = command.Parameters.Add("@par3", Microsoft.Data.Sqlite.SqliteType.Integer);
                    var openingBalanceParameter = command.Parameters.Add("@par4", Microsoft.Data.Sqlite.SqliteType.Real);
                    var descriptionParameter = command.Parameters.Add("@expenseDesc", Microsoft.Data.Sqlite.SqliteType.Text);
                    var userassParameter = command.Parameters.Add("@userass", Microsoft.Data.Sqlite.SqliteType.Text);
                    var isDefaultParameter = command.Parameters.Add("@isdefault", Microsoft.Data.Sqlite.SqliteType.Integer);
                    foreach (var item in items)
                    {
                        if(string.IsNullOrWhiteSpace(item.Name))
                        {
                            return;
                        }
                        idParameter.Value = item.ID; 
                        createdParameter.Value = item.Created;
                        nameParameter.Value = item.Name; 
                        inactiveParameter.Value = item.IsInactive;
                        // A blank account number goes in as NULL, which the UNIQUE column allows
                        // more than once.
                        accountNumberParameter.Value = !string.IsNullOrWhiteSpace(item.AccountNumber) ? item.AccountNumber : DBNull.Value; 
                        openingBalanceParameter.Value = item.OpeningBalance;
                        userassParameter.Value = item.AssociatedUser;
                        // Writes the default flag from the in-memory defaultExpenseID, which
                        // RefreshAsync later reads back with its isdefault = 1 query.
                        isDefaultParameter.Value = item.ID == defaultExpenseID;
                        descriptionParameter.Value = item.Description != null ? (object)item.Description : DBNull.Value; 
                        command.CommandText = @"insert into expenseitems (id, expname, isinactive, acctnumber, openingbalance, expenseDesc, created, userass, isdefault) 
                    values (@id, @par1, @par2, @par3, @par4, @expenseDesc, @created, @userass, @isdefault)";
                        await command.ExecuteNonQueryAsync();
                    }
                    await transaction.CommitAsync();
                }
            }
        }
        /// <summary>
        /// Rereads all expense rows from the server and rewrites the local SQLite table from them.
        /// It leaves the cache and defaultExpenseID unchanged, so the isdefault flags written still
        /// come from the ID held in memory.
        /// </summary>
        public static async Task UpdateLocalFromRemoteAsync()
        {
            await using (SqlConnection connection = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await using (SqlCommand command = connection.CreateCommand())
                {
                    await connection.OpenAsync();
                    command.CommandText = @"SELECT id, expname, acctnumber, isinactive, openingbalance, 
                currentbalance, expenseDesc, currentbalance, created, userass FROM expenseitems;";
                    await using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        List<Expense> items = new List<Expense>();
                        while (await reader.ReadAsync())
                        {
                            items.Add(new Expense(reader.GetString("expname"), reader.GetInt32("userass"))
                            {
                                AccountNumber = reader["acctnumber"] is DBNull ? string.Empty : reader.GetString("acctnumber"),
                                IsInactive = reader.GetBoolean("isinactive"),
                                OpeningBalance = reader["openingbalance"] is DBNull ? 0 : reader.GetDecimal("openingbalance"),
                                CurrentBalance = reader["currentbalance"] is DBNull ? 0 : reader.GetDecimal("currentbalance"),
                                Description = reader["expenseDesc"] is DBNull ? string.Empty : reader.GetString("expenseDesc"),
                                Created = reader.GetDateTime("created"),
                                ID = reader.GetInt32("id")
                            });

                        }
                        // Unlike RefreshFromRemoteAsync, the list is written locally even though
                        // the cache is not touched.
                        SaveAllLocalAsync(items);
                    }
                }
            }
        }
        /// <summary>
        /// Loads the cache from the local SQLite copy when it exists and has rows, and otherwise
        /// loads from the server. When loading from the file, it then calls
        /// UpdateLocalFromRemoteAsync to rewrite the file from the server, while the cache keeps
        /// the file's data.
        /// </summary>
        public static async Task RefreshAsync()
        {
            // No local file at all means nothing to read, so the server becomes the source.
            if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")))
            {
                await RefreshFromRemoteAsync();
                return;
            }
            string constring = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db");
            using (SqliteConnection connection = new SqliteConnection(constring))
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    await connection.OpenAsync();
                    // sqlite_master lists schema objects, so no matching row means the
                    // expenseitems table was never created.
                    command.CommandText = @"select * from sqlite_master where type = 'table' and name = 'expenseitems'";
                    var result = await command.ExecuteReaderAsync();
                    if (!result.HasRows)
                    {
                        await result.CloseAsync();
                        await RefreshFromRemoteAsync();
                        return;
                    }
                    await result.CloseAsync();
                    // A table that exists but has no rows is also treated as missing and sends the
                    // load to the server.
                    command.CommandText = @"select id from expenseitems";
                    var result2 = await command.ExecuteReaderAsync();
                    if (!result2.HasRows)
                    {
                        await result2.CloseAsync();
                        await RefreshFromRemoteAsync();
                        return;
                    }
                    await result2.CloseAsync();
                    // Same two-statement batch as the server refresh, run against SQLite, so the
                    // default ID comes from the stored isdefault flag.
                    command.CommandText = @"SELECT id, expname, acctnumber, isinactive, openingbalance, 
                currentbalance, expenseDesc, currentbalance, created, userass FROM expenseitems;select id from expenseitems where isdefault = 1";
                    command.Connection = connection;
                    await connection.OpenAsync();
                    var reader = await command.ExecuteReaderAsync();
                    List<Expense> items = new List<Expense>();
                    while (await reader.ReadAsync())
                    {
                        items.Add(new Expense(reader.GetString("expname"), reader.GetInt32("userass"))
                        {
                            AccountNumber = reader["acctnumber"] is DBNull ? string.Empty : reader.GetString("acctnumber"),
                            IsInactive = reader.GetBoolean("isinactive"),
                            OpeningBalance = reader["openingbalance"] is DBNull ? 0 : reader.GetDecimal("openingbalance"),
                            CurrentBalance = reader["currentbalance"] is DBNull ? 0 : reader.GetDecimal("currentbalance"),
                            Description = reader["expenseDesc"] is DBNull ? string.Empty : reader.GetString("expenseDesc"),
                            Created = reader.GetDateTime("created"),
                            ID = reader.GetInt32("id")
                        });
                    }
                    await reader.NextResultAsync();
                    // Reads ids flagged by SaveAllLocalAsync; the last one read becomes the
                    // default.
                    while (await reader.ReadAsync())
                    {
                        defaultExpenseID = reader.GetInt32(0);
                    }
                    await reader.CloseAsync();
                    // As with the server path, an empty result leaves the existing cache alone.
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
                    // The local file is refreshed from the server after the cache has been loaded
                    // from the file, so server changes reach the cache only on a later refresh.
                    UpdateLocalFromRemoteAsync();
                }
            }
        }
    }
}
