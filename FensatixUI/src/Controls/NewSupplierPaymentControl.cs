/*
 * Pays a stored purchase through PaymentRouter, passing the purchase's supplier. When the payment
 * is refused, it puts the purchase's AmountPaid and Status back to their earlier values.
 */
using Fensatix.Core;
using Fensatix.DataAccess;

namespace FensatixUI.Controls;

/// <summary>
/// Pays the supplier for a stored purchase.
/// </summary>
public class NewSupplierPaymentControl(Purchase purchase) : PaymentControl($"Payment to {purchase.Supplier?.Name}", purchase.Balance)
{
    protected override async Task<FensatixResponse> PayAsync(decimal amount, CashAccount account, string explanation)
    {
        decimal amountPaid = purchase.AmountPaid;
        InvoiceStatus status = purchase.Status;
        FensatixResponse response = await PaymentRouter.PayAsync(purchase, amount, purchase.Supplier, account, explanation);
        if (!response.Status)
        {
            purchase.AmountPaid = amountPaid;
            purchase.Status = status;
        }
        return response;
    }
}
