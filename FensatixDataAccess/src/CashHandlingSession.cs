/*
 * Extension methods on ActivitySession compute cash figures from its in-memory TransactionHistory
 * and keep that history in step with the database. The balance methods filter the history by
 * transaction type and by the account's CashAccountType (Hand or Bank) and sum amounts, and the
 * combined balances are built from those per-type totals. The add and remove methods save or
 * delete through the SQL repository that matches the transaction's runtime type. Only when that
 * call reports success do they change TransactionHistory, drop settled invoices from
 * PendingTransactions and Queue, and raise the session's notification. The one exception is an
 * already-numbered transaction, which is listed without saving.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.DataAccess.Transactions.Inventory;
using Fensatix.DataAccess.Transactions.Monetary;

#nullable enable
namespace Fensatix.DataAccess
{
  public static class CashHandlingSession
  {
    /// <summary>
    /// Receipts minus the three payment kinds, across every account; transfers are left out because
    /// they only move money between accounts. For example, receipts of 500 and payments of 120 give
    /// 380.
    /// </summary>
    public static decimal CashBalance(this ActivitySession activitySession)
    {
      return activitySession.TotalReceipts() - activitySession.TotalPayments();
    }

    /// <summary>
    /// Hand receipts minus hand payments minus net transfers out of hand accounts. For example,
    /// receipts of 300, payments of 50 and 100 moved from hand to bank give 150, while a
    /// bank-to-hand transfer makes TotalCashTransfer negative and raises this balance.
    /// </summary>
    public static decimal CashAtHandBalance(this ActivitySession activitySession)
    {
      return activitySession.TotalCashReceipts() - activitySession.TotalCashPayments() - activitySession.TotalCashTransfer();
    }

    /// <summary>
    /// Bank counterpart of CashAtHandBalance: 100 moved from hand to bank makes TotalBankTransfer
    /// -100, so this balance rises by 100.
    /// </summary>
    public static decimal CashAtBankBalance(this ActivitySession activitySession)
    {
      return activitySession.TotalBankReceipts() - activitySession.TotalBankPayments() - activitySession.TotalBankTransfer();
    }

    public static decimal TotalCashReceipts(this ActivitySession activitySession)
    {
      // OfType also matches subclasses of Receipt; Sum over an empty sequence gives 0.
      return activitySession.TransactionHistory.OfType<Receipt>().Where(x => x.Account.AccountType == CashAccountType.Hand).Sum(x => x.TotalAmount);
    }

    public static decimal TotalBankReceipts(this ActivitySession activitySession)
    {
      return activitySession.TransactionHistory.OfType<Receipt>().Where(x => x.Account.AccountType == CashAccountType.Bank).Sum(x => x.TotalAmount);
    }

    public static decimal CashExpenses(this ActivitySession activitySession)
    {
      return activitySession.TransactionHistory.OfType<ExpensePayment>().Where(x => x.Account.AccountType == CashAccountType.Hand).Sum(x => x.TotalAmount);
    }

    public static decimal BankExpenses(this ActivitySession activitySession)
    {
      return activitySession.TransactionHistory.OfType<ExpensePayment>().Where(x => x.Account.AccountType == CashAccountType.Bank).Sum(x => x.TotalAmount);
    }

    /// <summary>
    /// CustomerPayment entries, which PaymentRouter builds against a ReturnsIn, count as refunds
    /// here, split by account type like the other per-account totals.
    /// </summary>
    public static decimal CashRefunds(this ActivitySession activitySession)
    {
      return activitySession.TransactionHistory.OfType<CustomerPayment>().Where(x => x.Account.AccountType == CashAccountType.Hand).Sum(x => x.TotalAmount);
    }

    public static decimal BankRefunds(this ActivitySession activitySession)
    {
      return activitySession.TransactionHistory.OfType<CustomerPayment>().Where(x => x.Account.AccountType == CashAccountType.Bank).Sum(x => x.TotalAmount);
    }

    /// <summary>
    /// SupplierPayment entries count as purchase spending, split between hand and bank accounts.
    /// </summary>
    public static decimal CashPurchase(this ActivitySession activitySession)
    {
      return activitySession.TransactionHistory.OfType<SupplierPayment>().Where(x => x.Account.AccountType == CashAccountType.Hand).Sum(x => x.TotalAmount);
    }

    public static decimal BankPurchase(this ActivitySession activitySession)
    {
      return activitySession.TransactionHistory.OfType<SupplierPayment>().Where(x => x.Account.AccountType == CashAccountType.Bank).Sum(x => x.TotalAmount);
    }

    public static decimal TotalReceipts(this ActivitySession activitySession)
    {
      // Counts receipts of every account type, so it equals TotalCashReceipts plus
      // TotalBankReceipts when all accounts are Hand or Bank.
      return activitySession.TransactionHistory.OfType<Receipt>().Sum(x => x.TotalAmount);
    }

    public static decimal TotalPayments(this ActivitySession activitySession)
    {
      // A null history counts as no payments rather than failing.
      if (activitySession.TransactionHistory == null)
        return Decimal.Zero;
      Decimal payments = new Decimal();
      for (int index = 0; index < activitySession.TransactionHistory.Count; ++index)
      {
        // The exact GetType comparison skips subclasses of these three types, whereas the OfType
        // filters used by the per-account totals include them.
        if (activitySession.TransactionHistory[index].GetType() == typeof (CustomerPayment) || activitySession.TransactionHistory[index].GetType() == typeof (ExpensePayment) || activitySession.TransactionHistory[index].GetType() == typeof (SupplierPayment))
          payments += activitySession.TransactionHistory[index].TotalAmount;
      }
      return payments;
    }

    public static decimal TotalCashPayments(this ActivitySession activitySession)
    {
      // The same three payment kinds as TotalPayments, limited to hand accounts.
      return activitySession.CashRefunds() + activitySession.CashPurchase() + activitySession.CashExpenses();
    }

    public static decimal TotalBankPayments(this ActivitySession activitySession)
    {
      return activitySession.BankRefunds() + activitySession.BankPurchase() + activitySession.BankExpenses();
    }

    public static decimal TotalCashTransfer(this ActivitySession activitySession)
    {
      if (activitySession.TransactionHistory == null)
        return Decimal.Zero;
      // Worked case: 200 moved from hand to bank adds 200, and 50 moved from bank to hand
      // subtracts 50, so the net outflow from hand accounts is 150.
      Decimal balance = new Decimal();
      for (int index = 0; index < activitySession.TransactionHistory.Count; ++index)
      {
        // A transfer counts positive when it leaves a hand account and negative when it arrives
        // in one, so a hand-to-hand transfer counts both ways and nets to nothing.
        if (activitySession.TransactionHistory[index] is CashTransfer transaction)
        {
          if (transaction.Account.AccountType == CashAccountType.Hand)
            balance += transaction.TotalAmount;
          if (transaction.ToAccount.AccountType == CashAccountType.Hand)
            balance -= transaction.TotalAmount;
        }
      }
      return balance;
    }

    public static decimal TotalBankTransfer(this ActivitySession activitySession)
    {
      if (activitySession.TransactionHistory == null)
        return Decimal.Zero;
      Decimal balance = new Decimal();
      for (int index = 0; index < activitySession.TransactionHistory.Count; ++index)
      {
        if (activitySession.TransactionHistory[index] is CashTransfer transaction)
        {
          // Mirror of TotalCashTransfer for bank accounts; a bank-to-bank transfer likewise nets
          // to nothing.
          if (transaction.Account.AccountType == CashAccountType.Bank)
            balance += transaction.TotalAmount;
          if (transaction.ToAccount.AccountType == CashAccountType.Bank)
            balance -= transaction.TotalAmount;
        }
      }
      return balance;
    }

    public static decimal TotalCredits(this ActivitySession activitySession)
    {
      // Sums each credit sale's Balance, not its TotalAmount.
      return activitySession.TransactionHistory.OfType<Sale>().Where(x => x.Status == InvoiceStatus.Credit).Sum(x => x.Balance);
    }

    public static async Task<FensatixResponse> AddTransactionAsync(
      this ActivitySession activitySession,
      MonetaryTransaction transaction)
    {
      // A positive ID skips saving. The transaction goes straight to the head of the history and
      // is announced, and its linked invoice is not removed from PendingTransactions or Queue.
      if (transaction.ID > 0)
      {
        activitySession.TransactionHistory.Insert(0, transaction);
        activitySession.NotifyTransactionAdded(transaction);
        return new FensatixResponse(true, "Success");
      }
      // Stays null when the transaction matches none of the five types below, and null is then
      // what the method returns.
      FensatixResponse feedback = null;
      if (transaction is Receipt receiptToSave)
      {
        feedback = await new ReceiptSqlRepository().SaveAsync(receiptToSave);
      }
      else if (transaction is CashTransfer transferToSave)
      {
        feedback = await new CashTransferSqlRepository().SaveAsync(transferToSave);
      }
      else if (transaction is CustomerPayment customerPaymentToSave)
      {
        feedback = await new CustomerPaymentSqlRepository().SaveAsync(customerPaymentToSave);
      }
      else if (transaction is SupplierPayment supplierPaymentToSave)
      {
        feedback = await new SupplierPaymentSqlRepository().SaveAsync(supplierPaymentToSave);
      }
      else if (transaction is ExpensePayment expensePaymentToSave)
      {
        feedback = await new ExpensePaymentSqlRepository().SaveAsync(expensePaymentToSave);
      }
      if (feedback != null && feedback.Status)
      {
        // Index 0 keeps the history newest first.
        activitySession.TransactionHistory.Insert(0, transaction);
        // A linked invoice leaves PendingTransactions and Queue only once it no longer reports
        // IsPending; while it does, it stays in both lists. Because these are else-if branches, at
        // most one kind of invoice is cleared.
        if (transaction is Receipt receipt && receipt.AssociatedSale != null && !receipt.AssociatedSale.IsPending)
        {
          activitySession.PendingTransactions.Remove(receipt.AssociatedSale);
          activitySession.Queue.Remove(receipt.AssociatedSale);
        }
        else if (transaction is CustomerPayment customerPayment && customerPayment.AssociatedReturnsIn != null && !customerPayment.AssociatedReturnsIn.IsPending)
        {
          activitySession.PendingTransactions.Remove(customerPayment.AssociatedReturnsIn);
          activitySession.Queue.Remove(customerPayment.AssociatedReturnsIn);
        }
        else if (transaction is SupplierPayment supplierPayment && supplierPayment.Purchase != null && !supplierPayment.Purchase.IsPending)
        {
          activitySession.PendingTransactions.Remove(supplierPayment.Purchase);
          activitySession.Queue.Remove(supplierPayment.Purchase);
        }
        // Listeners are notified after the history and queues have been updated.
        activitySession.NotifyTransactionAdded(transaction);
      }
      return feedback;
    }

    /// <summary>
    /// A sale and a purchase follow different paths. A sale is marked as credit through a static
    /// repository call and its existing history entry is replaced in place. A purchase has its
    /// Status set to Credit before saving and is added as a new head entry. Any other payable gets
    /// a failed response.
    /// </summary>
    public static async Task<FensatixResponse> AddCreditTransactionAsync(
      this ActivitySession activitySession,
      IPayableTransaction transaction)
    {
      if (transaction is Sale sale)
      {
        FensatixResponse feedback = await SaleSqlRepository.MarkAsCreditAsync(sale);
        if (feedback.Status)
        {
          // First throws when no Sale with this ID is in the history, so the sale must already be
          // listed; writing back at the same index keeps the history order.
          int index = activitySession.TransactionHistory.IndexOf(activitySession.TransactionHistory.Where(x => x.GetType() == typeof (Sale) && x.ID == sale.ID).First());
          activitySession.TransactionHistory.RemoveAt(index);
          activitySession.TransactionHistory.Insert(index, sale);
          activitySession.Queue.Remove(sale);
          activitySession.NotifyTransactionAdded(sale);
          return new FensatixResponse(true, "Success");
        }
        return feedback;
      }
      if (!(transaction is Purchase purchase))
        return new FensatixResponse(false, "Not Applicable!");
      purchase.Status = InvoiceStatus.Credit;
      PurchaseSqlRepository repo = new PurchaseSqlRepository();
      FensatixResponse purchaseFeedback = await repo.MarkAsCreditAsync(purchase);
      if (purchaseFeedback.Status)
      {
        activitySession.TransactionHistory.Insert(0, purchase);
        activitySession.Queue.Remove(purchase);
        activitySession.NotifyTransactionAdded(purchase);
        return new FensatixResponse(true, "Success");
      }
      return purchaseFeedback;
    }

    /// <summary>
    /// Saves the receipt first and then marks the sale as credit. If the second step fails, the
    /// receipt is deleted again, and the session changes only after both steps succeed.
    /// </summary>
    public static async Task<FensatixResponse> AddPartPaidPartCreditTransactionAsync(
      this ActivitySession activitySession,
      Sale sale,
      Receipt receipt)
    {
      ReceiptSqlRepository repo = new ReceiptSqlRepository();
      FensatixResponse feedback = await repo.SaveAsync(receipt);
      if (feedback.Status)
      {
        FensatixResponse feedback2 = await SaleSqlRepository.MarkAsCreditAsync(sale);
        if (!feedback2.Status)
        {
          // The result of DeleteAsync is not checked; the caller receives the failure from marking
          // the sale.
          await repo.DeleteAsync(receipt);
          return feedback2;
        }
        activitySession.TransactionHistory.Insert(0, receipt);
        // The sale is inserted only when not already present, which keeps it from being listed
        // twice. Inserting it after the receipt puts the sale at index 0, ahead of the receipt.
        if (!activitySession.TransactionHistory.Contains(sale))
          activitySession.TransactionHistory.Insert(0, sale);
        activitySession.Queue.Remove(sale);
        activitySession.NotifyTransactionAdded(sale);
        // Returns the response from marking the sale, not the receipt's response.
        return feedback2;
      }
      return feedback;
    }

    public static async Task<FensatixResponse> RemoveTransactionAsync(
      this ActivitySession activitySession,
      MonetaryTransaction transaction)
    {
      // Only a current principal in the Super role may delete; anyone else gets a failed response
      // before any repository is called.
      if (Thread.CurrentPrincipal == null || !Thread.CurrentPrincipal.IsInRole("Super"))
        return new FensatixResponse(false, "You are not Allowed to do This!");
      FensatixResponse feedback = null;
      if (transaction is Receipt receiptToDelete)
      {
        feedback = await new ReceiptSqlRepository().DeleteAsync(receiptToDelete);
      }
      else if (transaction is CashTransfer transferToDelete)
      {
        feedback = await new CashTransferSqlRepository().DeleteAsync(transferToDelete);
      }
      else if (transaction is CustomerPayment customerPaymentToDelete)
      {
        feedback = await new CustomerPaymentSqlRepository().DeleteAsync(customerPaymentToDelete);
      }
      else if (transaction is SupplierPayment supplierPaymentToDelete)
      {
        feedback = await new SupplierPaymentSqlRepository().DeleteAsync(supplierPaymentToDelete);
      }
      else if (transaction is ExpensePayment expensePaymentToDelete)
      {
        feedback = await new ExpensePaymentSqlRepository().DeleteAsync(expensePaymentToDelete);
      }
      // The history entry is removed only after the database delete succeeds; an unmatched type
      // returns null.
      if (feedback != null && feedback.Status)
      {
        activitySession.TransactionHistory.Remove(transaction);
        activitySession.NotifyTransactionRemoved(transaction);
      }
      return feedback;
    }
  }
}
