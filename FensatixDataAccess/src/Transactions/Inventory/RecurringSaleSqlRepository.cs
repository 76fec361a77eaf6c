/*
 * Stores, changes, deactivates and lists recurring-sale rows in the recurringsales table of a SQL
 * Server database. Each instance method opens its own connection from
 * FensatixSettings.ConnectionString, runs parameterized SQL inside a transaction on that
 * connection, and reports the outcome as a FensatixResponse. The static GetActiveAsync instead
 * takes its connection string from the caller and rebuilds each active row's referenced sale
 * through SaleSqlRepository. RaiseNew copies a sale and hands the copy to SaleSqlRepository to be
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Fensatix.Core;

namespace Fensatix.DataAccess.Transactions.Inventory;

public class RecurringSaleSqlRepository : Base.ITransactionRepository<RecurringSale>
{
    /// <summary>
    /// Deletes the row whose id equals recurringSale.ID and leaves the object itself unchanged; an
    /// ID that matches no row still returns success, because the affected-row count is not checked.
    /// </summary>
    public async Task<FensatixResponse> DeleteAsync(RecurringSale recurringSale)
    {
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction;
        transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", recurringSale.ID);
        command.CommandText = "delete from recurringsales where id = @id";
        await command.ExecuteNonQueryAsync();
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    public async Task<FensatixResponse> SaveAsync(RecurringSale recurringSale)
    {
        // The null-forgiving operator means a null Sale throws NullReferenceException here; a Sale
        // whose ID is 0 is rejected before any connection is opened.
        if (recurringSale.Sale!.ID == 0)
        {
            return new FensatixResponse(false, "A Valid Sale is Required");
        }

        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction;
        transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@saleid", recurringSale.Sale.ID);
        command.Parameters.AddWithValue("@frequency", recurringSale.Frequency);
        command.Parameters.AddWithValue("@totalnumber", recurringSale.TotalNumber);
        command.Parameters.AddWithValue("@currentnumber", recurringSale.CurrentNumber);
        command.Parameters.AddWithValue("@cycletrackcount", recurringSale.CycleTrackCount);
        command.Parameters.AddWithValue("@isactive", recurringSale.IsActive);
        command.Parameters.AddWithValue("@userass", recurringSale.AssociatedUser);
        
        
        // The OUTPUT clause returns the generated id and created values in the same round trip, so
        // the object gets its database identity without a second query.
        command.CommandText = @"insert into recurringsales (referencesalesid, frequency, totalnumber, currentnumber, isactive, cycletrackcount, userass) 
                output inserted.id, inserted.created values (@saleid, @frequency, @totalnumber, @currentnumber, @isactive, @cycletrackcount, @userass)";
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            recurringSale.ID = reader.GetInt32(0);
            recurringSale.Created = reader.GetDateTime(1);
        }
        // The reader is closed before committing, since SqlClient will not commit on a connection
        // that still has an open data reader.
        await reader.CloseAsync();
        await transaction.CommitAsync();

        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Finds the row by newRecurringSale.ID and overwrites its columns with that object's values;
    /// userass is not in the SET list, so the stored associated user stays as it was.
    /// </summary>
    public async Task<FensatixResponse> UpdateAsync(RecurringSale originalRecurringSale, RecurringSale newRecurringSale)
    {
        if (newRecurringSale.Sale!.ID == 0)
        {
            return new FensatixResponse(false, "A Valid Sale is Required");
        }

        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction;
        transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", newRecurringSale.ID);
        command.Parameters.AddWithValue("@saleid", newRecurringSale.Sale.ID);
        command.Parameters.AddWithValue("@frequency", newRecurringSale.Frequency);
        command.Parameters.AddWithValue("@totalnumber", newRecurringSale.TotalNumber);
        command.Parameters.AddWithValue("@currentnumber", newRecurringSale.CurrentNumber);
        command.Parameters.AddWithValue("@cycletrackcount", newRecurringSale.CycleTrackCount);
        command.Parameters.AddWithValue("@isactive", newRecurringSale.IsActive);


        command.CommandText = @"Update recurringsales set referencesalesid = @saleid, frequency = @frequency, totalnumber = @totalnumber, 
                currentnumber = @currentnumber, isactive = @isactive, cycletrackcount = @cycletrackcount where id = @id";
        await command.ExecuteNonQueryAsync();

        transaction.Commit();
        return new FensatixResponse(true, "Success");

    }

    /// <summary>
    /// Static, so it can run without an instance and against any database whose connection string
    /// the caller passes in.
    /// </summary>
    public static async Task<List<RecurringSale>> GetActiveAsync(string connectionString)
    {
        List<RecurringSale> recurringSales = new List<RecurringSale>();
        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = @"SELECT id,  referencesalesid, frequency, totalnumber, currentnumber, userass, isactive
                        FROM recurringsales where isactive = 1";
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
                    // Each row's sale is loaded by a separate call while this reader is still
                    // open. Rows whose sale comes back null are skipped, so the list can be
                    // shorter than the number of active rows.
                    var sale = await SaleSqlRepository.RetrieveAsync(reader.GetInt32("referencesalesid"));
                    if (sale != null)
                    {
                        // userass goes to the constructor as the associated user. cycletrackcount
                        // is not selected, so that property keeps whatever value the constructor
                        // gives it.
                        recurringSales.Add(new RecurringSale(sale, reader.GetInt32("userass"))
                        {
                            ID = reader.GetInt32("id"),
                            Frequency = reader.GetInt32("frequency"),
                            TotalNumber = reader.GetInt32("totalnumber"),
                            CurrentNumber = reader.GetInt32("currentnumber"),
                            IsActive = reader.GetBoolean("isactive")
                        });
                    }
        }
        await reader.CloseAsync();
        return recurringSales;
    }

    /// <summary>
    /// Sets isactive to 0 for the row with recurringSale.ID. A SqlException inside the try rolls
    /// the transaction back and returns a failure that carries the exception message.
    /// </summary>
    public async Task<FensatixResponse> InActivateAsync(RecurringSale recurringSale)
    {
        await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
        await using var command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction;
        transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@id", recurringSale.ID);
        command.CommandText = @"update recurringsales set isactive = 0 where id = @id";
        await command.ExecuteNonQueryAsync();
        try
        {
            await command.ExecuteNonQueryAsync();
            transaction.Commit();
            // The in-memory flag is cleared only after the commit succeeds, so on failure the
            // object still reads as active.
            recurringSale.IsActive = false;
            return new FensatixResponse(true, "Success");
        }
        catch (SqlException e)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; " + e.Message);
        }
    }

    /// <summary>
    /// Deep-copies the sale and zeroes the copy's ID before saving it, so the source sale's ID is
    /// not carried over. If DeepCopy returns an ISale that is not a Sale, the as cast yields null
    /// and null is passed to SaveAsync.
    /// </summary>
    public static async Task<FensatixResponse> RaiseNew(ISale sale)
    {
        var clone = sale.DeepCopy();
        clone.ID = 0;
        return await new SaleSqlRepository().SaveAsync((clone as Sale)!);
    }

}
