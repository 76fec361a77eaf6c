/*
 * Records a payment to a supplier from a cash account and, when it is tied to a purchase, keeps
 * that purchase's amount paid in step with the payment's total.
 */
using System;

namespace Fensatix.Core
{
    public class SupplierPayment : MonetaryTransaction
    {
        private ISupplier _supplier;
        private Purchase _purchase;

        public override INamedBusinessObject Party => _supplier;
        public ISupplier Supplier { get => _supplier; set {SetProperty(value, ref _supplier); } }
        public Purchase Purchase { get => _purchase; set { SetProperty(value, ref _purchase); } }

        public override decimal TotalAmount
        {
            get => _total;
            set
            {
                if(_total!=value)
                {
                    // Only the change is applied, so edits move the purchase by the difference:
                    // raising 500 to 800 adds 300 to AmountPaid, while lowering 500 to 300
                    // subtracts 200.
                    decimal difference = value - _total;
                    _total = value;

                    if(this.Purchase!=null)
                    {
                        this.Purchase.AmountPaid += difference;
                        // Only a balance of exactly zero sets Paid; the setter never clears Paid
                        // when the balance rises again.
                        if(this.Purchase.Balance== decimal.Zero)
                        {
                            this.Purchase.Status = InvoiceStatus.Paid;
                        }
                    }


                    NotifyPropertyChanged("TotalAmount");
                }
            }
        }
        public override string TypeName { get => TypeInfo.ShortName; }
        public override bool IsPending { get => false; }
        public override string TransactionStatus { get; }

        public SupplierPayment(int createdBy, ISupplier payee, CashAccount account, IBusinessLocation location, Purchase purchase = null, decimal amount = 0, string transactionStatus = "Original") 
        {
            typeInfo = new TransactionTypeInfo("Supplier Payment", "Payment", "PAY");
            transactionDate = DateTime.Now;
            _supplier = payee;
            _account = account;
            associatedUser = createdBy;
            // The purchase is assigned before TotalAmount so the opening amount is applied to it
            // through the setter.
            _purchase = purchase;
            sessionID = ActivitySession.CurrentSession.ID;
            TotalAmount = amount;
            this.location = location;
            TransactionStatus = transactionStatus;
        }
    }
}
