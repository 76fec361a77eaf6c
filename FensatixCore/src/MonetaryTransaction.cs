/*
 * Holds the cash account, total and explanation shared by money-carrying business transactions;
 * TotalAmount overrides the base amount with the _total field, and each setter goes through the
 * inherited SetProperty.
 */
namespace Fensatix.Core
{
    public abstract class MonetaryTransaction : BusinessTransaction
    {
        protected decimal _total;
        private string _explanation;
        protected CashAccount _account;

        public CashAccount Account
        {
            get => _account;
            set => SetProperty(value, ref _account);
        }

        public override decimal TotalAmount
        {
            get => _total;
            set => SetProperty(value, ref _total);
        }

        public string Explanation { get => _explanation; set => SetProperty(value, ref _explanation); }
    }
}
