using Fensatix.Core;
using Fensatix.DataAccess;
using FensatixUI.NonUI_Classes;

namespace FensatixUI.Controls;

/// <summary>
/// Takes the customer's payment for a stored sale, and prints the stored receipt when the
/// printreceiptafterpayment setting is on.
/// </summary>
public class NewReceiptControl(Sale sale) : PaymentControl($"Receipt from {sale.Customer?.Name}", sale.Balance)
{
    protected override async Task<FensatixResponse> PayAsync(decimal amount, CashAccount account, string explanation)
    {
        decimal amountPaid = sale.AmountPaid;
        InvoiceStatus status = sale.Status;
        FensatixResponse response = await PaymentRouter.PayAsync(sale, amount, account, explanation);
        if (!response.Status)
        {
            sale.AmountPaid = amountPaid;
            sale.Status = status;
        }
        else if (FensatixSettings.Default.PrintReceiptOnPayment)
        {
            // The session puts the stored receipt at the front of its history.
            new MonetaryTransactionPrintHelper((Receipt)ActivitySession.CurrentSession.TransactionHistory[0]).Print(1);
        }
        return response;
    }
}
