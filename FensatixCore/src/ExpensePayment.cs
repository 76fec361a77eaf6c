/*
 * A money transaction that pays an expense from a cash account. It is never pending and carries
 * whatever status text it was built with. The constructor stamps the current time and the current
 * session's ID, so ActivitySession.CurrentSession must be set first.
 */
using System;

namespace Fensatix.Core;

/// <summary>
/// Money paid out of a cash account against an expense.
/// </summary>
public class ExpensePayment : MonetaryTransaction
{
    private Expense _expense;

    public Expense Expense { get => _expense; set => SetProperty(value, ref _expense); }
    public override INamedBusinessObject Party => _expense;
    public override string TypeName => TypeInfo.ShortName;
    public override bool IsPending => false;
    public override string TransactionStatus { get; }

    public ExpensePayment(int createdBy, CashAccount account, Expense expense, IBusinessLocation location, decimal amount, string transactionStatus)
    {
        typeInfo = new TransactionTypeInfo("Expense Payment", "Payment", "PAY");
        transactionDate = DateTime.Now;
        associatedUser = createdBy;
        _account = account;
        _expense = expense;
        this.location = location;
        sessionID = ActivitySession.CurrentSession.ID;
        TotalAmount = amount;
        TransactionStatus = transactionStatus;
    }
}
