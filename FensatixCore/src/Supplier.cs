/*
 * Models a supplier account: contact details, an account number, and opening and current balances,
 * with change notification through the inherited SetProperty. Its display name is built from the
 * name parts rather than stored.
 */
using System;

namespace Fensatix.Core
{
    public class Supplier : NamedBusinessObject, ISupplier
    {
        private string firstName;
        private string otherNames;
        private string email;
        private string address;
        private string phone;
        private string country;
        private string city;
        /// <summary>
        /// Starts as empty text rather than null.
        /// </summary>
        private string accountNumber = "";
        private decimal openingBalance;
        private decimal currentBalance;

        public override string Name
        {
            get
            {
                // Null parts concatenate as empty text and Trim drops the leftover space, e.g.
                // first name "North" with no other names gives "North".
                return (firstName + " " + otherNames).Trim();
            }
        }
        public string AccountNumber { get => accountNumber; set => SetProperty(value, ref accountNumber); }
        public string FirstName { get => firstName; set => SetProperty(value, ref firstName); }
        public string OtherNames { get => otherNames; set => SetProperty(value, ref otherNames); }
        public string Email { get => email; set => SetProperty(value, ref email); }
        public string Address { get => address; set => SetProperty(value, ref address); }
        public string Phone { get => phone; set => SetProperty(value, ref phone); }
        public string Country { get => country; set => SetProperty(value, ref country); }
        public string City { get => city; set => SetProperty(value, ref city); }
        public decimal OpeningBalance { get => openingBalance; set => SetProperty(value, ref openingBalance); }
        public decimal CurrentBalance { get => currentBalance; set => SetProperty(value, ref currentBalance); }

        /// <summary>
        /// Writes the fields directly, so construction raises no change notifications.
        /// </summary>
        public Supplier(string firstName, int associatedUser, string otherNames=null)
        {
            this.firstName = firstName;
            this.associatedUser = associatedUser;
            this.otherNames = otherNames;
        }
        public ISupplier ShallowCopy()
        {
            // The copy has its own field values; the strings and decimals here need no deeper
            // copying, since strings are immutable and decimals are values.
            return (Supplier)this.MemberwiseClone();  // Shallow copy
        }
    }
}
