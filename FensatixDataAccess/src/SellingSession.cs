/*
 * Extension methods on ActivitySession that total amounts from its in-memory transaction history
 * and keep that history and its pending list in step with the database. The totals scan
 * TransactionHistory by exact runtime type, or by the sale IDs that ChargeClientWallet records in
 * ClientWalletSales. Add, remove and alter choose a SQL repository from the transaction's concrete
 * type. They change TransactionHistory and PendingTransactions only when the repository reports
 * Status true. The matching Notify call runs whatever the outcome.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.DataAccess.Transactions.Inventory;

namespace Fensatix.DataAccess
{
	public static class SellingSession
	{
		/// <summary>
		/// Sums TotalAmount over entries whose runtime type is exactly Sale; because GetType is
		/// compared for equality, subclasses of Sale are not counted. A null history gives 0.
		/// Example: history [Sale 10, Purchase 5, Sale 2.5] gives 12.5.
		/// </summary>
		public static decimal TotalSales(this ActivitySession activitySession)
		{
			if (activitySession.TransactionHistory != null)
			{
				decimal val = default(decimal);
				for (int i = 0; i < activitySession.TransactionHistory.Count; i++)
				{
					if (activitySession.TransactionHistory[i].GetType() == typeof(Sale))
					{
						val += activitySession.TransactionHistory[i].TotalAmount;
					}
				}
				return val;
			}
			return 0m;
		}

		/// <summary>
		/// Same exact-type scan as TotalSales, counting only ReturnsIn entries; ReturnsOut entries
		/// are ignored.
		/// </summary>
		public static decimal TotalReturns(this ActivitySession activitySession)
		{
			if (activitySession.TransactionHistory != null)
			{
				decimal val = default(decimal);
				for (int i = 0; i < activitySession.TransactionHistory.Count; i++)
				{
					if (activitySession.TransactionHistory[i].GetType() == typeof(ReturnsIn))
					{
						val += activitySession.TransactionHistory[i].TotalAmount;
					}
				}
				return val;
			}
			return 0m;
		}

		/// <summary>
		/// Same exact-type scan, counting only Purchase entries; PurchaseOrder entries are a
		/// different type and are ignored.
		/// </summary>
		public static decimal TotalPurchases(this ActivitySession activitySession)
		{
			if (activitySession.TransactionHistory != null)
			{
				decimal val = default(decimal);
				for (int i = 0; i < activitySession.TransactionHistory.Count; i++)
				{
					if (activitySession.TransactionHistory[i].GetType() == typeof(Purchase))
					{
						val += activitySession.TransactionHistory[i].TotalAmount;
					}
				}
				return val;
			}
			return 0m;
		}

		/// <summary>
		/// Counts a transaction only while it is still in TransactionHistory and its ID is in
		/// ClientWalletSales. A transaction removed from history drops out of this total even
		/// though its ID stays in ClientWalletSales.
		/// </summary>
		public static decimal TotalWalletSales(this ActivitySession activitySession)
		{
			return activitySession.TransactionHistory.Where((BusinessTransaction x) => activitySession.ClientWalletSales.Contains(x.ID)).Sum((BusinessTransaction x) => x.TotalAmount);
		}

		/// <summary>
		/// The sale ID is recorded only when the static repository charge returns Status true, so
		/// failed charges never reach TotalWalletSales.
		/// </summary>
		public static async Task<FensatixResponse> ChargeClientWallet(this ActivitySession activitySession, Sale transaction)
		{
			FensatixResponse response = await SaleSqlRepository.ChargeClientWallet(transaction);
			if (response.Status)
			{
				activitySession.ClientWalletSales.Add(transaction.ID);
			}
			return response;
		}

		public static async Task<FensatixResponse> AddTransactionAsync(this ActivitySession activitySession, InventoryTransaction transaction)
		{
			// An already saved transaction skips the database and is only placed at the front of
			// the history, which keeps the newest entry first.
			if (transaction.Saved)
			{
				activitySession.TransactionHistory.Insert(0, transaction);
				// Only transactions that are both payable and still pending go into
				// PendingTransactions.
				if (transaction is IPayableTransaction payable && transaction.IsPending)
				{
					activitySession.PendingTransactions.Insert(0, payable);
				}
				activitySession.NotifyTransactionAdded(transaction);
				return new FensatixResponse(true, "Success");
			}
			// Stays null if the transaction matches no branch below. In that case nothing is
			// inserted, listeners are still notified, and null is returned to the caller.
			FensatixResponse response = null;
			// The is checks also match subclasses, so the first type in this chain that fits
			// decides which repository is used.
			if (transaction is Sale sale)
			{
				response = await new SaleSqlRepository().SaveAsync(sale);
			}
			else if (transaction is Purchase purchase)
			{
				response = await new PurchaseSqlRepository().SaveAsync(purchase);
			}
			else if (transaction is ReturnsIn returnsIn)
			{
				response = await new ReturnsInSqlRepository().SaveAsync(returnsIn);
			}
			else if (transaction is ReturnsOut returnsOut)
			{
				response = await new ReturnsOutSqlRepository().SaveAsync(returnsOut);
			}
			else if (transaction is Adjustment adjustment)
			{
				response = await new AdjustmentSqlRepository().SaveAsync(adjustment);
			}
			else if (transaction is InventoryTransfer inventoryTransfer)
			{
				response = await new InventoryTransferSqlRepository().SaveAsync(inventoryTransfer);
			}
			else if (transaction is PurchaseOrder purchaseOrder)
			{
				response = await new PurchaseOrderSqlRepository().SaveAsync(purchaseOrder);
			}
			else if (transaction is SIV siv)
			{
				response = await new SivSqlRepository().SaveAsync(siv);
			}
			else if (transaction is SRV srv)
			{
				response = await new SrvSqlRepository().SaveAsync(srv);
			}
			else if (transaction is Requisition requisition)
			{
				response = await new RequisitionSqlRepository().SaveAsync(requisition);
			}
			// The in-memory lists change only after a successful save, so a failed save leaves the
			// session as it was.
			if (response != null && response.Status)
			{
				activitySession.TransactionHistory.Insert(0, transaction);
				if (transaction is IPayableTransaction payableTransaction && transaction.IsPending)
				{
					activitySession.PendingTransactions.Insert(0, payableTransaction);
				}
			}
			// Runs on failure as well, so listeners cannot assume the transaction is now in the
			// history.
			activitySession.NotifyTransactionAdded(transaction);
			return response;
		}

		public static async Task<FensatixResponse> RemoveTransactionAsync(this ActivitySession activitySession, InventoryTransaction transaction)
		{
			// Only pending transactions can be removed; a processed one fails here without any
			// database call.
			if (!transaction.IsPending)
			{
				return new FensatixResponse(false, "Transaction Has Been Processed");
			}
			// Sales whose customer has a copayer are refused. This line reads Customer without a
			// null check, so Customer must be set for any Sale passed in.
			if (transaction is Sale coPaidSale && coPaidSale.Customer.Copayer != null)
			{
				return new FensatixResponse(false, "Cannot delete a co-paid transaction");
			}
			FensatixResponse response = null;
			if (transaction is Sale sale)
			{
				SaleSqlRepository saleSqlRepository = new SaleSqlRepository();
				// Saved sales go to DeleteAsync and unsaved ones to DeleteLocalAsync. Every other
				// type always uses DeleteAsync, whatever its Saved flag.
				if (sale.Saved)
				{
					response = await saleSqlRepository.DeleteAsync(sale);
				}
				else
				{
					response = await saleSqlRepository.DeleteLocalAsync(sale);
				}
			}
			else if (transaction is Purchase purchase)
			{
				response = await new PurchaseSqlRepository().DeleteAsync(purchase);
			}
			else if (transaction is ReturnsIn returnsIn)
			{
				response = await new ReturnsInSqlRepository().DeleteAsync(returnsIn);
			}
			else if (transaction is ReturnsOut returnsOut)
			{
				response = await new ReturnsOutSqlRepository().DeleteAsync(returnsOut);
			}
			else if (transaction is Adjustment adjustment)
			{
				response = await new AdjustmentSqlRepository().DeleteAsync(adjustment);
			}
			else if (transaction is InventoryTransfer inventoryTransfer)
			{
				response = await new InventoryTransferSqlRepository().DeleteAsync(inventoryTransfer);
			}
			else if (transaction is PurchaseOrder purchaseOrder)
			{
				response = await new PurchaseOrderSqlRepository().DeleteAsync(purchaseOrder);
			}
			else if (transaction is SIV siv)
			{
				response = await new SivSqlRepository().DeleteAsync(siv);
			}
			else if (transaction is SRV srv)
			{
				response = await new SrvSqlRepository().DeleteAsync(srv);
			}
			else if (transaction is Requisition requisition)
			{
				response = await new RequisitionSqlRepository().DeleteAsync(requisition);
			}
			if (response != null && response.Status)
			{
				// List Remove takes out only the first matching entry. The pending list is touched
				// only if it holds the item.
				activitySession.TransactionHistory.Remove(transaction);
				if (transaction is IPayableTransaction item && activitySession.PendingTransactions.Contains(item))
				{
					activitySession.PendingTransactions.Remove(item);
				}
			}
			// Listeners are told of the removal even when the delete failed or no repository
			// matched.
			activitySession.NotifyTransactionRemoved(transaction);
			return response;
		}

		public static async Task<FensatixResponse> AlterTransactionAsync(this ActivitySession activitySession, InventoryTransaction originalTransaction, InventoryTransaction newTransaction)
		{
			// Only checks that some principal is set; no role or identity is examined here.
			if (Thread.CurrentPrincipal == null)
			{
				return new FensatixResponse(false, "Authorization Failed");
			}
			// Taken before the update so the replacement can go back into the same position. It is
			// -1 when the original is not in the history.
			int index = activitySession.TransactionHistory.IndexOf(originalTransaction);
			FensatixResponse response = null;
			// Both transactions must be the same kind for a branch to match. A mismatched pair
			// leaves response null and nothing is saved.
			if (newTransaction is Sale sale && originalTransaction is Sale originalSale)
			{
				response = await new SaleSqlRepository().UpdateAsync(originalSale, sale);
			}
			else if (newTransaction is Purchase purchase && originalTransaction is Purchase originalPurchase)
			{
				response = await new PurchaseSqlRepository().UpdateAsync(originalPurchase, purchase);
			}
			else if (newTransaction is ReturnsIn returnsIn && originalTransaction is ReturnsIn originalReturnsIn)
			{
				response = await new ReturnsInSqlRepository().UpdateAsync(originalReturnsIn, returnsIn);
			}
			else if (newTransaction is ReturnsOut returnsOut && originalTransaction is ReturnsOut originalReturnsOut)
			{
				response = await new ReturnsOutSqlRepository().UpdateAsync(originalReturnsOut, returnsOut);
			}
			else if (newTransaction is Adjustment adjustment && originalTransaction is Adjustment originalAdjustment)
			{
				response = await new AdjustmentSqlRepository().UpdateAsync(originalAdjustment, adjustment);
			}
			else if (newTransaction is InventoryTransfer inventoryTransfer && originalTransaction is InventoryTransfer originalInventoryTransfer)
			{
				response = await new InventoryTransferSqlRepository().UpdateAsync(originalInventoryTransfer, inventoryTransfer);
			}
			else if (newTransaction is PurchaseOrder purchaseOrder && originalTransaction is PurchaseOrder originalPurchaseOrder)
			{
				response = await new PurchaseOrderSqlRepository().UpdateAsync(originalPurchaseOrder, purchaseOrder);
			}
			else if (newTransaction is SIV siv && originalTransaction is SIV originalSIV)
			{
				response = await new SivSqlRepository().UpdateAsync(originalSIV, siv);
			}
			else if (newTransaction is SRV srv && originalTransaction is SRV originalSRV)
			{
				response = await new SrvSqlRepository().UpdateAsync(originalSRV, srv);
			}
			else if (newTransaction is Requisition requisition && originalTransaction is Requisition originalRequisition)
			{
				response = await new RequisitionSqlRepository().UpdateAsync(originalRequisition, requisition);
			}
			// If the original was not in the history, the database is still updated but the
			// session lists stay unchanged.
			if (response != null && response.Status && index != -1)
			{
				activitySession.TransactionHistory.Remove(originalTransaction);
				// Removing and then inserting at the saved index keeps the order. For example, an
				// original at index 2 is replaced by the new transaction at index 2.
				activitySession.TransactionHistory.Insert(index, newTransaction);
				// The pending entry is swapped in place only when the original was pending, both
				// are payable, and the list holds the original.
				if (originalTransaction.IsPending && originalTransaction is IPayableTransaction originalPayable && newTransaction is IPayableTransaction newPayable && activitySession.PendingTransactions.Contains(originalPayable))
				{
					int pendingIndex = activitySession.PendingTransactions.IndexOf(originalPayable);
					activitySession.PendingTransactions.Remove(originalPayable);
					activitySession.PendingTransactions.Insert(pendingIndex, newPayable);
				}
			}
			// Fires whatever the outcome, including a failed update or an unmatched type pair.
			activitySession.NotifyTransactionAltered(originalTransaction, newTransaction);
			return response;
		}
	}
}
