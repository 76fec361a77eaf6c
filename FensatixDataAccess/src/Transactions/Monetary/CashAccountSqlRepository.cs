/*
 * Keeps a process-wide cache of cash accounts in a bindable list and an ID dictionary, and writes
 * changes to the cashacct table on SQL Server. RefreshAsync reloads both collections and the
 * default account ID from the database. SaveAsync, UpdateAsync and DeleteAsync each open their own
 * connection, run one transaction and change the cache only after it commits. Default reads only
 * the cache, so RefreshAsync has to run first for it to find anything. GetHistory reads an
 * account's transactions straight from the database as one page with a running balance, without
 * touching the cache.
 */
using System.ComponentModel;
using Microsoft.Data.SqlClient;
using System.Data;
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace Fensatix.DataAccess.Transactions.Monetary
{
	public class CashAccountSqlRepository : SqlRepository<CashAccount>
	{
		public override Task<CashAccount> RetrieveAsync(int id)
		{
		    throw new NotImplementedException();
		}
		protected override Task<CashAccount> MapFromReader(SqlDataReader reader)
		{
		    throw new NotImplementedException();
		}
		/// <summary>
		/// Shared by every caller in the process. It holds the same account objects as allById, and
		/// Save, Delete and Refresh keep the two collections in step.
		/// </summary>
		private readonly static BindingList<CashAccount> all = [];
		private readonly static Dictionary<int, CashAccount> allById = [];
		public static BindingList<CashAccount> All
		{
			get
			{
				return all;
			}
		}
		public static Dictionary<int, CashAccount> AllById
		{
			get
			{
				return allById;
			}
		}
		/// <summary>
		/// Set by RefreshAsync from the row flagged isdefault. It stays 0 until a refresh finds
		/// such a row.
		/// </summary>
		internal static int defaultCashAccountID;

		public static CashAccount Default
		{
			get
			{
				// When the stored ID is missing from the cache, the first cached account is used
				// instead. With an empty cache, First throws InvalidOperationException.
				_ = allById.TryGetValue(defaultCashAccountID, out CashAccount? value);
				if (value is not null)
				{
					return allById[defaultCashAccountID];
				}
				return all.First();
			}
		}
		public override async Task<FensatixResponse> DeleteAsync(int id)
		{
			// An ID of 0 is taken as a record that has never been saved, so it is rejected before
			// any connection is opened.
			if (id == 0)
			{
				return new(false, "A valid ID is required!");
			}
			using SqlConnection newcon = new(FensatixSettings.ConnectionString);
			var command = newcon.CreateCommand();
			await newcon.OpenAsync();
			var transaction = newcon.BeginTransaction();
			command.Transaction = transaction;
			// Both statements below reuse this one parameter, since only CommandText changes
			// between them.
			command.Parameters.AddWithValue("@par1", id);
			try
			{
				// The row is copied to the backup schema first, in the same transaction, so the
				// copy and the delete commit or roll back together.
				command.CommandText = "insert into backupschema.cashacct select * from dbo.cashacct where id = @par1";
				var backupresult = await command.ExecuteNonQueryAsync();
				command.CommandText = "delete from cashacct where id = @par1";
				var deleteresult = await command.ExecuteNonQueryAsync();
				// The transaction commits only when each statement touched exactly one row. For an
				// ID that is not in the table, both counts are 0, so the transaction rolls back
				// and this same failure message is returned.
				if (backupresult == 1 && deleteresult == 1)
				{
					transaction.Commit();
					// An account the cache does not hold (added elsewhere) leaves it as it is.
					if (allById.TryGetValue(id, out CashAccount? deleted))
					{
						all.Remove(deleted);
					}
					// This runs even when the cache held no such entry; Dictionary.Remove then
					// simply returns false.
					allById.Remove(id);
					return new(true, "Success, Deleted");
				}
				transaction.Rollback();
				return new(false, "Failure; Attempted to Delete Multiple Items");
			}
			catch (SqlException)
			{
				return new(false, "Failed with db error!");
			}
		}

		public override async Task<FensatixResponse> SaveAsync(CashAccount account)
		{
			if (string.IsNullOrWhiteSpace(account.Name))
			{
				return new(false, "Invalid Name!");
			}
			// Duplicate names are checked against the cached list, not the table, with a
			// case-sensitive comparison. "Till" and "till" therefore both pass.
			if (All.Where(x => x.Name == account.Name).FirstOrDefault() != null)
			{
				return new(false, "An item with the same name exists!");
			}
			using SqlConnection newcon = new(FensatixSettings.ConnectionString);
			using var command = newcon.CreateCommand();
			await newcon.OpenAsync();
			var transaction = newcon.BeginTransaction();
			command.Transaction = transaction;
			command.Parameters.AddWithValue("@acctname", account.Name);
			// Blank or whitespace-only text is stored as SQL NULL rather than as an empty string.
			command.Parameters.AddWithValue("@acctdesc", !string.IsNullOrWhiteSpace(account.Description) ? account.Description : DBNull.Value);
			command.Parameters.AddWithValue("@acctnum", !string.IsNullOrWhiteSpace(account.AccountNumber) ? account.AccountNumber : DBNull.Value);
			command.Parameters.AddWithValue("@accttype", account.AccountType);
			command.Parameters.AddWithValue("@openingbalance", account.OpeningBalance);
			command.Parameters.AddWithValue("@isinactive", account.IsInactive);
			command.Parameters.AddWithValue("@userass", account.AssociatedUser);
			// The OUTPUT clause returns the identity and creation time generated by the database,
			// so the caller's object gets its ID without a second query.
			command.CommandText = @"insert into cashacct (acctname, acctdesc, acctnum, accttype, openingbalance, userass, isinactive) 
                output inserted.id, inserted.created
                values (@acctname, @acctdesc, @acctnum, @accttype, @openingbalance, @userass, @isinactive)";
			using var reader = await command.ExecuteReaderAsync();
			while (await reader.ReadAsync())
			{
				account.ID = reader.GetInt32(0);
				account.Created = reader.GetDateTime(1);
			}
			// The reader is closed before the commit because the connection cannot carry out
			// another operation while a reader is open on it.
			await reader.CloseAsync();
			transaction.Commit();
			// The caller's own instance goes into the cache, so later edits to that object are
			// visible through All and AllById.
			all.Add(account);
			allById[account.ID] = account;
			return new(true, "Success");
		}

		public override async Task<FensatixResponse> UpdateAsync(CashAccount account)
		{
			// UpdateAsync never changes the name or the associated user. Only the five columns in
			// the SET clause are written.
			if (account.ID == 0)
			{
				return new(false, "A Valid ID is Required");
			}
			using SqlConnection newcon = new(FensatixSettings.ConnectionString);
			using var command = newcon.CreateCommand();
			await newcon.OpenAsync();
			var transaction = newcon.BeginTransaction();
			command.Transaction = transaction;
			command.Parameters.AddWithValue("@id", account.ID);
			command.Parameters.AddWithValue("@acctdesc", !string.IsNullOrWhiteSpace(account.Description) ? account.Description : DBNull.Value);
			command.Parameters.AddWithValue("@acctnum", !string.IsNullOrWhiteSpace(account.AccountNumber) ? account.AccountNumber : DBNull.Value);
			command.Parameters.AddWithValue("@accttype", account.AccountType);
			command.Parameters.AddWithValue("@openingbalance", account.OpeningBalance);
			command.Parameters.AddWithValue("@isinactive", account.IsInactive);
			command.CommandText = @"update cashacct set acctdesc = @acctdesc, acctnum = @acctnum, accttype = @accttype, openingbalance = @openingbalance, isinactive = @isinactive 
                                    where id = @id";
			var numOfAffectedRows = await command.ExecuteNonQueryAsync();
			if (numOfAffectedRows == 1)
			{
				transaction.Commit();
				all.ResetItem(account);
				// The cached entry is replaced by the caller's instance, even if that is a
				// different object from the one stored before.
				allById[account.ID] = account;
				return new(true, "Success");
			}

			transaction.Rollback();
			return new(false, "Failure; Attempted to Update Multiple Items");
		}

		public static async Task RefreshAsync()
		{
			using SqlConnection newcon = new(FensatixSettings.ConnectionString);
			using SqlCommand command = new();
			// Two result sets come back in one round trip: every account, then the ID of the
			// default account.
			command.CommandText = @"select id, acctname, acctdesc, acctnum, accttype, openingbalance, currentbalance, userass, isinactive, created
                from cashacct;select id from cashacct where isdefault = 1";
			command.Connection = newcon;
			await newcon.OpenAsync();
			using var reader = await command.ExecuteReaderAsync();
			List<CashAccount> list = [];
			while (await reader.ReadAsync())
			{
				// NULL account numbers and descriptions become empty strings, and NULL balances
				// become 0. The type column is cast directly to CashAccountType.
				list.Add(new(reader.GetString("acctname"), reader.GetInt32("userass"), reader["acctnum"] is System.DBNull ? string.Empty : reader.GetString("acctnum"), reader["acctdesc"] is System.DBNull ? string.Empty : reader.GetString("acctdesc"))
				{
					AccountType = (CashAccountType)reader.GetInt32("accttype"),
					OpeningBalance = reader[reader.GetOrdinal("openingbalance")] is System.DBNull ? 0 : reader.GetDecimal("openingbalance"),
					CurrentBalance = reader[reader.GetOrdinal("currentbalance")] is System.DBNull ? 0 : reader.GetDecimal("currentbalance"),
					IsInactive = reader.GetBoolean("isinactive"),
					Created = reader.GetDateTime("created"),
					ID = reader.GetInt32("id")
				});
			}
			await reader.NextResultAsync();
			while (await reader.ReadAsync())
			{
				// If several rows are flagged as default, the last one read wins. If none are, the
				// previous value is kept.
				defaultCashAccountID = reader.GetInt32(0);
			}
			await reader.CloseAsync();
			// An empty table leaves the existing cache unchanged instead of clearing it.
			if (list.Count > 0)
			{
				// The same collection objects are cleared and refilled rather than replaced, so
				// anything bound to All keeps its reference.
				All.Clear();
				AllById.Clear();
				foreach (var item in list)
				{
					All.Add(item);
					AllById[item.ID] = item;
				}
			}
		}

		/// <summary>
		/// Returns one page of the account's history, newest first. The running balance is summed
		/// over every transaction from the opening balance on. The date filter and then paging are
		/// applied only afterwards, so each row keeps its true balance.
		/// </summary>
		public static async Task<DataTable> GetHistory(int acctid, DateTime fromDate, DateTime toDate, int pageNumber, int pageSize, IProgress<int>? progress = null)
		{
			// Progress is reported in steps of 25, 75 and 100 percent: after the connection opens,
			// after the query runs and after the table is loaded.
			var progressCount = 0;
			using SqlConnection connection = new(FensatixSettings.ConnectionString);
			using var command = connection.CreateCommand();
			await connection.OpenAsync();
			progressCount += 25;
			progress?.Report(progressCount);
			command.Parameters.AddWithValue("@acctid", acctid);
			command.Parameters.AddWithValue("@fromdate", fromDate);
			command.Parameters.AddWithValue("@todate", toDate);
			// Page numbers start at 1. With pageSize 20, page 1 gives offset 0 and page 3 gives
			// offset 40. Page 0 would give a negative offset.
			command.Parameters.AddWithValue("@offset", (pageNumber - 1) * pageSize);
			command.Parameters.AddWithValue("@pagesize", pageSize);
			// Paging happens in the outer select, after the date filter, so each page holds the
			// next pageSize rows within the dates.
			command.CommandText = @"with AllTransactions as (
                select 
                    a.created as [Date],
                    'Opening Balance' as [Transaction],
                    concat(b.firstname, ' ', b.othernames) as Staff,
					'' Explanation,
                    'B/F' as [Paid to/Received From],
                    a.acctname as Account,
                    isnull(openingbalance, 0) as Amount
                from cashacct a
                inner join person b on a.userass = b.id
                where a.id = @acctid

                union all  

                select b.created, 'Receipt', concat(c.firstname, ' ', c.othernames), 
				b.explanation, concat(d.firstname, ' ', d.othernames), 
				acctname, amount
                from cashacct a
                inner join receipt b on a.id = b.acctid
                inner join person c on a.userass = c.id
				inner join person d on b.custid = d.id
                where a.id = @acctid

                union all  

                select b.created, 'Customer Payment', concat(c.firstname, ' ', c.othernames), 
				b.explanation, concat(d.firstname, ' ', d.othernames), 
				acctname, -amount
                from cashacct a
                inner join payment b on a.id = b.acctid
                inner join person c on a.userass = c.id
				inner join person d on b.custid = d.id
                where a.id = @acctid and b.custid is not null

                union all

                select b.created, 'Supplier Payment', concat(c.firstname, ' ', c.othernames), 
				b.explanation, concat(d.suppname, ' ', d.othernames), 
				acctname, -amount
                from cashacct a
                inner join payment b on a.id = b.acctid
                inner join person c on a.userass = c.id
				inner join supplier d on b.suppid = d.id
                where a.id = @acctid and b.suppid is not null

                union all

				select b.created, 'Expense Payment', concat(c.firstname, ' ', c.othernames), 
				b.explanation, d.expname, 
				acctname, -amount
                from cashacct a
                inner join payment b on a.id = b.acctid
                inner join person c on a.userass = c.id
				inner join expenseitems d on b.expenseid = d.id
                where a.id = @acctid and b.expenseid is not null

                union all

                select b.created, 'Transfer In', concat(c.firstname, ' ', c.othernames), 
				b.explanation, d.acctname, 
				a.acctname, amount
                from cashacct a
                inner join interaccounttransfer b on a.id = b.toaccount
                inner join person c on a.userass = c.id
				inner join cashacct d on b.fromaccount = d.id
                where b.toaccount = @acctid

                union all

                select b.created, 'Transfer Out', concat(c.firstname, ' ', c.othernames), 
				b.explanation, d.acctname, 
				a.acctname, -amount
                from cashacct a
                inner join interaccounttransfer b on a.id = b.fromaccount
                inner join person c on a.userass = c.id
				inner join cashacct d on b.toaccount = d.id
                where b.fromaccount = @acctid
            ),

            ordered_transactions as 
            (select 
                row_number() over(order by [Date]) as sno,
                *,
                sum(Amount) over(order by [Date] rows between unbounded preceding and current row) as [Running Balance]
            from AllTransactions)

                select 
                *
            from ordered_transactions where Date between @fromdate and @todate
            order by sno desc
            offset @offset rows fetch next @pagesize rows only;";
			// The running balance comes from the window sum over all rows ordered by date. For
			// example, an opening balance of 100, a receipt of 50 and a supplier payment of 30
			// give 100, 150 and 120. A date range that holds only the payment still shows 120.
			using var reader = await command.ExecuteReaderAsync();
			progressCount += 50;
			progress?.Report(progressCount);
			DataTable history = new();
			// Load builds the columns from the reader's schema, so the column names are the
			// aliases in the query, such as "Running Balance" and "sno".
			history.Load(reader);
			progressCount += 25;
			progress?.Report(progressCount);
			return history;
		}
	}
}
