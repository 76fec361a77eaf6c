/*
 * Lists, restores and permanently deletes returns-in transactions kept in the backupschema tables.
 * Restoring copies the header and its lines back into the live returnsin and returnsinline tables,
 * then removes the backup rows, all in one SQL transaction. Permanent deletion needs the Super
 * role; it writes a deathregister row and then removes the backup rows in the same transaction.
 * Listing reads every backup header, then every backup line, and attaches each line to its header
 * by txid. Client, location and item objects come from the AllById lookups of other repositories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Linq;
using Fensatix.Core;
using Fensatix.Core.MyBin;
using MyBin = Fensatix.Core.MyBin;
using System.Threading;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory;

public class DeletedReturnsInSqlRepository {
   public static async Task<FensatixResponse> RestoreAsync (int id) {
      // The connection and command are disposed when the method returns, including the early
      // failure return.
      await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString); await using
         SqlCommand command = newcon.CreateCommand();
      await newcon.OpenAsync();
      // Every statement below runs on this one transaction, so the copy and the delete are
      // committed together.
      SqlTransaction transaction = newcon.BeginTransaction();
      command.Transaction = transaction;
      // The single @id parameter is reused by every statement that follows; only CommandText
      // changes between them.
      command.Parameters.AddWithValue("@id", id);
      // identity_insert lets the restored header keep its original id, so the backed-up lines,
      // whose txid equals that id, still point to it. It is switched off again within the same
      // batch.
      command.CommandText =
         @"set identity_insert returnsin on;
                INSERT INTO returnsin (id, created, userass, sessionID, locationid, transactiondate, note, discount, othercharges, 
                total, amountpaid, salesid, custid, refundstatus)
                select id, created, userass, sessionID, locationid, transactiondate, note, discount, othercharges, 
                total, amountpaid, salesid, custid, refundstatus from backupschema.returnsin where id = @id;
                set identity_insert returnsin off;";
      await command.ExecuteNonQueryAsync();
      command.CommandText = @"INSERT INTO returnsinline (txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice)
                select txid, itmid, qty, unitcost, discounttype, discountvalue, unitprice from backupschema.returnsinline where txid = @id";
      await command.ExecuteNonQueryAsync();
      // Backup lines are deleted before their backup header.
      command.CommandText = "delete from backupschema.returnsinline where txid = @id";
      await command.ExecuteNonQueryAsync();
      command.CommandText = @"delete from backupschema.returnsin where id = @id";
      // Only this last statement is wrapped in a try. On a SqlException the transaction is rolled
      // back and the server's message is returned after "Failure; ".
      try { await command.ExecuteNonQueryAsync(); } catch (SqlException ex) {
         transaction.Rollback();
         return new FensatixResponse(false, "Failure; " + ex.Message);
      }
      transaction.Commit();
      return new FensatixResponse(true, "Success");
   }

   public static async Task<FensatixResponse> DeleteAsync(MyBin.DeletedReturnsIn returnsIn) {
      // Unless the current principal is in the Super role, the method fails before opening a
      // connection. A null principal yields null, which is not true, so it also fails.
      if (Thread.CurrentPrincipal?.IsInRole("Super") != true) {
         return new FensatixResponse(false, "Authorization Failed");
      }
      await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString); await using SqlCommand command = newcon.CreateCommand();
      await newcon.OpenAsync();
      SqlTransaction transaction = newcon.BeginTransaction();
      command.Transaction = transaction;
      command.Parameters.AddWithValue("@transactiontype", returnsIn.TypeName);
      command.Parameters.AddWithValue("@id", returnsIn.ID);
      // The party and both users are stored by name, taken from Party.Name, DeletedByName and the
      // current session's host user.
      command.Parameters.AddWithValue("@party", returnsIn.Party.Name);
      command.Parameters.AddWithValue("@totalamount", returnsIn.TotalAmount);
      command.Parameters.AddWithValue("@initiallydeletedby", returnsIn.DeletedByName);
      command.Parameters.AddWithValue("@permanentlydeletedby", ActivitySession.CurrentSession.HostUser.Name);
      command.Parameters.AddWithValue("@initiallydeletedon", returnsIn.DeletedOn);
      // The register row is written inside the transaction, so it is committed only together with
      // the backup deletions that follow.
      command.CommandText = @"INSERT INTO deathregister ( transactiontype, id, party, totalamount, initiallydeletedby, 
                permanentlydeletedby, initiallydeletedon) VALUES 
                ( @transactiontype, @id, @party, @totalamount, @initiallydeletedby, @permanentlydeletedby, 
                @initiallydeletedon)";
      await command.ExecuteNonQueryAsync();
      command.CommandText = "delete from backupschema.returnsinline where txid = @id";
      await command.ExecuteNonQueryAsync();
      command.CommandText = @"delete from backupschema.returnsin where id = @id";
      try { await command.ExecuteNonQueryAsync(); } catch (SqlException ex) {
         transaction.Rollback();
         return new FensatixResponse(false, "Failure; " + ex.Message);
      }
      transaction.Commit();
      return new FensatixResponse(true, "Success");
   }

   public static async Task<List<DeletedReturnsIn>> GetAllAsync() {
      // The header query does not read the total column.
      await using (SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString)) {
            await newcon.OpenAsync();
            SqlCommand command = newcon.CreateCommand();
            List<MyBin.DeletedReturnsIn> records = new List<MyBin.DeletedReturnsIn>();
            command.CommandText = @"SELECT id, created, userass, sessionID, locationid, transactiondate, note, discount, othercharges,
amountpaid, salesid, custid, refundstatus, backupdate, deletedbyname, deletedbyid FROM backupschema.returnsin";
            SqlDataReader rd = await command.ExecuteReaderAsync();
            // When the table has no rows, an empty list is returned and the line query is skipped.
            if (!rd.HasRows) return  new List<MyBin.DeletedReturnsIn>();
            while (await rd.ReadAsync()) {
               // The custid and locationid values must exist as keys in the lookups. A null
               // salesid becomes ReferenceSale 0, and a null note stays null.
               records.Add(new MyBin.DeletedReturnsIn(ClientSqlRepository.AllById[rd.GetInt32("custid")], rd.GetInt32("userass"),
                  BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")], rd.GetString("deletedbyname"),
                  rd.GetInt32("deletedbyid"), rd.GetDateTime("backupdate")) {
                  TransactionDate = rd.GetDateTime("transactiondate"), Created = rd.GetDateTime("created"),
                  sessionID = rd.GetInt32("sessionID"), ReferenceSale = rd["salesid"] is DBNull ? 0 : rd.GetInt32("salesid"),
                  Note = rd["note"] is DBNull ? null : rd.GetString("note"), AmountPaid = rd.GetDecimal("amountpaid"),
                  Discount = rd.GetDecimal("discount"), OtherCharges = rd.GetDecimal("othercharges"), Status = (RefundStatus)rd.GetInt32("refundstatus"),
                  ID = rd.GetInt32("id")                  
               });
            }
            // The first reader is closed before the same command runs the line query.
            await rd.CloseAsync();
            command.CommandText = @"select txid, itmid, qty, unitcost, unitprice, discounttype, discountvalue 
from backupschema.returnsinline";
            SqlDataReader rd2 = await command.ExecuteReaderAsync();
            while (await rd2.ReadAsync()) {
               // Each line is added to the header whose ID equals its txid. First throws if no
               // header read above has that ID.
               records.Where(x => x.ID == rd2.GetInt32("txid")).First().CartItems.Add(new CartItem(InventorySqlRepository.AllById[rd2.GetInt32("itmid")],
                  rd2.GetDecimal("qty"), (DiscountType)rd2.GetInt32("discounttype"), rd2.GetDecimal("discountvalue"))
                  { UnitPrice = rd2.GetDecimal("unitprice"), UnitCost = rd2.GetDecimal("unitcost") });
            }
            await rd2.CloseAsync();
            return records;
      }
   }
}
