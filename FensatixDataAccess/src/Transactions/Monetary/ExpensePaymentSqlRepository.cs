/*
 * Stores and reads expense payments in SQL Server, and keeps the expense item balances and cash
 * account balances in step, both in the database and in the cached objects held by the other
 * repositories. Saving inserts a payment row, raises the expense's current balance and lowers the
 * cash account's balance by the amount, all inside one transaction. Deleting copies the row into a
 * backup table, removes it and applies the opposite adjustments. Reads rebuild ExpensePayment
 * objects by looking up the account, expense and location in the AllById caches, so those caches
 * must already hold the referenced IDs.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace Fensatix.DataAccess.Transactions.Monetary;

public class ExpensePaymentSqlRepository : ITransactionRepository<ExpensePayment>
{
	/// <summary>
	/// Loads one payment by id and throws when no row matches, so it never returns null for a found
	/// row.
	/// </summary>
	public static async Task<ExpensePayment> RetrieveAsync(int id)
	{
		// Only zero is rejected here; a negative id reaches the query and ends in the not-found
		// exception.
		if (id == 0)
			throw new ArgumentNullException("A valid ID is required!");

		ExpensePayment payment = null;

		using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);

		using SqlCommand command = newcon.CreateCommand();

		await newcon.OpenAsync();

		command.CommandText = @"select acctid, explanation, locationID, purchid, amount, created, userass, returnid, expenseid from payment
                    where id = @par1";

		command.Parameters.AddWithValue("@par1", id);

		var reader = await command.ExecuteReaderAsync();

		if (!reader.HasRows)
			throw new Exception("Item not Found in Db");

		while (await reader.ReadAsync())
		{
			// Columns are read by position in the select list: 6 is userass, 0 is acctid, 8 is
			// expenseid, 2 is locationid, 4 is amount, 1 is explanation and 5 is created.
			// Reordering the select breaks these reads. The last constructor argument is "Reprint"
			// here and "Original" in GetManyAsync.
			payment = new(reader.GetInt32(6), CashAccountSqlRepository.AllById[reader.GetInt32(0)],
				ExpenseSqlRepository.AllById[reader.GetInt32(8)], BusinessLocationSqlRepository.AllById[reader.GetInt32(2)],
				reader.GetDecimal(4), "Reprint")
			{
				Explanation = reader[1] is DBNull ? null : reader.GetString(1),
				Created = reader.GetDateTime(5),
				ID = id,
				TypeInfo = new TransactionTypeInfo("Expense Payment", "Payment", "PAY")
			};
		}

		await reader.CloseAsync();

		return payment;
	}

	public async Task<FensatixResponse> DeleteAsync(ExpensePayment payment)
	{
		if (payment.ID == 0)
			return new FensatixResponse(false, "A valid ID is required!");

		using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);

		using SqlCommand command = newcon.CreateCommand();

		await newcon.OpenAsync();


		// The backup copy, the delete and both balance adjustments commit together or not at all.
		SqlTransaction transaction = newcon.BeginTransaction();

		command.Transaction = transaction;

		// Parameters accumulate on the one command across all four statements, and each statement
		// uses only the names it mentions.
		command.Parameters.AddWithValue("@par1", payment.ID);

		command.CommandText = "insert into backupschema.payment select * from payment where id = @par1";

		// No row copied means the payment is no longer stored, so there is nothing to reverse.
		if (await command.ExecuteNonQueryAsync() != 1)
		{
			transaction.Rollback();
			return new FensatixResponse(false, "Failure; Payment not Found");
		}

		command.CommandText = "delete from payment where id = @par1";

		await command.ExecuteNonQueryAsync();

		// Deleting reverses the save: the expense balance comes down and the cash account goes back
		// up by the amount.
		command.Parameters.AddWithValue("@expenseid", payment.Expense.ID);
		command.Parameters.AddWithValue("@acctid", payment.Account.ID);
		command.Parameters.AddWithValue("@amount", payment.TotalAmount);
		command.CommandText = "Update expenseitems set currentbalance = currentbalance - @amount where id = @expenseid";

		await command.ExecuteNonQueryAsync();

		// The cached expense is adjusted as well, so the in-memory balance matches the database
		// without a reload.
		ExpenseSqlRepository.AllById[payment.Expense.ID].CurrentBalance -= payment.TotalAmount;

		command.CommandText = "Update cashacct set currentbalance = currentbalance + @amount where id = @acctid";

		await command.ExecuteNonQueryAsync();

		CashAccountSqlRepository.AllById[payment.Account.ID].CurrentBalance += payment.TotalAmount;

		transaction.Commit();

		return FensatixResponse.Success;
	}

	public async Task<FensatixResponse> SaveAsync(ExpensePayment payment)
	{
		// Only zero is refused. A negative amount passes and flips the direction of both
		// adjustments: with 50, the expense balance goes up 50 and the cash account goes down 50.
		if (payment.TotalAmount == decimal.Zero)
			return new FensatixResponse(false, "Total Cannot Be Zero!");

		using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);

		using SqlCommand command = newcon.CreateCommand();

		await newcon.OpenAsync();

		SqlTransaction transaction = newcon.BeginTransaction();

		command.Transaction = transaction;


		command.Parameters.AddWithValue("@expenseid", payment.Expense.ID);
		command.Parameters.AddWithValue("@acctid", payment.Account.ID);
		// A parameter whose value is null is treated as not supplied by SqlClient, so a missing
		// explanation is sent as DBNull.
		command.Parameters.AddWithValue("@explanation", payment.Explanation == null ? DBNull.Value : payment.Explanation);
		command.Parameters.AddWithValue("@amount", payment.TotalAmount);
		command.Parameters.AddWithValue("@userass", payment.AssociatedUser);
		command.Parameters.AddWithValue("@sessionID", payment.sessionID);
		command.Parameters.AddWithValue("@transactiondate", payment.TransactionDate);
		command.Parameters.AddWithValue("@locationid", payment.Location.ID);

		// The output clause returns the generated id and created timestamp in the same round trip
		// as the insert.
		command.CommandText = @"insert into payment(acctid, explanation, expenseid, 
                    amount, userass, sessionID, transactiondate, locationid) 
                    output inserted.id, inserted.created values (@acctid, @explanation, @expenseid, 
                    @amount, @userass, @sessionID, @transactiondate, @locationid)";


		using SqlDataReader reader = await command.ExecuteReaderAsync();

		while (await reader.ReadAsync())
		{
			payment.ID = reader.GetInt32(0);
			payment.Created = reader.GetDateTime(1);
		}

		// The reader has to be closed before the same command and connection can run the balance
		// updates.
		await reader.CloseAsync();

		command.CommandText = "Update expenseitems set currentbalance = currentbalance + @amount where id = @expenseid";

		await command.ExecuteNonQueryAsync();

		// This looks the expense up through All rather than AllById; First throws if the expense
		// is not cached.
		ExpenseSqlRepository.All.Where(x => x.ID == payment.Expense.ID).First().CurrentBalance += payment.TotalAmount;

		command.CommandText = "Update cashacct set currentbalance = currentbalance - @amount where id = @acctid";

		await command.ExecuteNonQueryAsync();

		CashAccountSqlRepository.AllById[payment.Account.ID].CurrentBalance -= payment.TotalAmount;

		await reader.CloseAsync();
		await transaction.CommitAsync();

		return new FensatixResponse(true, "Success");
	}

	public Task<FensatixResponse> UpdateAsync(ExpensePayment originalEntity, ExpensePayment newEntity)
	{
		// No database work is done; every call reports failure.
		return Task.FromResult(new FensatixResponse(false, "Action does not apply"));
	}

	/// <summary>
	/// Returns payments whose created time lies between the two dates, both ends included;
	/// transactiondate plays no part in the filter. Rows with a null expenseid are skipped, and
	/// columns are read by name, so their order in the select does not matter.
	/// </summary>
	public static async Task<List<ExpensePayment>> GetManyAsync(DateTime startDate, DateTime endDate)
	{
		List<ExpensePayment> payments = [];

		using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);

		await newcon.OpenAsync();

		SqlCommand command = newcon.CreateCommand();

		command.Parameters.AddWithValue("@startdate", startDate);
		command.Parameters.AddWithValue("@enddate", endDate);

		command.CommandText = @"select id, acctid, explanation, expenseid, amount, created, userass, sessionid, transactiondate, locationid from payment
                    where expenseid is not null and created between @startdate and @enddate";

		SqlDataReader rd = await command.ExecuteReaderAsync();

		while (await rd.ReadAsync())
		{
			payments.Add(new ExpensePayment(rd.GetInt32("userass"), CashAccountSqlRepository.AllById[rd.GetInt32("acctid")],
				ExpenseSqlRepository.AllById[rd.GetInt32("expenseid")], BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")],
				rd.GetDecimal("amount"), "Original")
			{
				Explanation = rd["explanation"] is DBNull ? null : rd.GetString("explanation"),
				TransactionDate = rd.GetDateTime("transactiondate"),
				Created = rd.GetDateTime("created"),
				sessionID = rd.GetInt32("sessionid"),
				ID = rd.GetInt32("id")
			});
		}

		await rd.CloseAsync();

		return payments;
	}
}
