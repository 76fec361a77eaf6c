/*
 * Refund states; AwaitingApproval is 0 and so is the default.
 */
namespace Fensatix.Core;

public enum RefundStatus
{
    AwaitingApproval,
    Approved,
    Completed
}
