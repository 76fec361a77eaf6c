/*
 * A transfer between two cash accounts. The inherited _account holds the source, and ToAccount
 * holds the destination, which is also reported as Party. The type info is fixed at construction,
 * the transfer never reports pending, and the status is set only here.
 */
using System;

namespace Fensatix.Core
{
    public class CashTransfer : MonetaryTransaction
    {
        public override INamedBusinessObject Party => _toaccount;

        private CashAccount _toaccount;
        public CashAccount ToAccount
        {
            get => _toaccount;
            set => SetProperty(value, ref _toaccount);
        }

        public override string TypeName => TypeInfo.ShortName;

        public override bool IsPending => false;

        public override string TransactionStatus { get; }

        public CashTransfer(int createdBy, CashAccount fromAccount, CashAccount toAccount, IBusinessLocation location, decimal amount = 0, string transactionStatus = "Original")
        {
            // typeInfo is set first because TypeName reads TypeInfo.ShortName.
            // ActivitySession.CurrentSession must be non-null, since sessionID is taken from it.
            typeInfo = new("Cash Transfer", "Transfer", "TRF");
            TransactionDate = DateTime.Now;
            _account = fromAccount;
            _toaccount = toAccount;
            associatedUser = createdBy;
            this.location = location;
            TotalAmount = amount;
            sessionID = ActivitySession.CurrentSession.ID;
            TransactionStatus = transactionStatus;
        }
    }
}
