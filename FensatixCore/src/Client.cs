/*
 * A client record with split names, contact details, balances, a credit limit, an optional copayer
 * and a last-visit time. Each settable property notifies through the base SetProperty. Name is
 * built from the first and other names rather than stored. LastVisit renders the days elapsed
 * since a time that only SetLastVisit sets.
 */
using System;

using Fensatix.Core;


namespace Fensatix.Core
{
    public class Client : NamedBusinessObject, IClient
    {
        public override string Name
        {
            // Concatenating a null part yields an empty string, and Trim drops the leftover space,
            // so a client with no other names gets just the first name.
            get => (firstName + " " + otherNames).Trim();
        }

        public string LastVisit
        {
            get
            {
                // Math.Round on a double rounds midpoints to even, so 2.5 days shows "2 Days ago".
                // Before SetLastVisit is called, lastVisit is DateTime.MinValue and the count is
                // very large.
                return Math.Round((DateTime.Now - lastVisit).TotalDays).ToString()+" Days ago";
            }
        }

        private string firstName;
        private string otherNames;
        private string accountNumber = "";
        public string AccountNumber
        {
            get => accountNumber;
            set => SetProperty(value, ref accountNumber);
		}

        public string FirstName
        {
            get => firstName;
            set => SetProperty(value, ref firstName);
        }

        public string OtherNames
        {
            get => otherNames;
            set => SetProperty(value, ref otherNames);
        }

        private decimal openingBalance;
        private decimal currentBalance;
        private decimal creditLimit;
        private ICopayer copayer;
        private string email;
        private string address;
        private string phone;
        private string country;
        private string city;
        private DateTime lastVisit;
        public ICopayer Copayer
        {
            get => copayer;
            set => SetProperty(value, ref copayer);
        }

        public decimal CreditLimit
        {
            get => creditLimit;
            set => SetProperty(value, ref creditLimit);
        }

        public string Email { get => email; set => SetProperty(value, ref email); }
        public string Address { get => address; set => SetProperty(value, ref address); }
        public string Phone { get => phone; set => SetProperty(value, ref phone); }
        public string Country { get => country; set => SetProperty(value, ref country); }
        public string City { get => city; set => SetProperty(value, ref city); }
        public decimal CurrentBalance { get => currentBalance; set => SetProperty(value, ref currentBalance); }
        public decimal OpeningBalance { get => openingBalance; set => SetProperty(value, ref openingBalance); }

        public Client(string _firstName, int createdBy, string otherNames = null)
        {
            // firstName is written directly, so it raises no notification. The other fields go
            // through their setters, and CreditLimit starts at -1.
            firstName = _firstName;
            OtherNames = otherNames;
            CreditLimit = -1.0m;
            associatedUser = createdBy;
        }

        /// <summary>
        /// The clone already holds the same Copayer reference, so the assignment finds equal values
        /// and changes nothing. PropertyChanged subscribers are shared through the copied delegate.
        /// </summary>
        public IClient ShallowCopy()
        {
            var copy = (IClient)this.MemberwiseClone();
            copy.Copayer = this.Copayer;
            return copy;
        }
        /// <summary>
        /// Writes the field without raising a notification, so views bound to LastVisit are not
        /// told of the change.
        /// </summary>
        public void SetLastVisit(DateTime lastVisit)
        {
            this.lastVisit = lastVisit;
        }
    }
}
