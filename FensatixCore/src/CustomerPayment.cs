/*
 * A payment received from a client into a cash account, optionally tied to a returns record.
 * Changing the total also records that amount on the return and marks it completed. The
 * counterparty is the client, the payment is never pending, and the status is set once at
 * construction.
 */
using System;

namespace Fensatix.Core;

public class CustomerPayment : MonetaryTransaction
{
	private IClient client;
    private ReturnsIn _associatedreturnsin;
    public override INamedBusinessObject Party => client;

    public IClient Customer {
		get => client;
		set => SetProperty(value, ref client);
	}

    public ReturnsIn AssociatedReturnsIn
    {
        get => _associatedreturnsin;
        set => SetProperty(value, ref _associatedreturnsin);
	}

	public override decimal TotalAmount
	{
		// This override reads and writes the inherited _total rather than BusinessTransaction's
		// totalAmount.
		get => _total;
		set
		{
			if( _total != value )
			{
				_total = value;
                // This runs only on a real change, so setting the same amount again leaves the
                // return untouched. Any change, even to 0, sets AmountPaid and Completed.
                if(null != AssociatedReturnsIn)
                {
                    AssociatedReturnsIn.AmountPaid = value;
                    AssociatedReturnsIn.Status = RefundStatus.Completed;
                }
                NotifyPropertyChanged($"TotalAmount");
			}
		}
	}
    public override bool IsPending => false;

    public override string TypeName => TypeInfo.ShortName;
    public override string TransactionStatus { get; }

    public CustomerPayment(int createdBy, IClient payee, CashAccount account, IBusinessLocation location, ReturnsIn returns = null, decimal amount = 0, string transactionStatus = "Original")
    {
        typeInfo = new("Customer Payment", "Payment", "PAY");
        transactionDate = DateTime.Now;
        client = payee;
        _account = account;
        TransactionDate = DateTime.Now;
        associatedUser = createdBy;
        // The return is attached before TotalAmount is set, so a changed amount at construction
        // already updates it. CurrentSession must be non-null.
        _associatedreturnsin = returns;
        sessionID= ActivitySession.CurrentSession.ID;
        TotalAmount = amount;
        this.location = location;
        TransactionStatus = transactionStatus;
    }
}
