/*
 * Builds a payment transaction for a sale, a ReturnsIn, a purchase or an expense, stamped with the
 * host user ID and location of ActivitySession.CurrentSession. Each payment is recorded through
 * CashHandlingSession.AddTransactionAsync on that same session. Every overload turns an exception
 * into a failed response whose message carries a ": Failed" suffix.
 */
using System;
using System.Threading.Tasks;
using Fensatix.Core;

#nullable enable
namespace Fensatix.DataAccess
{
  public static class PaymentRouter
  {
    public static async Task<FensatixResponse> PayAsync(
      Sale sale,
      Decimal amount,
      CashAccount account,
      string explanation = "")
    {
      // The sale goes into the receipt together with its customer, the chosen account and the
      // amount.
      Receipt transaction = new Receipt(ActivitySession.CurrentSession.HostUser.ID, sale.Customer, account, ActivitySession.CurrentSession.Location, sale, amount)
      {
        Explanation = explanation
      };
      // Callers check Status on the response instead of catching exceptions from the save.
      try
      {
        return await CashHandlingSession.AddTransactionAsync(ActivitySession.CurrentSession, transaction);
      }
      catch (Exception ex)
      {
        return new FensatixResponse(false, ex.Message + ": Failed");
      }
    }

    public static async Task<FensatixResponse> PayAsync(
      ReturnsIn returns,
      Decimal amount,
      IClient client,
      CashAccount account,
      string explanation = "")
    {
      // The client is passed separately from the ReturnsIn, and the constructor also receives the
      // fixed text "Original".
      CustomerPayment transaction = new CustomerPayment(ActivitySession.CurrentSession.HostUser.ID, client, account, ActivitySession.CurrentSession.Location, returns, amount, "Original")
      {
        Explanation = explanation
      };
      try
      {
        return await CashHandlingSession.AddTransactionAsync(ActivitySession.CurrentSession, transaction);
      }
      catch (Exception ex)
      {
        return new FensatixResponse(false, ex.Message + ": Failed");
      }
    }

    public static async Task<FensatixResponse> PayAsync(
      Purchase purchase,
      Decimal amount,
      ISupplier supplier,
      CashAccount account,
      string explanation = "")
    {
      SupplierPayment transaction = new SupplierPayment(ActivitySession.CurrentSession.HostUser.ID, supplier, account, ActivitySession.CurrentSession.Location, purchase, amount, "Original")
      {
        Explanation = explanation
      };
      try
      {
        return await CashHandlingSession.AddTransactionAsync(ActivitySession.CurrentSession, transaction);
      }
      catch (Exception ex)
      {
        return new FensatixResponse(false, ex.Message + ": Failed");
      }
    }

    public static async Task<FensatixResponse> PayAsync(
      Decimal amount,
      Expense expense,
      CashAccount account,
      string explanation = "")
    {
      // Unlike the other overloads, no customer or supplier is passed, and amount comes first in
      // the parameter list.
      ExpensePayment transaction = new ExpensePayment(ActivitySession.CurrentSession.HostUser.ID, account, expense, ActivitySession.CurrentSession.Location, amount, "Original")
      {
        Explanation = explanation
      };
      try
      {
        return await CashHandlingSession.AddTransactionAsync(ActivitySession.CurrentSession, transaction);
      }
      catch (Exception ex)
      {
        return new FensatixResponse(false, ex.Message + ": Failed");
      }
    }
  }
}
