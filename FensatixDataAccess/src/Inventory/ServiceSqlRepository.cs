/*
 * Keeps a process-wide cache of services, a BindingList plus an ID dictionary, in step with the
 * SQL Server service table, and mirrors that table into a local SQLite file. Save, update, delete
 * and the activate toggles write to the server first and change the cache or the passed object
 * only after the database call succeeds. RefreshAsync reloads the cache from the server, and
 * RefreshLocalAsync loads it from the SQLite copy and then starts a server pull; both rewrite the
 * SQLite table through SaveAllLocalAsync. FindServiceAsync searches only the cached list. Rows are
 * read by looking up each location in BusinessLocationSqlRepository's cache, so that cache must be
 * loaded before any read here.
 */
using System.ComponentModel;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Microsoft.VisualBasic;
using System.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Fensatix.DataAccess.Inventory;

/// <summary>
/// Instance methods perform the writes, while the static cache and the load and search methods are
/// shared by every instance and every caller in the process.
/// </summary>
public class ServiceSqlRepository : SqlRepository<Service>
{
    public override Task<Service> RetrieveAsync(int id)
    {
        throw new NotImplementedException();
    }
    protected override Task<Service> MapFromReader(SqlDataReader reader)
    {
        throw new NotImplementedException();
    }
    /// <summary>
    /// A BindingList, so bound UI controls see each Add, Remove and Clear. Kept parallel to allById
    /// by the save, delete and reload paths.
    /// </summary>
    private static readonly BindingList<Service> all = new BindingList<Service>();

    public static BindingList<Service> All => all;

    /// <summary>
    /// Filled through the indexer, so a repeated ID overwrites the earlier entry instead of
    /// throwing.
    /// </summary>
    private static Dictionary<int, Service> allById = new Dictionary<int, Service>();

    public static Dictionary<int, Service> AllById => allById;

    /// <summary>
    /// An ID of 0 is rejected with an exception rather than a failure response. Only a SqlException
    /// becomes a failure response; any other exception propagates to the caller.
    /// </summary>
    public override async Task<FensatixResponse> DeleteAsync(int id)
    {
        if (id == 0)
        {
            throw new Exception("A valid ID is required!");
        }

        using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = newcon.CreateCommand();

        await newcon.OpenAsync();
        // SqlClient requires the command to carry the pending local transaction, so it is attached
        // before the delete runs.
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Parameters.AddWithValue("@id", id);
        command.CommandText = "delete from service where id = @id";

        try
        {
            await command.ExecuteNonQueryAsync();

            transaction.Commit();
            // Runs only after the commit, so the cache never drops an item that is still on the
            // server. The dictionary lookup fetches the cached instance so that the same object
            // can be removed from the list.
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

    /// <summary>
    /// The duplicate-name check looks only at the cache and uses exact, case-sensitive equality, so
    /// "Wash" and "wash" can both be saved. The insert is a single statement and opens no explicit
    /// transaction.
    /// </summary>
    public override async Task<FensatixResponse> SaveAsync(Service service)
    {
        if (string.IsNullOrWhiteSpace(service.Name))
        {
            return new FensatixResponse(false, "Invalid Name!");
        }

        var itm = all.Where(x => x.Name == service.Name).FirstOrDefault();

        if (itm is { })
        {
            return new FensatixResponse(false, "An item with the same name exists!");
        }

        using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = newcon.CreateCommand();

        command.Connection = newcon;
        command.Parameters.AddWithValue("@serv_name", service.Name);
        // A C# null would leave the parameter without a value, so DBNull.Value is passed to store
        // SQL NULL. The barcode parameter below follows the same rule.
        command.Parameters.AddWithValue("@description", service.Description ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@expdate", service.ExpiryDate);
        command.Parameters.AddWithValue("@barcode", service.Barcode ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@groupname", service.Group);
        command.Parameters.AddWithValue("@price", service.UnitPrice);
        command.Parameters.AddWithValue("@cost", service.UnitCost);
        command.Parameters.AddWithValue("@isinactive", service.IsInactive);
        command.Parameters.AddWithValue("@userass", service.AssociatedUser);
        command.Parameters.AddWithValue("@business_location", service.Location.ID);
        command.Parameters.AddWithValue("@unitOfSale", service.UnitOfSale);
        // The OUTPUT clause returns the generated id and the server's created timestamp in the
        // same round trip. usagecount always starts at 0.
        command.CommandText = @"insert into service (serv_name, cost, price, unitOfSale, expdate, barcode, 
                [description], groupname, business_location, isinactive, userass, usagecount) output inserted.id, inserted.created 
                values (@serv_name, @cost, @price, @unitOfSale, @expdate, @barcode, 
                @description, @groupname, @business_location, @isinactive, @userass, 0)";

        await newcon.OpenAsync();

        using var reader = await command.ExecuteReaderAsync();
        // Reads the single output row. If no row came back, service.ID and Created keep the values
        // the caller set.
        while (await reader.ReadAsync())
        {
            service.ID = reader.GetInt32(0);
            service.Created = reader.GetDateTime(1);
        }
        await reader.CloseAsync();

        // The item enters the cache only after the insert, keyed by the ID the server generated.
        all.Add(service);
        allById[service.ID] = service;
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Overwrites every editable column except userass and usagecount. The change is committed only
    /// when exactly one row was affected; zero rows, as for an ID missing on the server, also rolls
    /// back and returns the failure response.
    /// </summary>
    public override async Task<FensatixResponse> UpdateAsync(Service service)
    {
        if (service.ID == 0)
        {
            throw new Exception("A Valid ID is Required");
        }

        using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = newcon.CreateCommand();

        await newcon.OpenAsync();
        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        command.Connection = newcon;
        command.Parameters.AddWithValue("@id", service.ID);
        command.Parameters.AddWithValue("@serv_name", service.Name);
        command.Parameters.AddWithValue("@description", service.Description ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@expdate", service.ExpiryDate);
        command.Parameters.AddWithValue("@barcode", service.Barcode ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@groupname", service.Group);
        command.Parameters.AddWithValue("@price", service.UnitPrice);
        command.Parameters.AddWithValue("@cost", service.UnitCost);
        command.Parameters.AddWithValue("@isinactive", service.IsInactive);
        command.Parameters.AddWithValue("@business_location", service.Location.ID);
        command.Parameters.AddWithValue("@unitOfSale", service.UnitOfSale);
        command.CommandText = @"update service set serv_name=@serv_name, cost=@cost, price=@price, unitOfSale=@unitOfSale, expdate=@expdate, barcode=@barcode, 
                [description]=@description, groupname=@groupname, business_location=@business_location, isinactive=@isinactive where id = @id";

        var count = await command.ExecuteNonQueryAsync();
        if (count == 1)
        {
            transaction.Commit();
            // Replaces the dictionary entry with the passed instance. The BindingList is not
            // touched here.
            allById[service.ID] = service;
            return new FensatixResponse(true, "Success");
        }
        else
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; Attempted to Update More Than 1 Item");
        }
    }

    /// <summary>
    /// Returns nothing. The caller can see the outcome only through service.IsInactive, which
    /// changes only when exactly one row was updated.
    /// </summary>
    public async Task ActivateAsync(Service service)
    {
        using var connection = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = connection.CreateCommand();

        await connection.OpenAsync();
        var transaction = connection.BeginTransaction();
        command.Transaction = transaction;

        command.CommandText = "update service set isinactive = 0 where id = @id";
        command.Parameters.AddWithValue("@id", service.ID);
        var count = await command.ExecuteNonQueryAsync();
        if (count == 1)
        {
            transaction.Commit();
            service.IsInactive = false;
        }
        else
        {
            transaction.Rollback();
        }
    }

    /// <summary>
    /// The counterpart of ActivateAsync: it sets isinactive to 1 and flips the flag on the object
    /// only after a single-row commit.
    /// </summary>
    public async Task InActivateAsync(Service service)
    {
        using var connection = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = connection.CreateCommand();

        await connection.OpenAsync();
        var transaction = connection.BeginTransaction();
        command.Transaction = transaction;

        command.CommandText = "update service set isinactive = 1 where id = @id";
        command.Parameters.AddWithValue("@id", service.ID);
        var count = await command.ExecuteNonQueryAsync();
        if (count == 1)
        {
            transaction.Commit();
            service.IsInactive = true;
        }
        else
        {
            transaction.Rollback();
        }
    }

    /// <summary>
    /// Reads every row of the server table into new Service objects, then swaps them into the
    /// cache.
    /// </summary>
    public static async Task RefreshAsync()
    {
        using var connection = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = connection.CreateCommand();

        await connection.OpenAsync();
        command.Parameters.AddWithValue("@locationid", Fensatix.Core.ActivitySession.CurrentSession.Location.ID);
        command.CommandText = @"select id, serv_name, cost, price, unitOfSale, expdate, 
                barcode, [description], groupname, business_location, isinactive, created, 
                userass, usagecount, lastused from [service]";
        using var reader = await command.ExecuteReaderAsync();

        var items = new List<Service>();

        while (await reader.ReadAsync())
        {
            // The location is resolved through BusinessLocationSqlRepository.AllById, which throws
            // KeyNotFoundException for an ID not yet cached. A NULL expdate becomes
            // DateTime.MinValue, and a NULL isinactive becomes false.
            items.Add(new Service(
                reader.GetString("serv_name"),
                reader.GetInt32("userass"),
                BusinessLocationSqlRepository.AllById[reader.GetInt32("business_location")],
                reader.GetDecimal("price"),
                reader.GetString("unitOfSale"),
                reader.GetString("groupname"))
            {
                Description = reader["description"] is DBNull ? null : reader.GetString("description"),
                IsInactive = reader["isinactive"] is not DBNull ? reader.GetBoolean("isinactive") : false,
                Created = reader.GetDateTime("created"),
                Barcode = reader["barcode"] is DBNull ? null : reader.GetString("barcode"),
                ExpiryDate = reader["expdate"] is DBNull ? DateTime.MinValue : reader.GetDateTime("expdate"),
                UnitCost = reader.GetDecimal("cost"),
                LastUsed = reader.GetDateTime("lastused"),
                ID = reader.GetInt32("id"),
                UsageIndex = reader.GetInt32("usagecount"),
            });
        }

        // The cache is replaced only when at least one row came back, so an empty server result
        // leaves the previous contents in place.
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

        // Mirrors the rows just read into the SQLite file. An empty list still clears the local
        // table, because SaveAllLocalAsync deletes before it inserts.
        SaveAllLocalAsync(items);
    }

    /// <summary>
    /// Replaces the whole local service table with the given items. The file sits in a folder under
    /// the user's application data directory.
    /// </summary>
    public static async Task SaveAllLocalAsync(IEnumerable<Service> items)
    {
        var conString = @$"Data Source={Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")}";

        using var newcon = new SqliteConnection(conString);
        using var command = newcon.CreateCommand();

        await newcon.OpenAsync();

        // Creates the table on first use. Only id has a declared type, and the UNIQUE constraint
        // rejects two rows with the same name at the same location.
        command.CommandText = @"CREATE TABLE IF NOT EXISTS service (
                        id                INTEGER PRIMARY KEY,
                        serv_name,
                        cost,
                        price,
                        unitOfSale,
                        expdate,
                        barcode,
                        description,
                        groupname,
                        business_location,
                        isinactive                DEFAULT 0,
                        created                   NOT NULL,
                        userass,
                        usagecount,
                        lastused,
                        groupid,
                        UNIQUE (
                            serv_name,
                            business_location
                        )
                    );";

        await command.ExecuteNonQueryAsync();

        // Runs before the transaction begins, so the delete takes effect on its own, apart from
        // the inserts that follow.
        command.CommandText = "delete from service";
        await command.ExecuteNonQueryAsync();

        var transaction = newcon.BeginTransaction();
        command.Transaction = transaction;

        // The parameters are created once and reused for every row; each loop pass only assigns
        // new values.
        var idParameter = command.Parameters.Add("@id", SqliteType.Integer);
        var createdParameter = command.Parameters.Add("@created", SqliteType.Text);
        var nameParameter = command.Parameters.Add("@serv_name", SqliteType.Text);
        var descriptionParameter = command.Parameters.Add("@description", SqliteType.Text);
        var expiryDateParameter = command.Parameters.Add("@expdate", SqliteType.Text);
        var barcodeParameter = command.Parameters.Add("@barcode", SqliteType.Text);
        var groupParameter = command.Parameters.Add("@groupname", SqliteType.Text);
        var unitPriceParameter = command.Parameters.Add("@price", SqliteType.Real);
        var unitCostParameter = command.Parameters.Add("@cost", SqliteType.Real);
        var inactiveParameter = command.Parameters.Add("@isinactive", SqliteType.Integer);
        var userassParameter = command.Parameters.Add("@userass", SqliteType.Integer);
        var locationParameter = command.Parameters.Add("@business_location", SqliteType.Integer);
        var unitOfSaleParameter = command.Parameters.Add("@unitOfSale", SqliteType.Text);
        // usagecount is written as 0, and lastused and groupid are left NULL in the local copy.
        command.CommandText = @"insert into service (id, serv_name, cost, price, unitOfSale, expdate, barcode, 
                [description], groupname, business_location, isinactive, userass, usagecount, created)  
                values (@id, @serv_name, @cost, @price, @unitOfSale, @expdate, @barcode, 
                @description, @groupname, @business_location, @isinactive, @userass, 0, @created)";

        foreach (var item in items)
        {
            // A blank name is skipped, so the other rows are still written.
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                continue;
            }

            idParameter.Value = item.ID;
            createdParameter.Value = item.Created;
            nameParameter.Value = item.Name;
            descriptionParameter.Value = item.Description ?? (object)DBNull.Value;
            expiryDateParameter.Value = item.ExpiryDate;
            barcodeParameter.Value = item.Barcode ?? (object)DBNull.Value;
            groupParameter.Value = item.Group;
            unitPriceParameter.Value = item.UnitPrice;
            unitCostParameter.Value = item.UnitCost;
            inactiveParameter.Value = item.IsInactive;
            userassParameter.Value = item.AssociatedUser;
            locationParameter.Value = item.Location.ID;
            unitOfSaleParameter.Value = item.UnitOfSale;

            await command.ExecuteNonQueryAsync();
        }

        // A single commit after the loop makes all the inserted rows land together.
        await transaction.CommitAsync();
    }

    /// <summary>
    /// Uses the same server query as RefreshAsync but never touches the in-memory cache; it only
    /// rewrites the SQLite copy.
    /// </summary>
    public static async Task UpdateLocalFromRemoteAsync()
    {
        using var connection = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = connection.CreateCommand();

        await connection.OpenAsync();
        command.CommandText = @"select id, serv_name, cost, price, unitOfSale, expdate, 
                barcode, [description], groupname, business_location, isinactive, created, 
                userass, usagecount, lastused from [service]";
        using var reader = await command.ExecuteReaderAsync();

        var items = new List<Service>();

        while (await reader.ReadAsync())
        {
            // Here the location is found by a linear search over
            // BusinessLocationSqlRepository.All, and First throws InvalidOperationException when
            // no location matches.
            items.Add(new Service(
                reader.GetString("serv_name"),
                reader.GetInt32("userass"),
                BusinessLocationSqlRepository.All.Where(x => x.ID == reader.GetInt32("business_location")).First(),
                reader.GetDecimal("price"),
                reader.GetString("unitOfSale"),
                reader.GetString("groupname"))
            {
                Description = reader["description"] is DBNull ? null : reader.GetString("description"),
                IsInactive = reader["isinactive"] is not DBNull ? reader.GetBoolean("isinactive") : false,
                Created = reader.GetDateTime("created"),
                Barcode = reader["barcode"] is DBNull ? null : reader.GetString("barcode"),
                ExpiryDate = reader["expdate"] is DBNull ? DateTime.MinValue : reader.GetDateTime("expdate"),
                UnitCost = reader.GetDecimal("cost"),
                LastUsed = reader.GetDateTime("lastused"),
                ID = reader.GetInt32("id"),
                UsageIndex = reader.GetInt32("usagecount"),
            });
        }

        // Rewrites the local file with the server rows.
        SaveAllLocalAsync(items);
    }

    /// <summary>
    /// Loads the cache from the local SQLite copy. It returns quietly, leaving the cache unchanged,
    /// when the file or its service table does not exist.
    /// </summary>
    public static async Task RefreshLocalAsync()
    {
        if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")))
        {
            return;
        }
        var conString = @$"Data Source={Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrirex Worxpace", "fensatix_local.db")}";

        using var connection = new SqliteConnection(conString);
        using var command = connection.CreateCommand();

        await connection.OpenAsync();
        // Queries SQLite's schema table, so a file without a service table is not read with a
        // query that would fail.
        command.CommandText = "select * from sqlite_master where type = 'table' and name = 'service'";
        var hasStuff = await command.ExecuteReaderAsync();
        if (!hasStuff.HasRows)
        {
            await hasStuff.CloseAsync();
            return;
        }
        await hasStuff.CloseAsync();
        // groupid is a local column only; the server's service table has none, so it reads back
        // NULL and groupID stays 0.
        command.CommandText = @"select id, serv_name, cost, price, unitOfSale, expdate, 
                barcode, [description], groupname, business_location, isinactive, created, 
                userass, usagecount, lastused, groupid from [service]";
        using var reader = await command.ExecuteReaderAsync();

        var items = new List<Service>();
        while (await reader.ReadAsync())
        {
            // This path accepts more NULLs than the server readers: a NULL unitOfSale becomes
            // "Pieces", and a NULL lastused becomes DateTime.MinValue, which covers rows written
            // by SaveAllLocalAsync.
            items.Add(new Service(
                reader.GetString("serv_name"),
                reader.GetInt32("userass"),
                BusinessLocationSqlRepository.AllById[reader.GetInt32("business_location")],
                reader.GetDecimal("price"),
                reader["unitOfSale"] is DBNull ? "Pieces" : reader.GetString("unitOfSale"),
                reader.GetString("groupname"))
            {
                Description = reader["description"] is DBNull ? null : reader.GetString("description"),
                groupID = reader["groupid"] is DBNull ? 0 : reader.GetInt32("groupid"),
                IsInactive = reader["isinactive"] is not DBNull ? reader.GetBoolean("isinactive") : false,
                Created = reader.GetDateTime("created"),
                Barcode = reader["barcode"] is DBNull ? null : reader.GetString("barcode"),
                ExpiryDate = reader["expdate"] is DBNull ? DateTime.MinValue : reader.GetDateTime("expdate"),
                UnitCost = reader.GetDecimal("cost"),
                LastUsed = reader["lastused"] is DBNull ? DateTime.MinValue : reader.GetDateTime("lastused"),
                ID = reader.GetInt32("id"),
                UsageIndex = reader.GetInt32("usagecount"),
            });
        }
        // Closes the reader before the cache is rebuilt and the server pull begins.
        await reader.CloseAsync();

        // Applies the same rule as RefreshAsync: an empty local table leaves the existing cache
        // untouched.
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
        // Starts a server pull that rewrites the local file. The cache itself keeps the local rows
        // loaded above.
        UpdateLocalFromRemoteAsync();
    }

    /// <summary>
    /// All the work is synchronous over the cached list, and the result is wrapped in a completed
    /// task. A blank or null term returns an empty sequence.
    /// </summary>
    public static Task<IEnumerable<Service>> FindServiceAsync(string searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
        {
            return Task.FromResult(Enumerable.Empty<Service>());
        }

        var result = Array.Empty<Service>().AsEnumerable();
        // Splits only on single spaces, so repeated or trailing spaces yield empty pieces. "oil "
        // becomes ["oil", ""], which has length 2 and takes the multi-term path below.
        var searchTerms = Strings.Split(searchTerm, " ");

        // With one term, an item matches on a case-insensitive name match or a case-sensitive
        // barcode match. Union keeps an item that matches both only once: "ab" finds "Cab Wash" by
        // name and barcode "0ab1" by barcode.
        if (searchTerms.Length == 1)
        {
            // Search by Name
            result = result.Union(all.Where(x => x.Name.ToLower().Contains(searchTerm.ToLower()))).ToList();

            // Search by Barcode
            result = result.Union(all.Where(x => !string.IsNullOrWhiteSpace(x.Barcode) && x.Barcode.Contains(searchTerm))).ToList();

            return Task.FromResult(result);
        }

        // With several terms the search starts from the whole cache and each term narrows it, so
        // every term must match. For "oil change", an item named "Oil Change Deluxe" survives both
        // passes.
        result = all.ToList();
        for (var i = 0; i < searchTerms.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(searchTerms[i]))
            {
                // Empty pieces produced by extra spaces are skipped, so they do not filter
                // anything out.
                continue;
            }

            // Copies the current term into a local that the lambda captures. Because ToList runs
            // the filter at once, each pass works on the term it was given.
            var currentVar = searchTerms[i];
            result = result.Where(y => (!string.IsNullOrWhiteSpace(y.Barcode) && y.Barcode.Contains(currentVar)) || y.Name.ToLower().Contains(currentVar.ToLower())).Intersect(result).ToList();
        }

        return Task.FromResult(result);
    }
}
