/*
 * Moves soft-deleted purchase orders between a backup schema and the live tables. Restoring copies
 * an order and its lines back into the live tables and then deletes the backups. Permanent
 * deletion writes a row to a death register and then deletes the backups. Listing reads every
 * backed-up order together with its lines. Each write method opens its own connection and runs all
 * its statements inside one transaction on a single command, reusing the same @id parameter.
 * Listing resolves suppliers, locations and items through the AllById lookups on the other
 * repositories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.Core.MyBin;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;


namespace Fensatix.DataAccess.Transactions.Inventory
{
    public class DeletedPurchaseOrderSqlRepository
    {
        public async static Task<FensatixResponse> RestoreAsync(int id)
        {
            using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
            await newcon.OpenAsync();
            using SqlCommand command = newcon.CreateCommand();
            SqlTransaction transaction = newcon.BeginTransaction();
            // SqlClient requires every command on a connection with a pending transaction to carry
            // that transaction, so each later statement on this command runs inside it.
            command.Transaction = transaction;
            // Copy the order from the backup table back into the live table
            command.Parameters.AddWithValue("@id", id);
            // Turning identity_insert on lets the original id go back into the identity column, so
            // restored lines whose txid equals that id still point at their order. It is switched
            // off again within the same batch.
            command.CommandText = @"set identity_insert purchaseorder on;
                INSERT INTO purchaseorder (id, total, transactiondate, duedate, created, userass, 
                sessionID, locationID, supplierid, orderstatus) select id, total, transactiondate, duedate, created, 
                userass, sessionID, locationID, supplierid, orderstatus from backupschema.purchaseorder where id = @id;
                set identity_insert purchaseorder off;";
            await command.ExecuteNonQueryAsync();

            // Copy the order lines from the backup table back into the live table
            command.CommandText = @"insert into purchaseorderline (txid, itmid, qty, unitcost, unitprice)
                SELECT txid, itmid, qty, unitcost, unitprice from backupschema.purchaseorderline where txid = @id";
            // Lines are copied after the order header and deleted before it, so the header is the
            // first row restored and the last row removed.
            await command.ExecuteNonQueryAsync();

            // Remove the backed-up order lines
            command.CommandText = "delete from backupschema.purchaseorderline where txid = @id";
            await command.ExecuteNonQueryAsync();

            // Remove the backed-up order
            command.CommandText = "delete from backupschema.purchaseorder where id = @id";
            // Only the final delete is wrapped in this try block. On a SqlException the rollback
            // undoes the earlier copies and deletes as well, and the caller receives "Failure; "
            // followed by the server message.
            try
            {
                await command.ExecuteNonQueryAsync();
            }
            catch (SqlException ex)
            {
                transaction.Rollback();
                return new FensatixResponse(false, "Failure; " + ex.Message);

            }

            // The commit makes the two copies and the two deletes permanent together.
            transaction.Commit();
            return new FensatixResponse(true, "Success");
        }

        public async static Task<FensatixResponse> DeleteAsync(DeletedPurchaseOrder order)
        {
            // Only principals in the role whose name Enum.GetName produces for
            // AvailableRoles.Super may delete permanently. A missing principal is refused the same
            // way as a principal without that role.
            if(Thread.CurrentPrincipal == null || !Thread.CurrentPrincipal.IsInRole(Enum.GetName(typeof(AvailableRoles), AvailableRoles.Super)))
            {
                return new FensatixResponse(false, "Authorization Failed");
            }

            using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
            await newcon.OpenAsync();
            using SqlCommand command = newcon.CreateCommand();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            // save a record in the death register
            command.Parameters.AddWithValue("@transactiontype", order.TypeName);
            command.Parameters.AddWithValue("@id", order.ID);
            command.Parameters.AddWithValue("@party", order.Party.Name);
            command.Parameters.AddWithValue("@totalamount", order.TotalAmount);
            command.Parameters.AddWithValue("@initiallydeletedby", order.DeletedByName);
            // The person who deleted the order initially comes from the order itself. The person
            // deleting it permanently is the host user of the current activity session.
            command.Parameters.AddWithValue("@permanentlydeletedby", ActivitySession.CurrentSession.HostUser.Name);
            command.Parameters.AddWithValue("@initiallydeletedon", order.DeletedOn);



            command.CommandText = @"INSERT INTO deathregister ( transactiontype, id, party, totalamount, initiallydeletedby, 
                permanentlydeletedby, initiallydeletedon) VALUES 
                ( @transactiontype, @id, @party, @totalamount, @initiallydeletedby, @permanentlydeletedby, 
                @initiallydeletedon)";

            // The register row is written inside the same transaction as the deletes, so a
            // rollback below also removes it.
            await command.ExecuteNonQueryAsync();

            command.CommandText = "delete from backupschema.purchaseorderline where txid = @id";
            await command.ExecuteNonQueryAsync();

            command.CommandText = "delete from backupschema.purchaseorder where id = @id";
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
            // On success the message is "True", not "Success" as in RestoreAsync.
            return new FensatixResponse(true, "True");
        }

        public async static Task<List<DeletedPurchaseOrder>> GetAllAsync()
        {
            using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
            await newcon.OpenAsync();
            using SqlCommand command = newcon.CreateCommand();
            List<DeletedPurchaseOrder> list = new List<DeletedPurchaseOrder>();
            // Both queries run one after the other on the same command and connection. The first
            // reader is closed before the second opens, because by default a connection allows
            // only one open reader.
            command.CommandText = @"SELECT id, created, userass, sessionID, locationid, transactiondate, 
supplierid, duedate, orderstatus, backupdate, 
                    deletedbyname, deletedbyid FROM backupschema.purchaseorder";
            using SqlDataReader rd = await command.ExecuteReaderAsync();
            // With no backed-up orders the method returns an empty list and skips the line query.
            if (!rd.HasRows) return [];

            while (await rd.ReadAsync())
            {
                DeletedPurchaseOrder order = new DeletedPurchaseOrder(SupplierSqlRepository.AllById[rd.GetInt32("supplierid")], rd.GetInt32("userass"), BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")],
                rd.GetString("deletedbyname"), rd.GetInt32("deletedbyid"), rd.GetDateTime("backupdate"))
                {
                    Created = rd.GetDateTime("created"),
                    sessionID = rd.GetInt32("sessionID"),
                    TransactionDate = rd.GetDateTime("transactiondate"),
                    DueDate = rd.GetDateTime("duedate"),
                    Status = (OrderStatus)rd.GetInt32("orderstatus"),
                    ID = rd.GetInt32("id")
                };

                list.Add(order);
            }

            await rd.CloseAsync();

            command.CommandText = @"select txid, itmid, qty, unitcost, unitprice 
                    from backupschema.purchaseorderline";

            using SqlDataReader rd2 = await command.ExecuteReaderAsync();
            while (await rd2.ReadAsync())
            {
                // Each line is built with an Amount discount of zero. Its unit price and cost are
                // then overwritten with the values stored in the backup.
                CartItem item = new CartItem(InventorySqlRepository.AllById[rd2.GetInt32("itmid")], rd2.GetDecimal("qty"), DiscountType.Amount, decimal.Zero)
                {
                    UnitPrice = rd2.GetDecimal("unitprice"),
                    UnitCost = rd2.GetDecimal("unitcost")
                };

                // Each line is added to the order whose ID equals its txid, found by a linear
                // scan. For example, a line with txid 7 joins the order with ID 7. First throws if
                // no listed order has that ID.
                list.Where(x => x.ID == rd2.GetInt32("txid")).First().CartItems.Add(item);
            }

            await rd2.CloseAsync();

            // The orders come back in reader order, each carrying all of its backed-up lines.
            return list;
        }
    }
}
