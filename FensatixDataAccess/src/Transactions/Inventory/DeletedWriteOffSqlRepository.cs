/*
 * Manages soft-deleted write-offs held in a backup schema. RestoreAsync copies a write-off header
 * and its lines from backupschema back into the live writeoff tables, then removes the backup
 * copies. DeleteAsync records a permanent deletion in deathregister and removes the backup copies.
 * GetAllAsync loads every backed-up write-off with its lines. Each mutating method runs all its
 * statements through one command inside a single SqlTransaction, and commits only after the final
 * delete succeeds.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using Fensatix.Core;
using Fensatix.Core.MyBin;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

public class DeletedWriteOffSqlRepository
{
    /// <summary>
    /// Restores write-off id from the backup schema; the response holds true with "Success" after
    /// commit, or false with the SQL error text when the final delete throws.
    /// </summary>
    public static async Task<FensatixResponse> RestoreAsync(int id)
    {
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        // All four statements share this transaction, so rolling back after the final delete also
        // undoes the restored header and lines.
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        // This single @id parameter serves every statement below, because only CommandText changes
        // between executions.
        command.Parameters.AddWithValue("@id", id);
        // identity_insert is turned on so the restored row keeps its original id, which the
        // backed-up lines still reference through txid; the same batch turns it off again.
        command.CommandText = @"set identity_insert writeoff on;
                INSERT INTO writeoff (id, created, userass, sessionID, locationid, 
                transactiondate, total, explanation, expenseid, writeoffstatus) select id, created, userass, 
                sessionID, locationid, transactiondate, total, explanation, expenseid, writeoffstatus 
                from backupschema.writeoff where id = @id;
                set identity_insert writeoff off";
        await command.ExecuteNonQueryAsync();
        command.CommandText = @"insert into writeoffline (txid, itmid, qty, unitcost, unitprice) 
                select txid, itmid, qty, unitcost, unitprice from backupschema.writeoffline where txid = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "delete from backupschema.writeoffline where txid = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "delete from backupschema.writeoff where id = @id";
        try
        {
            await command.ExecuteNonQueryAsync();
        }
        catch (SqlException ex)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; " + ex.Message);
        }
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Permanently discards a backed-up write-off; unless the current principal is in the Super
    /// role, nothing is touched and a failed response is returned.
    /// </summary>
    public static async Task<FensatixResponse> DeleteAsync(DeletedWriteOff writeOff)
    {
        if (System.Threading.Thread.CurrentPrincipal == null || !System.Threading.Thread.CurrentPrincipal.IsInRole("Super"))
            return new FensatixResponse(false, "Authorization Failed");
        await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
        await using SqlCommand command = newcon.CreateCommand();
        await newcon.OpenAsync();
        SqlTransaction transaction = newcon.BeginTransaction();
        command.Transaction = transaction;
        command.Parameters.AddWithValue("@transactiontype", writeOff.TypeName);
        command.Parameters.AddWithValue("@id", writeOff.ID);
        command.Parameters.AddWithValue("@party", writeOff.Party.Name);
        command.Parameters.AddWithValue("@totalamount", writeOff.TotalAmount);
        command.Parameters.AddWithValue("@initiallydeletedby", writeOff.DeletedByName);
        // The permanent deleter is the host user of the current activity session, while the
        // initial deleter and deletion date come from the backed-up record.
        command.Parameters.AddWithValue("@permanentlydeletedby", ActivitySession.CurrentSession.HostUser.Name);
        command.Parameters.AddWithValue("@initiallydeletedon", writeOff.DeletedOn);
        // The audit row is written inside the transaction, so it disappears too if the final
        // delete is rolled back.
        command.CommandText = @"INSERT INTO deathregister ( transactiontype, id, party, totalamount, initiallydeletedby, 
                permanentlydeletedby, initiallydeletedon) VALUES 
                ( @transactiontype, @id, @party, @totalamount, @initiallydeletedby, @permanentlydeletedby, 
                @initiallydeletedon)";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "delete from backupschema.writeoffline where txid = @id";
        await command.ExecuteNonQueryAsync();
        command.CommandText = "delete from backupschema.writeoff where id = @id";
        try
        {
            await command.ExecuteNonQueryAsync();
        }
        catch (SqlException ex)
        {
            transaction.Rollback();
            return new FensatixResponse(false, "Failure; " + ex.Message);
        }
        transaction.Commit();
        return new FensatixResponse(true, "Success");
    }

    /// <summary>
    /// Returns an empty list when the backup header table has no rows; otherwise it returns every
    /// header, with cart items filled from the backup line table.
    /// </summary>
    public async static Task<List<DeletedWriteOff>> GetAllAsync()
    {
        List<DeletedWriteOff> myReturn;
        await using (SqlConnection newcon = new(FensatixSettings.ConnectionString))
        {
            await newcon.OpenAsync();

            SqlCommand command = newcon.CreateCommand();
            command.CommandText = @"SELECT id, created, userass, sessionID, locationid, transactiondate, 
                    explanation, expenseid, writeoffstatus, backupdate, deletedbyname, deletedbyid FROM backupschema.writeoff";
            SqlDataReader rd = await command.ExecuteReaderAsync();
            if (rd.HasRows)
            {
                myReturn = [];
                while (await rd.ReadAsync())
                {
                    // Expense and location ids are resolved through their repositories' AllById
                    // lookups instead of a join.
                    myReturn.Add(new DeletedWriteOff(ExpenseSqlRepository.AllById[rd.GetInt32("expenseid")],
                        rd.GetInt32("userass"),
                    BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")],
                    rd.GetString("deletedbyname"),
                    rd.GetInt32("deletedbyid"),
                    rd.GetDateTime("backupdate"))
                    {
                        Created = rd.GetDateTime("created"),
                        TransactionDate = rd.GetDateTime("transactiondate"),
                        sessionID = rd.GetInt32("sessionID"),
                        Explanation = rd["explanation"] is DBNull ? string.Empty : rd.GetString("explanation"),
                        Status = (RefundStatus)rd.GetInt32("writeoffstatus"),
                        ID = rd.GetInt32("id")
                    });

                }
                // The first reader must be closed before the same command runs the second query.
                await rd.CloseAsync();
            }
            else
                return [];

            command.CommandText = @"SELECT txid, itmid, qty, unitcost, unitprice FROM backupschema.writeoffline";
            SqlDataReader rd2 = await command.ExecuteReaderAsync();
            while (await rd2.ReadAsync())
                myReturn.Where(x => x.ID == rd2.GetInt32("txid")).First().CartItems.Add(new CartItem(InventorySqlRepository.AllById[rd2.GetInt32("itmid")],
                    rd2.GetDecimal("qty"))
                {
                    UnitPrice = rd2.GetDecimal("unitprice"),
                    UnitCost = rd2.GetDecimal("unitcost")
                });
            await rd2.CloseAsync();
        }
        return myReturn;
    }
}
