/*
 * Restores, permanently removes or lists soft-deleted return-out transactions whose header and
 * line rows sit in backupschema copies of the returnsout and returnsoutline tables. Each method
 * opens its own connection. RestoreAsync and DeleteAsync run every statement through one command
 * inside one transaction, swapping CommandText while the bound parameters stay the same.
 * RestoreAsync copies rows back to the live tables before clearing the backups. DeleteAsync writes
 * an audit row to deathregister before clearing them. GetAllAsync loads all headers first and then
 * attaches line items to them by id.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.Core.MyBin;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

public class DeletedReturnsOutSqlRepository
{
    /// <summary>
    /// Moves one backed-up transaction back into the live tables. Its header is inserted with its
    /// original id so that its lines, keyed by txid, still point to it; for id 42, the lines with
    /// txid 42 follow the header with id 42.
    /// </summary>
    public static async Task<FensatixResponse> RestoreAsync(int id)
    {
        await using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using (SqlCommand command = newcon.CreateCommand())
            {
                // The transaction is begun after opening and set on the command before any
                // statement runs, so every statement below commits or rolls back together.
                await newcon.OpenAsync();
                SqlTransaction transaction = newcon.BeginTransaction();
                command.Transaction = transaction;
                command.Parameters.AddWithValue("@id", id);

                // An explicit id can only go into the identity column while identity_insert is on.
                // It is switched off again in the same batch, so later inserts get generated ids.
                command.CommandText = @"set identity_insert returnsout on;
                INSERT INTO returnsout (id, created, userass, sessionID, locationid, 
                transactiondate, note, total, purchaseid, suppid, refundstatus) select id, created, userass, sessionID, locationid, 
                transactiondate, note, total, purchaseid, suppid, refundstatus from backupschema.returnsout where id = @id;
                set identity_insert returnsout off;";
                await command.ExecuteNonQueryAsync();

                command.CommandText = @"insert into returnsoutline (txid, itmid, qty, unitcost, discounttype, 
                discountvalue, unitprice) select txid, itmid, qty, unitcost, discounttype, 
                discountvalue, unitprice from backupschema.returnsoutline where txid = @id";
                await command.ExecuteNonQueryAsync();

                // Backup line rows are removed before their header, the reverse of the insert
                // order above.
                command.CommandText = @"delete from backupschema.returnsoutline where txid = @id";
                await command.ExecuteNonQueryAsync();

                command.CommandText = @"delete from backupschema.returnsout where id = @id";
                // A SqlException from this final delete rolls back the whole transaction,
                // including the restore inserts. A failure response carrying the server message is
                // then returned instead of an exception.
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
        }
    }

    /// <summary>
    /// Refuses with a failure response, before any database work, unless the current thread
    /// principal exists and is in the "Super" role. Otherwise it records who deleted the
    /// transaction at first and who removes it now, then erases the backup rows.
    /// </summary>
    public static async Task<FensatixResponse> DeleteAsync(DeletedReturnsOut returnsOut)
    {
        if (Thread.CurrentPrincipal == null || !Thread.CurrentPrincipal.IsInRole("Super"))
        {
            return new FensatixResponse(false, "Authorization Failed");
        }

        await using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using (SqlCommand command = newcon.CreateCommand())
            {
                await newcon.OpenAsync();
                SqlTransaction transaction = newcon.BeginTransaction();
                command.Transaction = transaction;
                // These parameters are bound once and used by the audit insert; the deletes below
                // reuse only @id.
                command.Parameters.AddWithValue("@transactiontype", returnsOut.TypeName);
                command.Parameters.AddWithValue("@id", returnsOut.ID);
                command.Parameters.AddWithValue("@party", returnsOut.Party.Name);
                command.Parameters.AddWithValue("@totalamount", returnsOut.TotalAmount);
                command.Parameters.AddWithValue("@initiallydeletedby", returnsOut.DeletedByName);
                // The permanent deleter is taken from the current session's host user, not from
                // the passed object.
                command.Parameters.AddWithValue("@permanentlydeletedby", ActivitySession.CurrentSession.HostUser.Name);
                command.Parameters.AddWithValue("@initiallydeletedon", returnsOut.DeletedOn);

                command.CommandText = @"INSERT INTO deathregister ( transactiontype, id, party, totalamount, initiallydeletedby, 
                permanentlydeletedby, initiallydeletedon) VALUES 
                ( @transactiontype, @id, @party, @totalamount, @initiallydeletedby, @permanentlydeletedby, 
                @initiallydeletedon)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = @"delete from backupschema.returnsoutline where txid = @id";
                await command.ExecuteNonQueryAsync();

                command.CommandText = @"delete from backupschema.returnsout where id = @id";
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
        }
    }

    /// <summary>
    /// Builds DeletedReturnsOut objects from every backed-up header and fills each CartItems list
    /// from the backed-up lines. Suppliers, locations and items are looked up in the AllById
    /// dictionaries, so a key missing there makes the lookup throw.
    /// </summary>
    public static async Task<List<DeletedReturnsOut>> GetAllAsync()
    {
        await using (var newcon = new SqlConnection(FensatixSettings.ConnectionString))
        {
            await using (SqlCommand command = newcon.CreateCommand())
            {
                await newcon.OpenAsync();
                var list = new List<DeletedReturnsOut>();

                command.CommandText = @"SELECT id, created, userass, sessionID, locationid, transactiondate, note, 
                purchaseid, suppid, refundstatus, backupdate, deletedbyname, deletedbyid FROM backupschema.returnsout";
                await using (SqlDataReader rd = await command.ExecuteReaderAsync())
                {
                    // With no rows the loop is skipped and the list stays empty. The later line
                    // query then has no header to attach to.
                    if (rd.HasRows)
                    {
                        while (await rd.ReadAsync())
                        {
                            DeletedReturnsOut ro = new DeletedReturnsOut(
                                SupplierSqlRepository.AllById[rd.GetInt32("suppid")],
                                rd.GetInt32("userass"),
                                BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")],
                                rd.GetString("deletedbyname"),
                                rd.GetInt32("deletedbyid"),
                                rd.GetDateTime("backupdate")
                                )
                            {
                                TransactionDate = rd.GetDateTime("transactiondate"),
                                Created = rd.GetDateTime("created"),                                
                                sessionID = rd.GetInt32("sessionID"),
                                Status = (RefundStatus)rd.GetInt32("refundstatus"),
                                Note = rd["note"] is System.DBNull ? null : rd.GetString("note"),
                                ReferencePurchase = rd["purchaseid"] is System.DBNull ? 0 : rd.GetInt32("purchaseid"),
                                ID = rd.GetInt32("id")
                            };

                            list.Add(ro);
                        }
                    }
                    // The first reader must be closed before the same command runs a second query
                    // on this connection.
                    await rd.CloseAsync();
                }

                command.CommandText = $@"select txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue 
                    from backupschema.returnsoutline";
                await using (SqlDataReader rd2 = await command.ExecuteReaderAsync())
                {
                    while (await rd2.ReadAsync())
                    {
                        CartItem ci = new CartItem(InventorySqlRepository.AllById[rd2.GetInt32("itmid")],
                                rd2.GetDecimal("qty"),
                                (DiscountType)rd2.GetInt32("discounttype"),
                                rd2.GetDecimal("discountvalue"))
                        {
                            UnitPrice = rd2.GetDecimal("unitprice"),
                            UnitCost = rd2.GetDecimal("unitcost")
                        };

                        // Each line goes to the header whose ID equals its txid; a line with txid
                        // 7 joins header 7's CartItems. First throws if no loaded header has that
                        // id.
                        list.Where(x => x.ID == rd2.GetInt32("txid")).First().CartItems.Add(ci);
                    }

                    await rd2.CloseAsync();
                }

                return list;
            }
        }
    }
}
