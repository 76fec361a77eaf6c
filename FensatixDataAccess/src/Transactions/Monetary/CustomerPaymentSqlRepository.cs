/*
 * Stores, reverses and reads customer payments in the payment table, keeping the customer balance,
 * the cash account balance and any linked returns record in step. SaveAsync and DeleteAsync each
 * run all their statements on one connection inside one transaction, reusing a single command
 * whose parameter list grows as each step adds values. DeleteAsync undoes the amounts SaveAsync
 * applied and copies the row to backupschema.payment before removing it. Both also move the cached
 * ClientSqlRepository and CashAccountSqlRepository balances, so the in-memory figures follow the
 * database. RetrieveAsync and GetManyAsync rebuild payments from rows, resolving customer, cash
 * account and location from those caches and loading any linked returns record with its own query.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Transactions.Inventory;

namespace Fensatix.DataAccess.Transactions.Monetary
{
    public class CustomerPaymentSqlRepository : ITransactionRepository<CustomerPayment>
    {
        /// <summary>
        /// Loads one payment by key. An id of zero throws before any connection is opened, and a
        /// key with no row throws too, so a normal call does not return null. Column ordinals
        /// follow the select list: 0 acctid, 1 explanation, 2 custid, 4 amount, 5 created, 6
        /// userass, 7 returnid, 8 locationID.
        /// </summary>
        public static async Task<CustomerPayment?> RetrieveAsync(int id)
        {


            if (id == 0)
            {
                throw new ArgumentNullException(@"A valid ID is required!");
            }

            CustomerPayment customerPayment = null;

            using var newcon = new SqlConnection(FensatixSettings.ConnectionString);

            using (var command = newcon.CreateCommand())
            {
                await newcon.OpenAsync();
                command.CommandText =
                    @"select acctid, explanation, custid, purchid, amount, created, userass, returnid, locationID from payment
                    where id = @par1";
                command.Parameters.AddWithValue(@"@par1", id);
                var reader = await command.ExecuteReaderAsync();

                if (reader.HasRows is false)
                {
                    throw new Exception("Item not Found in Db");
                }
                while (await reader.ReadAsync())
                {
                   var userAssID = reader.GetInt32(6);
                   var client = ClientSqlRepository.AllById[reader.GetInt32(2)];
                   var cashAccount = CashAccountSqlRepository.AllById[reader.GetInt32(0)];
                   var businesslocation = BusinessLocationSqlRepository.AllById[reader.GetInt32(8)];
                   // A NULL returnid means the payment is not tied to a returns record; otherwise
                   // that record is fetched with a separate call for this row.
                   var returnsIn = reader[7] is DBNull ? null : await ReturnsInSqlRepository.RetrieveAsync(reader.GetInt32(7));

                    // The payment is built with the "Reprint" label, unlike the "Original" label
                    // that GetManyAsync uses. Transaction date and session are not selected by
                    // this query, so they stay as the constructor leaves them.
                    customerPayment = new CustomerPayment(userAssID, client, cashAccount, businesslocation,
                       returnsIn, reader.GetDecimal(4), "Reprint");

                    customerPayment.Explanation = reader[1] is System.DBNull ? null :
                        reader.GetString(1);
                    customerPayment.Created = reader.GetDateTime(5);
                    customerPayment.ID = id;
                    // Only this method sets TypeInfo; payments from GetManyAsync keep whatever the
                    // constructor gives them.
                    customerPayment.TypeInfo = new TransactionTypeInfo("Customer Payment", "Payment", "PAY");

                }

                await reader.CloseAsync();
                return customerPayment;
            };

        }
        /// <summary>
        /// Reverses a saved payment. For a payment of 50, the customer balance goes from 200 to
        /// 150, the cash account from 1000 to 1050, and a linked returns record has its amountpaid
        /// lowered by 50 with refundstatus reset to 0. Every database change commits or rolls back
        /// together.
        /// </summary>
        public async Task<FensatixResponse> DeleteAsync(CustomerPayment payment)
        {

            if (payment.ID == 0)
            {
                return new FensatixResponse(false, "A valid ID is required!");
            }
            using var newcon = new SqlConnection(FensatixSettings.ConnectionString);

            using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            using var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            command.Parameters.AddWithValue("@id", payment.ID);
            // With no linked returns record, @par2 is NULL, and "where id = @par2" matches no row
            // because a comparison with NULL is never true in SQL, so the first update changes
            // nothing.
            command.Parameters.AddWithValue("@par2", payment.AssociatedReturnsIn == null ? DBNull.Value : payment.AssociatedReturnsIn.ID);
            command.Parameters.AddWithValue("@par3", payment.TotalAmount);
            command.Parameters.AddWithValue("@custid", payment.Customer.ID);

            command.CommandText = @"update returnsin set amountpaid = amountpaid - @par3, refundstatus = 0 where id = @par2";

            await command.ExecuteNonQueryAsync();


            // @balance holds the same amount as @par3. Parameters stay on the command once added,
            // so each later statement can use any value added before it.
            command.Parameters.AddWithValue("@balance", payment.TotalAmount);

            command.CommandText = @"Update customer set lastvisit = getdate(), currentbalance = currentbalance - @balance where person_id = @custid";

            await command.ExecuteNonQueryAsync();

            // The save took the amount from the cash account, so it goes back in.
            command.Parameters.AddWithValue("@acctid", payment.Account.ID);
            command.CommandText = @"Update cashacct set currentbalance = currentbalance + @balance where id = @acctid";
            await command.ExecuteNonQueryAsync();

            // The deleting user is recorded twice: by the thread principal's name, or an empty
            // string when there is none, and by the current session's host user ID.
            command.Parameters.AddWithValue("@deletedbyname", Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty);
            command.Parameters.AddWithValue("@deletedbyid", ActivitySession.CurrentSession.HostUser.ID);

            command.CommandText = @"INSERT INTO backupschema.payment (id, transactiondate, created, userass, amount, sessionID, locationid, custid, 
                acctid, explanation, returnid, deletedbyname, deletedbyid) select id, transactiondate, created, userass, amount, sessionID, locationid, custid, 
                acctid, explanation, returnid, @deletedbyname, @deletedbyid from payment where id = @id";

            // No row copied means the payment is no longer stored, so nothing is reversed.
            if (await command.ExecuteNonQueryAsync() != 1)
            {
                // Rolling back here also undoes the three balance updates that already ran in this
                // transaction.
                await transaction.RollbackAsync();
                return new FensatixResponse(false, "Failure; Payment not Found");
            }

            // The caches are changed before the commit, so if the transaction later rolls back the
            // cached balances no longer match the database.
            ClientSqlRepository.AllById[payment.Customer.ID].CurrentBalance -= payment.TotalAmount;
            CashAccountSqlRepository.AllById[payment.Account.ID].CurrentBalance += payment.TotalAmount;

            command.CommandText = @"delete from payment where id = @id";
            try
            {
                await command.ExecuteNonQueryAsync();

            }
            catch (SqlException ex)
            {
                // A failing delete rolls back the backup copy and the balance updates, and the
                // error text is returned rather than thrown.
                await transaction.RollbackAsync();
                return new FensatixResponse(false, $"Failure; {ex.Message}");
            }

            transaction.Commit();
            return FensatixResponse.Success;

        }
        /// <summary>
        /// Records a new payment. A zero total is rejected, but negative totals pass. The
        /// returns-balance check and the later returns update both read the in-memory returns
        /// object, so the caller must apply the payment to it first. For a payment of 50, the
        /// customer balance goes from 200 to 250 and the cash account from 1000 to 950.
        /// </summary>
        public async Task<FensatixResponse> SaveAsync(CustomerPayment payment)
        {
            if (payment.TotalAmount == 0)
            {
                return new FensatixResponse(false, "Total Cannot Be Zero!");
            }
            if (payment.AssociatedReturnsIn is not null)
            {
                if (payment.AssociatedReturnsIn.Balance < 0)
                {
                    return new FensatixResponse(false, "Balance on Associated Returns Cannot be Made Negative!");
                }
            }

            using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            using var command = newcon.CreateCommand();
            await newcon.OpenAsync();
            using var transaction = newcon.BeginTransaction();
            command.Transaction = transaction;

            command.Parameters.AddWithValue("@acctid", payment.Account.ID);
            command.Parameters.AddWithValue("@explanation",
                payment.Explanation is null ? DBNull.Value : payment.Explanation);
            command.Parameters.AddWithValue("@custid", payment.Customer.ID);
            command.Parameters.AddWithValue("@returnid", payment.AssociatedReturnsIn is null ?
                DBNull.Value : payment.AssociatedReturnsIn.ID);
            command.Parameters.AddWithValue("@amount", payment.TotalAmount);
            command.Parameters.AddWithValue("@userass", payment.AssociatedUser);
            command.Parameters.AddWithValue("@sessionID", payment.sessionID);
            command.Parameters.AddWithValue("@transactiondate", payment.TransactionDate);
            command.Parameters.AddWithValue("@locationid", payment.Location.ID);

            command.CommandText = @"insert into payment(acctid, explanation, custid, 
                    returnid, amount, userass, sessionID, transactiondate, locationid) 
                    output inserted.id, inserted.created values (@acctid, @explanation, @custid, 
                    @returnid, @amount, @userass, @sessionID, @transactiondate, @locationid)";

            // The output clause returns the generated id and the database-set created time as one
            // row, and both are copied onto the payment.
            using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                payment.ID = reader.GetInt32(0);
                payment.Created = reader.GetDateTime(1);
            }
            // The reader is closed before the same command runs again. A connection carries one
            // open reader at a time unless multiple active result sets are enabled.
            await reader.CloseAsync();


            // AmountPaid and Status are written exactly as they stand on the returns object, not
            // computed in SQL. With no returns record, all three values are NULL, and the where
            // clause on @par17 matches no row.
            command.Parameters.AddWithValue("@par15", payment.AssociatedReturnsIn is null ? DBNull.Value : payment.AssociatedReturnsIn.AmountPaid);
            command.Parameters.AddWithValue("@par18", payment.AssociatedReturnsIn is null ? DBNull.Value : payment.AssociatedReturnsIn.Status);
            command.Parameters.AddWithValue("@par17", payment.AssociatedReturnsIn is null ? DBNull.Value : payment.AssociatedReturnsIn.ID);
            command.CommandText = @"Update returnsin set amountpaid = @par15, refundstatus = @par18 where id = @par17";

            await command.ExecuteNonQueryAsync();

            // This reuses @amount and @custid from the insert.
            command.CommandText = @"Update customer set lastvisit = getdate(), currentbalance = currentbalance + @amount where person_id = @custid";

            await command.ExecuteNonQueryAsync();
            ClientSqlRepository.AllById[payment.Customer.ID].CurrentBalance += (payment.TotalAmount);

            command.CommandText = @"Update cashacct set currentbalance = currentbalance - @amount where id = @acctid";
            await command.ExecuteNonQueryAsync();
            CashAccountSqlRepository.AllById[payment.Account.ID].CurrentBalance -= (payment.TotalAmount);

            transaction.Commit();
            return new FensatixResponse(true, "Success");

        }
        /// <summary>
        /// Always reports failure without touching the database, whatever payments are passed.
        /// </summary>
        public Task<FensatixResponse> UpdateAsync(CustomerPayment originalPayment, CustomerPayment newPayment)
        {
            return Task.FromResult(new FensatixResponse(false, "Action does not apply"));
        }
        /// <summary>
        /// Reads payments whose created time, not transaction date, falls between the two dates.
        /// Because of between, both ends are included. Columns are read by name through the
        /// System.Data reader extension methods, so the select list order does not matter here.
        /// </summary>
        public static async Task<List<CustomerPayment>> GetManyAsync(DateTime startDate, DateTime endDate)
        {

            List<CustomerPayment> transactions = new();
            using var connection = new SqlConnection(FensatixSettings.ConnectionString);
            await connection.OpenAsync();
            using var command = connection.CreateCommand();
            command.Parameters.AddWithValue("@startdate", startDate);
            command.Parameters.AddWithValue("@enddate", endDate);

            command.CommandText = @"SELECT id, acctid, explanation, custid, amount, created, userass, returnid, 
                        sessionid, transactiondate, locationid FROM payment where custid is not null and 
                        custid is not null and created between @startdate and @enddate order by created desc;";

            using var reader = await command.ExecuteReaderAsync();


            while (await reader.ReadAsync())
            {
                var userAssID = reader.GetInt32("userass");
                var client = ClientSqlRepository.AllById[reader.GetInt32("custid")];
                var cashAccount = CashAccountSqlRepository.AllById[reader.GetInt32("acctid")];
                var businesslocation = BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")];
                // Each row with a linked returns record costs one more awaited lookup while this
                // reader stays open.
                var returnsIn = reader["returnid"] is DBNull ? null : await ReturnsInSqlRepository.RetrieveAsync(reader.GetInt32("returnid"));

                var transaction = new CustomerPayment(userAssID, client, cashAccount, businesslocation, returnsIn
                    , reader.GetDecimal("amount"), "Original");



                transaction.Explanation = reader["explanation"] is DBNull ? null :
                    reader.GetString("explanation");
                transaction.TransactionDate = reader.GetDateTime("transactiondate");
                transaction.Created = reader.GetDateTime("created");
                // sessionid and transactiondate are read here, unlike in RetrieveAsync, so these
                // payments carry their session and date.
                transaction.sessionID = reader.GetInt32("sessionid");
                transaction.ID = reader.GetInt32("id");
                transactions.Add(transaction);

            }
            await reader.CloseAsync();
            // The rows already come back newest first from the query. Sorting again on Created
            // keeps that same order in the returned list.
            return transactions.OrderByDescending(x => x.Created).ToList();

        }
    }
}
