/*
 * Invoice states; Unpaid is 0, so it is the default value.
 */
namespace Fensatix.Core;

public enum InvoiceStatus
{
    Unpaid,
    Credit,
    Paid,
    Dispensed,
    Reprint
}
