/*
 * Saves, loads and reverses cash transfers between two cash accounts in SQL Server, keeping
 * balances in the database and in the in-memory CashAccountSqlRepository.AllById cache in step.
 * SaveAsync inserts the transfer row, then credits the receiving account and debits the sending
 * one in one transaction. DeleteAsync copies the row to a backup table, deletes it and applies the
 * opposite balance changes. RetrieveAsync and GetManyAsync rebuild transfers from rows, resolving
 * account and location IDs through the AllById lookups, which must already hold those IDs. Each
 * method opens its own connection from FensatixSettings.ConnectionString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.DataAccess.Base;


namespace Fensatix.DataAccess.Transactions.Monetary {
	public class CashTransferSqlRepository : ITransactionRepository<CashTransfer> {
		/// <summary>
		/// An ID of zero is rejected up front, and an ID with no row throws instead of returning
		/// null. The transfer is built with "Reprint" as its last constructor argument and, unlike
		/// GetManyAsync, is given a TransactionTypeInfo.
		/// </summary>
		public static async Task<CashTransfer> RetrieveAsync(int id) {
			if (id == 0) throw new ArgumentNullException("A valid ID is required!");
			CashTransfer transfer = null;
			
			await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
			await newcon.OpenAsync();
			await using SqlCommand command = newcon.CreateCommand();
			command.CommandText = @"select fromaccount, toaccount, explanation, amount, transactiondate, transferstatus, 
                    created, userass, sessionid, locationid from interaccounttransfer where id = @id";
			command.Parameters.AddWithValue("@id", id);
			var reader = await command.ExecuteReaderAsync();
			if(!reader.HasRows) throw new Exception("Item not Found in Db");
			while(await reader.ReadAsync()) {
				transfer = new CashTransfer(reader.GetInt32("userass"), 
					CashAccountSqlRepository.AllById[reader.GetInt32("fromaccount")], 
					CashAccountSqlRepository.AllById[reader.GetInt32("toaccount")], 
					BusinessLocationSqlRepository.AllById[reader.GetInt32("locationid")], 
					reader.GetDecimal("amount"), "Reprint") {
					Explanation = reader["explanation"] is DBNull ? null : reader.GetString("explanation"), 
					TransactionDate = reader.GetDateTime("transactiondate"), 
					Created = reader.GetDateTime("created"), sessionID = reader.GetInt32("sessionid"), ID = id, 
					TypeInfo = new TransactionTypeInfo("Cash Transfer", "Transfer", "TRF")
				};
			}

			return transfer;
		}

		/// <summary>
		/// Returns a failure response rather than throwing for an ID of zero. The balance reversal
		/// uses the accounts and amount on the passed-in object, not the values in the stored row.
		/// </summary>
		public async Task<FensatixResponse> DeleteAsync(CashTransfer transfer) {
			if (transfer.ID == 0) return new FensatixResponse(false, "A valid ID is required!");
			await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
			await using SqlCommand command = newcon.CreateCommand();
			await newcon.OpenAsync();
			var transaction = newcon.BeginTransaction();
			command.Transaction = transaction;
			// The one @par1 parameter serves both the backup copy and the delete that follows it.
			command.Parameters.AddWithValue("@par1", transfer.ID);
			command.CommandText =
				"insert into backupschema.interaccounttransfer select * from interaccounttransfer where id = @par1";
			// No row copied means the transfer is no longer stored, so there is nothing to reverse.
			if (await command.ExecuteNonQueryAsync() != 1) {
				transaction.Rollback();
				return new FensatixResponse(false, "Failure; Transfer not Found");
			}
			// The delete runs only after the copy into backupschema succeeded, so a removed
			// transfer always has a backup row.
			command.CommandText = "delete from interaccounttransfer where id = @par1";
			await command.ExecuteNonQueryAsync();
			// Deleting reverses the save: the amount leaves the receiving account and goes back
			// to the one it came from.
			command.Parameters.AddWithValue("@fromaccount", transfer.Account.ID);
			command.Parameters.AddWithValue("@toaccount", transfer.ToAccount.ID);
			command.Parameters.AddWithValue("@amount", transfer.TotalAmount);
			command.CommandText = "Update cashacct set currentbalance = currentbalance - @amount where id = @toaccount";
			await command.ExecuteNonQueryAsync();
			// The cache is adjusted alongside each database update so in-memory balances match
			// without reloading accounts.
			CashAccountSqlRepository.AllById[transfer.ToAccount.ID].CurrentBalance -= transfer.TotalAmount;
			command.CommandText = "Update cashacct set currentbalance = currentbalance + @amount where id = @fromaccount";
			await command.ExecuteNonQueryAsync();
			CashAccountSqlRepository.AllById[transfer.Account.ID].CurrentBalance += transfer.TotalAmount;
			transaction.Commit();
			return FensatixResponse.Success;
		}

		/// <summary>
		/// Two checks run before any database work: the two accounts must differ by Equals, and the
		/// ID must still be zero because the database assigns it.
		/// </summary>
		public async Task<FensatixResponse> SaveAsync(CashTransfer transfer) {
			if (transfer.Account.Equals(transfer.ToAccount))
				return new FensatixResponse(false, "Accounts need to be different!");
			if (transfer.ID != 0) return new FensatixResponse(false, "ID cannot be specified for new items!");
			await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
			await using SqlCommand command = newcon.CreateCommand();
			await newcon.OpenAsync();
			var transaction = newcon.BeginTransaction();
			command.Transaction = transaction;
			command.Parameters.AddWithValue("@fromaccount", transfer.Account.ID);
			command.Parameters.AddWithValue("@toaccount", transfer.ToAccount.ID);
			command.Parameters.AddWithValue("@amount", transfer.TotalAmount);
			command.Parameters.AddWithValue("@transactiondate", transfer.TransactionDate);
			
			command.Parameters.AddWithValue("@userass", transfer.AssociatedUser);
			command.Parameters.AddWithValue("@sessionid", transfer.sessionID);
			command.Parameters.AddWithValue("@locationid", transfer.Location.ID);
			// A null explanation is sent as DBNull so the column receives SQL NULL.
			command.Parameters.AddWithValue("@explanation", transfer.Explanation ?? (object)DBNull.Value);
			// The OUTPUT clause returns the generated id and created timestamp, which the loop
			// below writes back onto the transfer.
			command.CommandText = @"insert into interaccounttransfer (fromaccount, toaccount, amount, transactiondate, 
                    userass, sessionid, locationid, explanation) output inserted.id, inserted.created values (@fromaccount, 
                    @toaccount, @amount, @transactiondate, @userass, @sessionid, @locationid, @explanation)";
			await using var reader = await command.ExecuteReaderAsync();
			while (await reader.ReadAsync()) {
				transfer.ID = reader.GetInt32(0);
				transfer.Created = reader.GetDateTime(1);
			}

			// The reader must be closed before the same command runs again on this connection.
			await reader.CloseAsync();
			// For a transfer of 200 from account 3 to account 7, account 7 gains 200 and account 3
			// loses 200, in the database and in the cache.
			command.CommandText = "Update cashacct set currentbalance = currentbalance + @amount where id = @toaccount";
			await command.ExecuteNonQueryAsync();
			CashAccountSqlRepository.AllById[transfer.ToAccount.ID].CurrentBalance += transfer.TotalAmount;
			command.CommandText =
				"Update cashacct set currentbalance = currentbalance - @amount where id = @fromaccount";
			await command.ExecuteNonQueryAsync();
			CashAccountSqlRepository.AllById[transfer.Account.ID].CurrentBalance -= transfer.TotalAmount;
			transaction.Commit();
			return new FensatixResponse(true, "Success");
		}

		/// <summary>
		/// Transfers cannot be edited; this always reports failure without touching the database.
		/// </summary>
		public async Task<FensatixResponse> UpdateAsync(CashTransfer originalEntity, CashTransfer newEntity) {
			return await Task.FromResult(new FensatixResponse(false, "Action does not apply"));
		}

		/// <summary>
		/// Filters on the created timestamp, not transactiondate, and BETWEEN includes both ends.
		/// An endDate at midnight therefore leaves out rows created later that day. Returns an
		/// empty list when nothing matches, and the built transfers carry no TransactionTypeInfo.
		/// </summary>
		public static async Task<List<CashTransfer>> GetManyAsync(DateTime startDate, DateTime endDate) {
			List<CashTransfer> transfers = new List<CashTransfer>();
			await using SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString);
			await newcon.OpenAsync();
			SqlCommand cmd = newcon.CreateCommand();
			cmd.Parameters.AddWithValue("@startdate", startDate);
			cmd.Parameters.AddWithValue("@enddate", endDate);
			cmd.CommandText = @"select id, fromaccount, toaccount, explanation, amount, transactiondate, 
                    created, userass, sessionid, locationid from interaccounttransfer where created between @startdate and @enddate";
			var rd = await cmd.ExecuteReaderAsync();
			while (await rd.ReadAsync())
				transfers.Add(new CashTransfer(rd.GetInt32("userass"),
					CashAccountSqlRepository.AllById[rd.GetInt32("fromaccount")],
					CashAccountSqlRepository.AllById[rd.GetInt32("toaccount")],
					BusinessLocationSqlRepository.AllById[rd.GetInt32("locationid")],
					rd.GetDecimal("amount"), "Original") {
					Explanation = rd["explanation"] is DBNull ? null : rd.GetString("explanation"),
					TransactionDate = rd.GetDateTime("transactiondate"),
					Created = rd.GetDateTime("created"),
					sessionID = rd.GetInt32("sessionid"),
					ID = rd.GetInt32("id"),
				});

			await rd.CloseAsync();
			return transfers;
		}
	}
}
