namespace Fensatix.Core
{
    /// <summary>
    /// A named person who can be deactivated and can optionally be linked to a copayer.
    /// </summary>
    public interface IClient : IBusinessObject, INamedBusinessObject, IPerson, IInactivate
    {
        /// <summary>
        /// The copayer for this client
        /// </summary>
        ICopayer Copayer { get; set; }

        /// <summary>
        /// The maximum amount the customer can purchase on account
        /// </summary>
        decimal CreditLimit { get; set; }

        /// <summary>
        /// The current balance of this customer's account
        /// </summary>
        decimal CurrentBalance { get; set; }

        /// <summary>
        /// The opening balance of this account
        /// </summary>
        decimal OpeningBalance { get; set; }

        /// <summary>
        /// IClient clone without deep copying such properties as LastVisit
        /// </summary>
        /// <returns>Client clone</returns>
        IClient ShallowCopy();

        /// <summary>
        /// Held as text rather than a date, so parse it before comparing or sorting.
        /// </summary>
        string LastVisit { get; }
    }
}
