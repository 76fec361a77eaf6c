/*
 * A named money account with opening and current balances, an account type and a description;
 * these notify on change, but AccountNumber is a plain unnotified field. All exposes one static
 * BindingList shared by every instance. The constructor does not add the new account to it.
 */
using System.ComponentModel;

namespace Fensatix.Core
{
    public class CashAccount : NamedBusinessObject, IBusinessAccount
    {
        private static readonly BindingList<CashAccount> all = new();

        private string accountNumber;
        private string description;
        private CashAccountType accountType;
        private decimal openingBalance;
        private decimal currentBalance;

        public static BindingList<CashAccount> All
        {
            get => all;
        }

        public decimal OpeningBalance
        {
            get => openingBalance;
            set => SetProperty(value, ref openingBalance);
        }

        public decimal CurrentBalance
        {
            get => currentBalance;
            set => SetProperty(value, ref currentBalance);
        }

        public CashAccountType AccountType
        {
            get => accountType;
            set => SetProperty(value, ref accountType);
        }

        public virtual string Description
        {
            get => description;
            set => SetProperty(value, ref description);
        }

        public string AccountNumber { get => accountNumber; set => accountNumber = value; }

        /// <summary>
        /// associatedUser is written to the field because AssociatedUser has no setter. Name and
        /// Description go through notifying setters, but no handler can be attached yet.
        /// </summary>
        public CashAccount(string accountName, int createdBy, string acctNum = "", string desc = "") : base()
        {
            Name = accountName;
            this.accountNumber = acctNum;
            Description = desc;
            this.associatedUser = createdBy;
        }
        /// <summary>
        /// MemberwiseClone copies field values. Reference fields and the PropertyChanged delegate
        /// end up shared with the original.
        /// </summary>
        public CashAccount ShallowCopy()
        {
            return (CashAccount)MemberwiseClone();
        }
    }
}
