/*
 * Records money received from a client into a cash account, optionally against a sale. The
 * TotalAmount setter pushes every change of the amount onto the linked sale's AmountPaid, so the
 * sale's balance and Paid status follow the receipt. Profit compares the receipt amount with the
 * cost of the sale's lines.
 */
using System;
using System.Linq;

namespace Fensatix.Core
{

    public class Receipt : MonetaryTransaction
    {        
        private IClient _customer;
        private ISale _associatedsale;

        public override INamedBusinessObject Party => _customer;
        public IClient Customer { get => _customer; set => SetProperty(value, ref _customer, "Customer"); }
        public ISale AssociatedSale { get => _associatedsale; set => SetProperty(value, ref _associatedsale, "AssociatedSale"); }
        /// <summary>
        /// Every change credits the difference from the old value to the sale's AmountPaid. The
        /// sale turns Paid only when its balance is exactly zero.
        /// </summary>
        public override decimal TotalAmount
        {
            get { return _total; }
            set
            {
                if (_total != value)
                {
                    decimal difference = value - _total;
                    _total = value;
                    if (AssociatedSale != null)
                    {
                        // Adding the difference rather than the new value keeps edits from being
                        // counted twice: moving a receipt from 30 to 20 subtracts 10 from the
                        // sale's AmountPaid.
                        AssociatedSale.AmountPaid += difference;
                        if (AssociatedSale.Balance == 0)
                        {
                            AssociatedSale.Status = InvoiceStatus.Paid;
                        }
                    }
                    NotifyPropertyChanged("TotalAmount");
                }
            }
        }

        /// <summary>
        /// Receipts are never pending.
        /// </summary>
        public override bool IsPending => false;
        public override string TypeName => typeInfo.ShortName;
        /// <summary>
        /// Get-only, so it can be assigned only in the constructor, where it becomes "Original".
        /// </summary>
        public override string TransactionStatus { get; }
        /// <summary>
        /// A receipt of 100 against lines costing 70 in total gives a Profit of 30; without a sale
        /// it is 0.
        /// </summary>
        public decimal Profit => AssociatedSale != null ? TotalAmount - AssociatedSale.CartItems.Sum(x => x.TotalCost) : 0;

        public Receipt(int createdBy, IClient payer, CashAccount account, IBusinessLocation location, ISale sale = null, decimal amount = 0)
        {
            typeInfo = new TransactionTypeInfo("Customer Receipt", "Receipt", "RCP");
            _account = account;
            TransactionDate = DateTime.Now;
            associatedUser = createdBy;
            // The sale is assigned before the amount so that the initial amount is credited to it;
            // if amount equals the current total, nothing is credited.
            AssociatedSale = sale;
            sessionID = ActivitySession.CurrentSession.ID;
            _customer = payer;
            TotalAmount = amount;
            this.location = location;
            TransactionStatus = "Original";
        }
    }
}
