using Fensatix.Core;
using Fensatix.DataAccess;

namespace FensatixUI.Controls;

/// <summary>
/// Takes the customer's payment for a stored sale.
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
        return response;
    }
}
